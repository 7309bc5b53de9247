namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Provides pre-baked visit sequences for darts.
/// Implementations include <see cref="GeneratedSequenceProvider"/> (compiled-in
/// data) and <see cref="JsonSequenceProvider"/> (file-based JSON loader).
/// </summary>
public interface IDartsSequenceProvider
{
    /// <summary>Returns a random visit sequence for the winning player.</summary>
    VisitSequence? PickWinner(WinnerSequenceKey key, double rng);

    /// <summary>Returns a random 170-checkout sequence.</summary>
    VisitSequence? Pick170(WinnerSequenceKey key, double rng);

    /// <summary>Returns a random visit sequence for the losing player.</summary>
    VisitSequence? PickLoser(LoserSequenceKey key, double rng);

    /// <summary>Returns a nine-dart sequence for the winner vs loser matchup.</summary>
    VisitSequence? PickNineDart(string winnerCode, string loserCode, double rng);

    // ==================================================================
    // Diagnostics
    // ==================================================================
    /// <summary>Number of distinct winner key groups loaded.</summary>
    int WinnerKeyCount { get; }
    /// <summary>Number of distinct loser key groups loaded.</summary>
    int LoserKeyCount { get; }
    /// <summary>Number of nine-dart sequences loaded.</summary>
    int NineDartCount { get; }
    /// <summary>Total number of sequences across all categories.</summary>
    int TotalSequences { get; }
    /// <summary>Whether data has been loaded (may be empty).</summary>
    bool IsPopulated { get; }
}
