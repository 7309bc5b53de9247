/*
 * Checks the six-decimal rounding and pricing applied to markets of both sports. Probabilities are
 * rounded so each market sums to exactly 1, and prices come from an overround looked up by market
 * kind, with 106 as the fallback. Derived selections add up rows that were already rounded. The
 * Market helper numbers selections S1, S2 and so on, with ids and orders from 1 in input order.
 */
using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games.Tests;

public class MarketRoundingTests
{
    private static StringMarket Market(string kind, params double[] probabilities)
    {
        var market = new StringMarket { Kind = kind };
        for (var i = 0; i < probabilities.Length; i++)
            market.AddSelection(new Selection { Id = i + 1, Name = $"S{i + 1}", Probability = probabilities[i], Order = i + 1 });
        return market;
    }

    [Fact]
    public void RoundMarketSogei6dp_RoundsToExactlyOneAndPricesFromTheOverround()
    {
        // Each third rounds to 0.333333, which leaves the market one millionth short of 1 before
        // the correction.
        var market = Market("TEN_Winner", 1.0 / 3, 1.0 / 3, 1.0 / 3);

        MarketRounding.RoundMarketSogei6dp(market);

        // The missing millionth goes to the first of the largest rows.
        Assert.Equal(new[] { 0.333334, 0.333333, 0.333333 }, market.Selections.Select(s => s.Probability));
        Assert.Equal(1m, market.Selections.Sum(s => (decimal)s.Probability));
        Assert.Equal(new[] { 2.83m, 2.83m, 2.83m }, market.Selections.Select(s => s.Price));
        Assert.Equal(1.89m, MarketDefinition.CalculatePricePredetermined(0.5, StringOverrounder.GetOverround("DAR_WINNER")));
        // Zero probability prices at 0. A larger overround lowers the price: 0.5 gives 1.82 at 110
        // against 1.89 for DAR_WINNER.
        Assert.Equal(0m, MarketDefinition.CalculatePricePredetermined(0, 106m));
        Assert.Equal(1.82m, MarketDefinition.CalculatePricePredetermined(0.5, 110m));
    }

    [Fact]
    public void RoundMarketSogei6dp_FallsBackTo106ForAnUnknownKind()
    {
        var known = Market("DAR_NINE", 0.25, 0.75);
        var unknown = Market("XYZ", 0.25, 0.75);

        MarketRounding.RoundMarketSogei6dp(known);
        MarketRounding.RoundMarketSogei6dp(unknown);

        Assert.Throws<KeyNotFoundException>(() => StringOverrounder.GetOverround("XYZ"));
        // The unknown kind is missing from the overround table, yet rounding still prices it. It
        // prices exactly like DAR_NINE, so both use the same overround of 106.
        Assert.Equal(known.Selections.Select(s => s.Price), unknown.Selections.Select(s => s.Price));
        Assert.Equal(new[] { 3.77m, 1.26m }, unknown.Selections.Select(s => s.Price));
    }

    [Fact]
    public void AddDerivedSelection_SumsTheRoundedSourceRows()
    {
        var source = Market("TEN_Score", 0.1234564, 0.2000004, 0.6765432);
        var target = new StringMarket { Kind = "TEN_Winner" };

        // The name "missing" matches no row and is skipped rather than throwing. The last argument
        // becomes the new selection's id and order, and its result position starts at 0.
        MarketRounding.AddDerivedSelection(target, "1", new[] { "S1", "S2", "missing" }, source, 1);

        var selection = Assert.Single(target.Selections);
        Assert.Equal(("1", 1, 1, 0), (selection.Name, selection.Id, selection.Order, selection.ResultPosition));
        // Rows are rounded before they are added: 0.123456 + 0.200000, not 0.3234568 rounded.
        Assert.Equal(0.323456, selection.Probability, 12);
    }
}
