/*
 * Finds up to three dart locations whose scores add up to a target. It tries one dart, then pairs,
 * then triples, scanning the index-aligned ScoreValues and ScoreStrings tables in their listed
 * order. When no combination matches, it falls back to fixed visits chosen by the size of the
 * target.
 */
using System;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Builder helper for darts visits: finds a combination of up to three
    /// darts scoring an exact target.
    /// </summary>
    public static class DartsSequenceBuilder
    {
        /// <summary>
        /// Kept index-aligned with ScoreStrings; the order decides which combination is returned,
        /// since earlier entries are preferred.
        /// </summary>
        static readonly int[] ScoreValues = {
            60,57,54,51,48,45, 50,25,
            20,19,18,
            42,39,36,33,30,
            17,16,15,14,13,12,11,10,9,8,7,6,5,4,3,2,1
        };

        static readonly string[] ScoreStrings = {
            "T20","T19","T18","T17","T16","T15","Bull","25",
            "20","19","18",
            "T14","T13","T12","T11","T10",
            "17","16","15","14","13","12","11","10","9",
            "8","7","6","5","4","3","2","1"
        };

        public static string[] BuildExactScoreVisitPublic(int target)
        {
            // Out-of-range targets get fixed answers: zero or less gives a single "1", and above
            // 180 gives three T20 scoring 180.
            if (target <= 0) return new[] { "1" };
            if (target > 180) return new[] { "T20", "T20", "T20" };

            // Single dart
            for (int i = 0; i < ScoreValues.Length; i++)
                if (ScoreValues[i] == target)
                    return new[] { ScoreStrings[i] };

            // Two-dart combination
            int bestIdx = ScoreValues.Length;
            string[] bestPair = null;
            for (int i = 0; i < ScoreValues.Length; i++)
            {
                int need = target - ScoreValues[i];
                if (need <= 0) continue;
                // j starts at i, so each pair is taken only in table order. j stops before
                // bestIdx, so a later first dart replaces the pair only when its partner sits
                // earlier in the table. For 100, i=6 (50) finds j=6, and the method returns Bull,
                // Bull.
                for (int j = i; j < ScoreValues.Length && j < bestIdx; j++)
                {
                    if (ScoreValues[j] == need)
                    {
                        bestIdx = j;
                        bestPair = new[] { ScoreStrings[i], ScoreStrings[j] };
                        break;
                    }
                }
            }
            if (bestPair != null) return bestPair;

            // Three-dart combination
            int bestIdx3 = ScoreValues.Length;
            string[] bestTriple = null;
            for (int i = 0; i < ScoreValues.Length && i < bestIdx3; i++)
            for (int j = i; j < ScoreValues.Length && j < bestIdx3; j++)
            {
                int need = target - ScoreValues[i] - ScoreValues[j];
                if (need <= 0) continue;
                for (int k = j; k < ScoreValues.Length; k++)
                {
                    if (k >= bestIdx3) break;
                    if (ScoreValues[k] == need)
                    {
                        bestIdx3 = k;
                        bestTriple = new[] { ScoreStrings[i], ScoreStrings[j], ScoreStrings[k] };
                        break;
                    }
                }
            }
            if (bestTriple != null) return bestTriple;

            // Best-effort fallback
            if (target >= 140) return new[] { "T20", "T20", "20" };
            if (target >= 100) return new[] { "T20", "20", "20" };
            if (target >= 60) return new[] { "20", "20", "20" };
            return new[] { "20", "5", "1" };
        }
    }
}
