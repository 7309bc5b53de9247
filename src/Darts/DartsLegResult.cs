/*
 * Holds the plain output of a resolved leg: DartsLegRunner.ResolveLeg builds one
 * DartsResolvedVisit per game visit and a single DartsLegResult carrying both players, the winner
 * and the leg's summary figures, each set once through init accessors.
 */
using System;
using System.Collections.Generic;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// A player taking part in a darts leg.
    /// </summary>
    public record DartsPlayer(long Id, string Code, int Strength);

    /// <summary>
    /// A visit of a resolved leg, with the darts given as their locations.
    /// </summary>
    public class DartsResolvedVisit
    {
        public int VisitNumber { get; init; }
        public int PlayerNumber { get; init; }
        public int VisitScore { get; init; }
        public int RunningTotal { get; init; }
        public int Remaining { get; init; }
        public bool IsCheckout { get; init; }
        public VisitType Type { get; init; }
        public string PlayerCode { get; init; } = "";
        /// <summary>
        /// Dart locations as strings, one per dart in the visit, in the order of the game's dart
        /// list.
        /// </summary>
        public IReadOnlyList<string> Darts { get; init; } = Array.Empty<string>();
        public IReadOnlyList<string> ClipIds { get; init; } = Array.Empty<string>();
    }

    /// <summary>
    /// The outcome of a resolved leg.
    /// </summary>
    public class DartsLegResult
    {
        public long EventId { get; init; }
        public DartsPlayer PlayerA { get; init; }
        public DartsPlayer PlayerB { get; init; }
        /// <summary>
        /// Winner is 1 when player A won; ResolveLeg maps every other value to player B's code.
        /// </summary>
        public int Winner { get; init; }
        public int VisitsA { get; init; }
        public int VisitsB { get; init; }
        public int CheckoutValue { get; init; }
        public bool Is170Checkout { get; init; }
        public bool PlayerAFirst3Over100 { get; init; }
        public bool PlayerBFirst3Over100 { get; init; }
        public int OneEightyCount { get; init; }
        public string WinnerCode { get; init; } = "";
        /// <summary>
        /// These defaults stand only until ResolveLeg copies the game's checkout colour and range
        /// over them.
        /// </summary>
        public string CheckoutColour { get; init; } = "RED";
        public string CheckoutRange { get; init; } = "U";
        public IReadOnlyList<DartsResolvedVisit> Visits { get; init; } = Array.Empty<DartsResolvedVisit>();
    }
}
