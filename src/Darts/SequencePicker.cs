/*
 * Holds the lookup and construction helpers shared by both sequence providers. BuildSequence turns
 * raw visits into a VisitSequence with running totals, PickFrom maps an rng value onto one entry
 * of a keyed list, and PickWithVisitFallback searches nearby visit counts and then one relaxed key
 * field.
 */
namespace CaldeLor.Sports.Games.Darts;

internal static class SequencePicker
{
    // ------------------------------------------------------------------
    // Generic picking helpers
    // ------------------------------------------------------------------

    private static readonly int[] VisitOffsets = { 0, -1, 1, -2, 2 };

    public static VisitSequence? PickWithVisitFallback<TKey>(
        Dictionary<TKey, List<VisitSequence>> dict,
        TKey key,
        double rng,
        int keyVisits,
        Func<TKey, int, TKey> applyVisits,
        Func<TKey, TKey> relaxOther)
    {
        foreach (var delta in VisitOffsets)
        {
            int v = keyVisits + delta;
            // Visit counts outside 2 to 6 are never looked up.
            if (v < 2 || v > 6) continue;
            var seq = PickFrom(dict, applyVisits(key, v), rng);
            if (seq != null) return seq;
        }
        // The relaxed key is built only once, and it is searched with the same offsets before null
        // is returned.
        var k2 = relaxOther(key);
        foreach (var delta in VisitOffsets)
        {
            int v = keyVisits + delta;
            if (v < 2 || v > 6) continue;
            var seq = PickFrom(dict, applyVisits(k2, v), rng);
            if (seq != null) return seq;
        }
        return null;
    }

    public static VisitSequence? PickFrom<TKey>(
        Dictionary<TKey, List<VisitSequence>> dict,
        TKey key,
        double rng)
    {
        if (!dict.TryGetValue(key, out var list) || list.Count == 0) return null;
        // rng 0.5 over 4 entries gives index 2; rng 1.0 gives 4, which is clamped to 3.
        int idx = Math.Min((int)(rng * list.Count), list.Count - 1);
        return list[idx];
    }

    /// <summary>Build a <see cref="VisitSequence"/> from a list of visits.</summary>
    public static VisitSequence BuildSequence(IEnumerable<(string[] Ids, string Darts, VisitType Type)> visits)
    {
        var visitList = new List<DartsVisit>();
        // Each visit receives the total scored before it; visits of 100 and 140 are created with 0
        // and then 100.
        int previousTotal = 0;
        int visitNum = 0;
        foreach (var (ids, darts, type) in visits)
        {
            // Split the comma-delimited dart expression (e.g. "T20,T20,BULL")
            var parts = darts.Split(',');

            var v = DartsVisit.Create(++visitNum, 0, previousTotal, parts, type, ids);
            visitList.Add(v);
            previousTotal += v.VisitScore;
        }

        // CheckoutValue is the last visit's score only when that visit is a checkout, and
        // otherwise 0, including for an empty sequence; OneEightyCount counts visits scoring
        // exactly 180.
        return new VisitSequence
        {
            Visits = visitList,
            CheckoutValue = visitList.Count > 0 && visitList[^1].Type == VisitType.Checkout
                ? visitList[^1].VisitScore : 0,
            OneEightyCount = visitList.Count(v => v.VisitScore == 180)
        };
    }
}
