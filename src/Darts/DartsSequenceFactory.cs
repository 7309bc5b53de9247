namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Populates the compiled <see cref="DartsSequenceData"/> static dictionaries
/// from the auto-generated <c>DartsSequences.cs</c>.
/// Call <see cref="PopulateAll"/> before using <see cref="DartsSequenceData"/>.
/// </summary>
public static class DartsSequenceFactory
{
    /// <summary>
    /// Copies all generated data into <see cref="DartsSequenceData"/>.
    /// </summary>
    public static void PopulateAll() => DartsSequenceData.LoadFromGenerated();

    /// <summary>
    /// Returns a concrete visit (dart expressions) that exactly scores
    /// <paramref name="target"/> points.
    /// Delegates to <see cref="DartsSequenceBuilder"/>.
    /// </summary>
    public static string[] BuildExactScoreVisit(int target)
        => DartsSequenceBuilder.BuildExactScoreVisitPublic(target);
}
