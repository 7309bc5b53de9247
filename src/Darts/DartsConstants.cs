/*
 * Holds the darts market code strings and two ordered lists of them. GetDartsMarketsComplete
 * yields all ten codes, starting with DAR_WINNER. GetDartsMarketsStandard yields eight, leaving
 * out DAR_VISITOUTCOME and DAR_COMAX. Both methods are iterators, so each enumeration runs the
 * yields again.
 */
namespace CaldeLor.Sports.Games.Darts;

using System.Collections.Generic;

public static class DartsConstants
{
    public const string DAR_VISITOUTCOME = "DAR_VISITOUTCOME";
    public const string DAR_WINNER = "DAR_WINNER";
    public const string DAR_NINE = "DAR_NINE";
    public const string DAR_COCOLOUR = "DAR_COCOLOUR";
    public const string DAR_COUO = "DAR_COUO";
    public const string DAR_180S = "DAR_180S";
    public const string DAR_COMAX = "DAR_COMAX";
    public const string DAR_WINCOUO = "DAR_WINCOUO";
    public const string DAR_A1ST3 = "DAR_A1ST3";
    public const string DAR_B1ST3 = "DAR_B1ST3";

    // Mode constants for market selection
    public const string DAR_MODE_STANDARD = "standard";
    /// <summary>
    /// These lowercase mode names are separate from the DAR_ codes, and nothing in this class links
    /// them to either list method.
    /// </summary>
    public const string DAR_MODE_ALL = "all";

    public static IEnumerable<string> GetDartsMarketsComplete()
    {
        yield return DAR_WINNER;
        yield return DAR_VISITOUTCOME;
        yield return DAR_NINE;
        yield return DAR_COCOLOUR;
        yield return DAR_COUO;
        yield return DAR_180S;
        yield return DAR_COMAX;
        yield return DAR_WINCOUO;
        yield return DAR_A1ST3;
        yield return DAR_B1ST3;
    }

    /// <summary>
    /// Keeps the complete list's order, minus the two omitted codes.
    /// </summary>
    public static IEnumerable<string> GetDartsMarketsStandard()
    {
        yield return DAR_WINNER;
        yield return DAR_NINE;
        yield return DAR_COCOLOUR;
        yield return DAR_COUO;
        yield return DAR_180S;
        yield return DAR_WINCOUO;
        yield return DAR_A1ST3;
        yield return DAR_B1ST3;
    }
}
