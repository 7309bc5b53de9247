namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Provides calculation methods for Darts probabilities.
/// </summary>
public interface IDartsProbabilityProvider
{
    /// <summary>
    /// Gets the name of the provider.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Calculates the visit probabilities for the given strength.
    /// </summary>
    /// <param name="strength">The player's skill strength.</param>
    /// <returns>An array of probabilities.</returns>
    double[] CalculateVisitProbabilities(int strength);
}
