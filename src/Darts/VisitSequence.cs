/*
 * Mutable holder of visits plus checkout and 180 totals.
 */
using System.Collections.Generic;

namespace CaldeLor.Sports.Games.Darts
{
    public class VisitSequence
    {
        public int CheckoutValue { get; set; }
        public int OneEightyCount { get; set; }
        /// <summary>
        /// Starts empty, so callers can Add directly.
        /// </summary>
        public List<DartsVisit> Visits { get; set; } = new();
    }

}
