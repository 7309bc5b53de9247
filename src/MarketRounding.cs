/*
 * Rounds market selection probabilities to six decimal places and reprices each one with the
 * overround for the market's kind. RoundMarketSogei6dp rounds each probability, moves any gap from
 * 1 into the largest rounded value, and then writes the probability and price back to each
 * selection. AddDerivedSelection adds up rounded source probabilities by name and adds the total
 * as a new selection through AddSelectionFromDecimal. Overrounds come from StringOverrounder, with
 * 106 used when that lookup throws.
 */
using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games;

public static class MarketRounding
{
    /// <summary>
    /// Apply 6dp rounding and force sum to 1 (error absorbed into the highest-probability row).
    /// </summary>
    public static void RoundMarketSogei6dp(StringMarket market)
    {
        var sels = market.Selections.ToList();
        if (sels.Count == 0)
            return;

        var rounded = sels.Select(s => Math.Round((decimal)s.Probability, 6, MidpointRounding.AwayFromZero)).ToArray();

        // For example, three rows of 0.3333335 each round to 0.333334 and sum to 1.000002, so diff
        // is -0.000002 and row 0 becomes 0.333332.
        var diff = 1m - rounded.Sum();
        if (diff != 0m)
        {
            // The strict comparison keeps the first of several tied maxima, so ties always adjust
            // the earliest row.
            var maxIdx = 0;
            for (var i = 1; i < rounded.Length; i++)
                if (rounded[i] > rounded[maxIdx]) maxIdx = i;
            rounded[maxIdx] += diff;
        }

        var overround = GetOverroundSafe(market.Kind);

        for (var i = 0; i < sels.Count; i++)
        {
            var p = (double)rounded[i];
            sels[i].Probability = p;
            sels[i].Price = MarketDefinition.CalculatePricePredetermined(p, overround);
        }
    }

    public static void AddDerivedSelection(StringMarket target, string name, IReadOnlyCollection<string> sourceNames,
        StringMarket source, int order)
    {
        // Each matching row is rounded before summing, so the derived value matches rows that were
        // already rounded; names with no match add nothing.
        var p = source.Selections
            .Where(s => sourceNames.Contains(s.Name))
            .Sum(s => Math.Round((decimal)s.Probability, 6, MidpointRounding.AwayFromZero));

        AddSelectionFromDecimal(target, name, p, order);
    }

    public static void AddSelectionFromDecimal(StringMarket market, string name, decimal probability, int order)
    {
        var p = (double)probability;
        market.AddSelection(new Selection
        {
            Id = order,
            Name = name,
            Probability = p,
            Price = MarketDefinition.CalculatePricePredetermined(p, GetOverroundSafe(market.Kind)),
            ResultPosition = 0,
            Order = order
        });
    }

    public static double SnapToSixDp(double rng)
        => (double)Math.Round((decimal)rng, 6, MidpointRounding.AwayFromZero);

    public static double[] SnapToSixDp(double[] rngs)
    {
        var output = new double[rngs.Length];
        for (var i = 0; i < rngs.Length; i++)
            output[i] = SnapToSixDp(rngs[i]);
        return output;
    }

    private static decimal GetOverroundSafe(string marketKind)
    {
        // Any exception from the lookup, not only an unknown kind, falls back to 106.
        try
        {
            return StringOverrounder.GetOverround(marketKind);
        }
        catch
        {
            // Fallback for markets not in StringOverrounder
            return 106m;
        }
    }
}
