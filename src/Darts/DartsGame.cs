/*
 * Holds one darts event: the player codes, the match settings (a start of 501 and six visits per
 * player by default), the market and probability lists, and the result fields that hold generated
 * data.
 */
using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games.Darts;

using System.Collections.Generic;

public class DartsGame : GameBase
{
    public string PlayerACode { get; set; } = "";
    public string PlayerBCode { get; set; } = "";
    public int StartingScore { get; set; } = 501;
    public int MaxVisitsPerPlayer { get; set; } = 6;

    /// <summary>
    /// Returns the same list instance as StringMarkets, so changes made through either are shared.
    /// </summary>
    [Obsolete("Markets is deprecated, please use StringMarkets instead.")]
    public List<StringMarket> Markets => StringMarkets;

    public List<StringMarket> StringMarkets { get; set; } = new();
    public List<ProbabilityItem> Probabilities { get; set; } = new();
    public DartsType Type { get; set; }
    public long EventId { get; set; }

    // Generated data
    public int Winner { get; set; } // 1=A, 2=B
    public int WinningDart { get; set; }
    public int VisitOutcomeA { get; set; }
    public int VisitOutcomeB { get; set; }
    /// <summary>
    /// Starts at "U" and "RED", so an unfilled game reports these rather than empty strings.
    /// </summary>
    public string CheckoutRange { get; set; } = "U";
    public string CheckoutColour { get; set; } = "RED";
    public int CheckoutValue { get; set; } // 0 = no checkout
    public bool Is170Checkout { get; set; }
    public bool BounceOccurred { get; set; }
    public bool PlayerAFirst3Over100 { get; set; }
    public bool PlayerBFirst3Over100 { get; set; }
    public int OneEightyCount { get; set; }
    public List<DartsVisit> Visits { get; set; } = new();
}
