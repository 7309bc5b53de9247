using CaldeLor.Sports.Games.Darts;
using CaldeLor.Sports.Games.Tennis;

namespace CaldeLor.Game.Core;

/// <summary>
/// Overround, in percent, applied to each market kind when it is priced.
/// </summary>
public static class StringOverrounder
{
    private static readonly Dictionary<string, decimal> Overrounds = TennisConstants.GetTennisMarketsTieBreak()
        .Concat(DartsConstants.GetDartsMarketsComplete())
        .ToDictionary(kind => kind, _ => 106m);

    /// <summary>
    /// A kind that has no overround throws KeyNotFoundException.
    /// </summary>
    public static decimal GetOverround(string marketKind) => Overrounds[marketKind];
}
