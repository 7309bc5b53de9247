namespace CaldeLor.Game.Core;

/// <summary>
/// Pricing of market selections.
/// </summary>
public static class MarketDefinition
{
    /// <summary>
    /// Decimal odds of a selection: 100 / (probability x overround), with the overround in percent,
    /// rounded to two places. A probability of 0 or less has no price and gives 0.
    /// </summary>
    public static decimal CalculatePricePredetermined(double probability, decimal overround)
    {
        var p = (decimal)probability;
        if (p <= 0m)
            return 0m;

        return Math.Round(100m / (p * overround), 2, MidpointRounding.AwayFromZero);
    }
}
