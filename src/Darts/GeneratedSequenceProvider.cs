/*
 * Builds in-memory lookup tables of visit sequences from the compiled DartsSequenceDataGenerated
 * tables when it is constructed, then serves random picks from them. The constructor runs Load
 * once, which turns each raw tuple array into a VisitSequence through SequencePicker.BuildSequence
 * and files it under a winner, loser or thrower/opponent nine-dart key. Pick calls hand the
 * caller's rng value to SequencePicker, which scales it to a list index and widens the search over
 * nearby visit counts and the First3Over100 flag when the exact key has no data. After
 * construction the tables are only read.
 */
namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Sequence provider that reads data from the auto-generated
/// <c>DartsSequences.cs</c> file.
/// No JSON files needed — the data is
/// compiled directly into the assembly as C# literals.
/// </summary>
public class GeneratedSequenceProvider : IDartsSequenceProvider
{
    /// <summary>
    /// Each key maps to a list of candidate sequences, and PickFrom chooses one by rng; a key whose
    /// list is empty counts as a miss, so the fallback search goes on.
    /// </summary>
    private readonly Dictionary<WinnerSequenceKey, List<VisitSequence>> _winners = new();
    private readonly Dictionary<LoserSequenceKey, List<VisitSequence>> _losers = new();
    /// <summary>
    /// Holds exactly one sequence per thrower/opponent pair; if a pair repeats in the source data,
    /// the later entry overwrites the earlier one.
    /// </summary>
    private readonly Dictionary<(string winner, string loser), VisitSequence> _nineDarts = new();

    public GeneratedSequenceProvider() => Load();

    private void Load()
    {
        // ---- Nine-dart ----
        foreach (var kvp in DartsSequenceDataGenerated.NineDarts)
        {
            var (thrower, opponent) = kvp.Key;
            _nineDarts[(thrower, opponent)] = BuildFromTuples(kvp.Value);
        }

        // ---- 170 checkout ----
        // Inject the single 170 sequence into bucket 1 of every
        // thrower/opponent cell present in the winner data.
        if (DartsSequenceDataGenerated.OneSeventy != null)
        {
            // The 170 sequence is built once, and the same instance is shared by every injected
            // key; its own visit count becomes the VisitCount of those keys, so a lookup for that
            // length finds it.
            var oneSeventySeq = BuildFromTuples(DartsSequenceDataGenerated.OneSeventy);
            int oneSeventyVisits = oneSeventySeq.Visits.Count;

            var cellsPresent = DartsSequenceDataGenerated.Winners.Keys
                .Select(k => (k.Thrower, k.Opponent))
                .Distinct();

            foreach (var (thrower, opponent) in cellsPresent)
            {
                // Both flag values get an entry, so the 170 is found whatever the request's
                // First3Over100 says; two thrower/opponent cells, for example, yield four injected
                // keys.
                foreach (bool first3Over100 in new[] { true, false })
                {
                    var key = new WinnerSequenceKey(thrower, opponent, 1, first3Over100, oneSeventyVisits);
                    _winners[key] = new List<VisitSequence> { oneSeventySeq };
                }
            }
        }

        // ---- Winners (overrides 170 injection for cells with real data) ----
        foreach (var kvp in DartsSequenceDataGenerated.Winners)
        {
            var (thrower, opponent, bucket, first3Over100, visitCount) = kvp.Key;
            var key = new WinnerSequenceKey(thrower, opponent, bucket, first3Over100, visitCount);
            // This runs after the injection, so a real winner list whose key equals an injected
            // one (bucket 1, same visit count) replaces the lone 170 sequence, while injected keys
            // with no matching real data keep it.
            _winners[key] = kvp.Value
                .Select(BuildFromTuples)
                .ToList();
        }

        // ---- Losers ----
        foreach (var kvp in DartsSequenceDataGenerated.Losers)
        {
            var (thrower, opponent, first3Over100, oneEightyCount, visitCount) = kvp.Key;
            var key = new LoserSequenceKey(thrower, opponent, first3Over100, oneEightyCount, visitCount);
            _losers[key] = kvp.Value.Select(BuildFromTuples).ToList();
        }
    }

    /// <summary>
    /// Passes on only the ids, dart string and visit type of each tuple; BuildSequence numbers the
    /// visits and carries the running total itself.
    /// </summary>
    private static VisitSequence BuildFromTuples(
        (string[] Ids, string Darts, VisitType Type, int Score, int Rem)[] visits) =>
        SequencePicker.BuildSequence(
            visits.Select(v => (v.Ids, v.Darts, v.Type)));

    // ------------------------------------------------------------------
    // IDartsSequenceProvider
    // ------------------------------------------------------------------

    public VisitSequence? PickWinner(WinnerSequenceKey key, double rng)
        => SequencePicker.PickWithVisitFallback(_winners, key, rng,
               key.VisitCount,
               (k, v) => k with { VisitCount = v },
               k => k with { First3Over100 = !k.First3Over100 });

    /// <summary>
    /// Uses the same fallback search as PickWinner, so it can return real bucket-1 data that
    /// overrode the injection, or a sequence of a neighbouring visit count, rather than the 170
    /// finish.
    /// </summary>
    public VisitSequence? Pick170(WinnerSequenceKey key, double rng)
        => PickWinner(key, rng); // same dictionary — 170 injected above

    /// <summary>
    /// Steps the 180 count up to 2, then down to 0, each time with the full visit-count and flag
    /// relaxation; for example, a requested count of 1 tries 1, then 2, then 0, while a count of 3
    /// skips the upward loop and tries 2, 1, 0.
    /// </summary>
    public VisitSequence? PickLoser(LoserSequenceKey key, double rng)
    {
        // First: try the exact key
        var result = SequencePicker.PickWithVisitFallback(_losers, key, rng,
            key.VisitCount,
            (k, v) => k with { VisitCount = v },
            k => k with { First3Over100 = !k.First3Over100 });

        if (result != null) return result;

        // Fallback: try more 180s (up to 2)
        for (int i = key.OneEightyCount + 1; i <= 2; i++)
        {
            var stepKey = key with { OneEightyCount = i };
            result = SequencePicker.PickWithVisitFallback(_losers, stepKey, rng,
                stepKey.VisitCount,
                (k, v) => k with { VisitCount = v },
                k => k with { First3Over100 = !k.First3Over100 });
            if (result != null) return result;
        }

        // Fallback: try fewer 180s
        for (int i = key.OneEightyCount - 1; i >= 0; i--)
        {
            var stepKey = key with { OneEightyCount = i };
            result = SequencePicker.PickWithVisitFallback(_losers, stepKey, rng,
                stepKey.VisitCount,
                (k, v) => k with { VisitCount = v },
                k => k with { First3Over100 = !k.First3Over100 });
            if (result != null) return result;
        }

        return null;
    }

    /// <summary>
    /// An exact pair match ignores rng; otherwise rng picks among all sequences thrown by the same
    /// winner against any opponent, and null means that winner has none.
    /// </summary>
    public VisitSequence? PickNineDart(string winnerCode, string loserCode, double rng)
    {
        // 1. Try exact thrower/opponent match
        if (_nineDarts.TryGetValue((winnerCode, loserCode), out var exact))
            return exact;

        // 2. Fallback: any 9-dart sequence for this thrower (even vs different opponent)
        var fallback = _nineDarts
            .Where(kvp => kvp.Key.winner == winnerCode)
            .Select(kvp => kvp.Value)
            .ToList();
        if (fallback.Count > 0)
        {
            // Clamping keeps rng equal to 1.0 inside the list: with 3 entries it gives 3, clamped
            // to index 2.
            int idx = Math.Min((int)(rng * fallback.Count), fallback.Count - 1);
            return fallback[idx];
        }

        return null;
    }

    // ------------------------------------------------------------------
    // Diagnostic properties
    // ------------------------------------------------------------------
    public int WinnerKeyCount => _winners.Count;
    public int LoserKeyCount => _losers.Count;
    public int NineDartCount => _nineDarts.Count;
    /// <summary>
    /// The shared 170 instance is counted once for every key it was injected under.
    /// </summary>
    public int TotalSequences => _winners.Values.Sum(v => v.Count)
                               + _losers.Values.Sum(v => v.Count)
                               + _nineDarts.Count;
    /// <summary>
    /// Always true, because the constructor loads the tables before the object can be used.
    /// </summary>
    public bool IsPopulated => true;
}
