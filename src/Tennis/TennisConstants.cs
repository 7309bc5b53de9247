/*
 * Defines tennis market kind codes and mode names as string constants. GetTennisMarketsTieBreak
 * lazily yields all five market codes in declaration order, starting with TEN_Winner and ending
 * with TEN_Score.
 */
namespace CaldeLor.Sports.Games.Tennis;

public class TennisConstants
{
    public const string TEN_WINNER = "TEN_Winner";
    public const string TEN_FIRSTPOINT = "TEN_FirstPoint";
    public const string TEN_TOTALUO = "TEN_TotalUO";
    public const string TEN_MARGIN = "TEN_Margin";
    public const string TEN_SCORE = "TEN_Score";

    public const string TEN_MODE_STANDARD = "standard";
    public const string TEN_MODE_TIEBREAK = "tiebreak";
    public const string TEN_MODE_ALL = "all";

    public static IEnumerable<string> GetTennisMarketsTieBreak()
    {
        yield return TEN_WINNER;
        yield return TEN_FIRSTPOINT;
        yield return TEN_TOTALUO;
        yield return TEN_MARGIN;
        yield return TEN_SCORE;
    }
}
