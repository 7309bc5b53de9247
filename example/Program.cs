using CaldeLor.Sports.Games.Darts;
using CaldeLor.Sports.Games.Tennis;

// A darts leg between ASP and CRO with its visits and clip pools.
DartsSampleGame.Run();
Console.WriteLine();

// A tennis game priced from two strengths, then settled.
var strengths = new Dictionary<long, int> { [1L] = 60, [2L] = 40 };
var tennis = TennisGameFactory.CreateSimple(1001L, strengths, 1L, 2L);
foreach (var market in tennis.StringMarkets)
{
    Console.WriteLine(market.Kind);
    foreach (var s in market.Selections)
        Console.WriteLine($"  {s.Name,-4} p={s.Probability:F6} price={s.Price}");
}

var (scoreA, scoreB) = TennisGameFactory.DetermineTennisResult(tennis.StringMarkets, new[] { Random.Shared.NextDouble(), Random.Shared.NextDouble() });
Console.WriteLine($"Score: {scoreA}-{scoreB}");

// The tie-break points for that score, starting with the settled first-point winner.
var firstScorer = int.Parse(tennis.StringMarkets.First(m => m.Kind == TennisConstants.TEN_FIRSTPOINT)
    .Selections.First(s => s.ResultPosition == 1).Name);
foreach (var point in TennisGameFactory.GenerateTiebreakerSequence(scoreA, scoreB, firstScorer))
    Console.WriteLine($"  server {point.Server} scorer {point.Scorer} at {point.Location}");
Console.WriteLine();

// A leg resolved in one call.
var leg = DartsLegRunner.ResolveLeg(2001L, new DartsPlayer(1L, "ASP", 10200), new DartsPlayer(2L, "CRO", 9850));
Console.WriteLine($"Leg {leg.EventId}: winner {leg.WinnerCode} in {leg.Visits.Count} visits ({leg.VisitsA}, {leg.VisitsB})");
