/*
 * Runs one fixed leg and prints it. It populates all sequences through DartsSequenceFactory, then
 * builds a SingleLeg501 game for players 1 and 2 with set strengths. It resolves the game with a
 * fixed array of random numbers, then writes the summary and each visit's darts and clip ids to
 * the given writer or the console.
 */
using System;
using System.IO;
using System.Linq;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Self-contained demo that pre-populates every visit sequence and shows a
    /// complete resolved leg with clip pools logged inline.
    /// </summary>
    public static class DartsSampleGame
    {
        public static void Run(TextWriter writer = null)
        {
            // A null writer falls back to Console.Out, so calling Run() with no argument prints to
            // the console.
            var w = writer ?? Console.Out;

            // ---- pre-populate every sequence once -----------
            DartsSequenceFactory.PopulateAll();

            // ---- two players --------------
            var strengths = new System.Collections.Generic.Dictionary<long, int>
            {
                [1L] = 10200,               // ≈ 102.00 ppr
                [2L] = 9850                 // ≈  98.50 ppr
            };

            var game = DartsGameFactory.CreateSimple(
                12345L,
                strengths,
                1L,
                2L,
                DartsType.SingleLeg501,
                "ASP",
                "CRO",
                null);

            // ---- resolve the leg (fixed random numbers for determinism) ---
            double[] randomNumbers = {
                0.42, 0.55,
                0.3, 0.1, 0.65, 0.65,
                0.5, 0.73
            };

            DartsGameFactory.DetermineResult(game, randomNumbers);

            w.WriteLine($"Event {game.EventId}: {game.PlayerACode} vs {game.PlayerBCode}");
            w.WriteLine($"  Outcome: ({game.VisitOutcomeA}, {game.VisitOutcomeB})  Winner: Player {game.Winner}");
            // Only a CheckoutRange of exactly "O" prints Over; any other value prints Under.
            w.WriteLine($"  Checkout: {game.CheckoutValue} ({game.CheckoutColour}, {(game.CheckoutRange == "O" ? "Over" : "Under")} boundary)");
            w.WriteLine($"  170?: {game.Is170Checkout}   180s: {game.OneEightyCount}");
            w.WriteLine($"  A 1st-3 >100: {game.PlayerAFirst3Over100}   B 1st-3 >100: {game.PlayerBFirst3Over100}");
            w.WriteLine();

            // ---- visit sequence with clip pools -------------------------
            w.WriteLine("Visit sequence (interleaved A/B):");
            foreach (var v in game.Visits)
            {
                var who = v.PlayerNumber == 1 ? game.PlayerACode : game.PlayerBCode;
                var darts = string.Join(",", v.Darts.Select(d => d.Location));
                w.WriteLine($"  v{v.VisitNumber} {who} [{v.Type}] {darts} = {v.VisitScore}  (rem {v.Remaining})");

                // An empty clip list prints a placeholder line instead of ids.
                if (v.ClipIds.Length == 0)
                {
                    w.WriteLine("      clip pool: <generic — selector falls back>");
                }
                else
                {
                    // At most five ids are listed; with eight ids the line shows the first five
                    // and then ", … (+3 more)".
                    w.WriteLine($"      clip pool ({v.ClipIds.Length}): {string.Join(", ", v.ClipIds.Take(5))}" +
                        (v.ClipIds.Length > 5 ? $", … (+{v.ClipIds.Length - 5} more)" : ""));
                }
            }
        }
    }
}
