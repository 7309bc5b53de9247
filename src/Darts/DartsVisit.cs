using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Represents a complete visit with three darts
    /// </summary>
    public class DartsVisit
    {
        /// <summary>
        /// Gets or sets the visit number (1-based).
        /// </summary>
        public int VisitNumber { get; set; }
        
        /// <summary>
        /// Gets or sets the player number (1-based) taking this visit.
        /// </summary>
        public int PlayerNumber { get; set; }
        
        /// <summary>
        /// Gets or sets the list of darts thrown in this visit.
        /// </summary>
        public List<Dart> Darts { get; set; } = new List<Dart>();
        /// <summary>
        /// Gets or sets the score for this visit (sum of all dart scores).
        /// </summary>
        public int VisitScore { get; set; }
        
        /// <summary>
        /// Gets or sets the running total.
        /// </summary>
        public int RunningTotal { get; set; }
        
        /// <summary>
        /// Gets or sets the remaining score needed (501 - running total).
        /// </summary>
        public int Remaining { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this is a checkout (remaining = 0).
        /// </summary>
        public bool IsCheckout { get; set; }
        
        /// <summary>
        /// Gets or sets the visit type category.
        /// </summary>
        public VisitType Type { get; set; }

        /// <summary>
        /// Clip IDs for this visit.
        /// </summary>
        public string[] ClipIds { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Creates a visit from dart scores
        /// </summary>
        public static DartsVisit Create(
            int visitNumber, 
            int playerNumber,
            int previousTotal, 
            string[] dartLocations,
            VisitType type,
            string[] clipIds = null)
        {
            var visit = new DartsVisit
            {
                VisitNumber = visitNumber,
                PlayerNumber = playerNumber,
                Type = type,
                ClipIds = clipIds ?? Array.Empty<string>()
            };

            foreach (var location in dartLocations)
            {
                visit.Darts.Add(new Dart(location));
            }

            // The score is worked out from the locations through Dart, so whatever the caller
            // passes as scores is not used.
            visit.VisitScore = visit.Darts.Sum(d => d.Score);
            visit.RunningTotal = previousTotal + visit.VisitScore;
            // Remaining can go negative when a visit scores past 501; IsCheckout is true only when
            // it reaches exactly 0.
            visit.Remaining = 501 - visit.RunningTotal;
            visit.IsCheckout = visit.Remaining == 0;

            return visit;
        }

        public override string ToString()
        {
            var dartList = string.Join(", ", Darts.Select(d => d.Location));
            return $"Visit {VisitNumber} (Player {PlayerNumber}): {dartList} = {VisitScore} (Total: {RunningTotal}, Remaining: {Remaining})";
        }
    }
}
