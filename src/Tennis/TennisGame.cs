/*
 * Extends GameBase with a tennis type, an event identifier, string markets and weighted
 * server/scorer pairs; the obsolete Markets property returns the same StringMarkets list.
 */
using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games.Tennis;

public class TennisGame : GameBase
{
    [Obsolete("Markets is deprecated, please use StringMarkets instead.")]
    public List<StringMarket> Markets => StringMarkets;
    public TennisType Type { get; set; }
    public long EventId { get; set; }

    public List<StringMarket> StringMarkets { get; set; } = new();
    public List<(int server, int scorer, double weight)> Probabilities { get; set; } = new();
}
