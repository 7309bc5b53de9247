/*
 * Exercises the darts pipeline from start to finish. A two-player game is priced from player
 * strengths, and a result is drawn from uniform numbers and settled onto the markets. A single leg
 * is resolved into interleaved visits, and the helpers for checkout buckets, dart notation and
 * exact-score visits are checked on known values. Tests that replay a leg first call
 * DartsSequenceData.LoadFromGenerated, because the sequence provider is shared static state that
 * SequenceSourceTests swaps out. The helpers rebuild one fixed fixture each time and read a
 * market's settled selection by its result position.
 */
using CaldeLor.Game.Core;
using CaldeLor.Sports.Games.Darts;

namespace CaldeLor.Sports.Games.Tests;

public class DartsTests
{
    /// <summary>
    /// Builds the same single-leg 501 game for every test: event 9, player 1 with strength 10200 as
    /// ASP and player 2 with 9850 as CRO. A null provider leaves the factory on its default
    /// pricing.
    /// </summary>
    private static DartsGame Create(IDartsProbabilityProvider? provider = null) =>
        DartsGameFactory.CreateSimple(9L, new Dictionary<long, int> { [1L] = 10200, [2L] = 9850 }, 1L, 2L,
            DartsType.SingleLeg501, "ASP", "CRO", provider);

    /// <summary>
    /// Returns the name of the one selection with result position 1. Single throws if the market
    /// kind is absent or if zero or several selections won, so each call also asserts exactly one
    /// settlement.
    /// </summary>
    private static string Winner(DartsGame game, string kind) =>
        game.StringMarkets.Single(m => m.Kind == kind).Selections.Single(s => s.ResultPosition == 1).Name;

    /// <summary>
    /// Checks that visits alternate strictly from player 1 and are numbered 1, 2, 3 in throw order.
    /// Each player's count must match and the last visit must be the winner's. For example, a 5-4
    /// win by A gives nine visits by players 1,2,1,2,1,2,1,2,1, numbered 1 to 9.
    /// </summary>
    private static void AssertInterleaved(IReadOnlyList<(int Player, int VisitNumber)> visits, int visitsA, int visitsB, int winner)
    {
        Assert.Equal(visitsA, visits.Count(v => v.Player == 1));
        Assert.Equal(visitsB, visits.Count(v => v.Player == 2));
        for (var i = 0; i < visits.Count; i++)
        {
            // Even indices belong to player 1 and odd ones to player 2, so player 1 always throws
            // first.
            Assert.Equal(i % 2 + 1, visits[i].Player);
            Assert.Equal(i + 1, visits[i].VisitNumber);
        }
        Assert.Equal(winner, visits[^1].Player);
    }

    [Fact]
    public void CreateSimple_PricesEightOutcomesAndNineMarketsWithEitherProvider()
    {
        // Prices the same fixture with the default provider and with the Gaussian one, then holds
        // both to every invariant below.
        var poisson = Create();
        var gaussian = Create(new GaussianProbabilityProvider());

        foreach (var game in new[] { poisson, gaussian })
        {
            // The eight outcomes are (Na, Nb) visit counts. Na == Nb + 1 means A, throwing first,
            // checked out; Na == Nb means B did. Together they must sum to 1 within nine decimals.
            Assert.Equal(8, game.Probabilities.Count);
            Assert.Equal(1.0, game.Probabilities.Sum(p => p.Probability), 9);
            Assert.All(game.Probabilities, p => Assert.True(p.Na == p.Nb || p.Na == p.Nb + 1));
            // Every kind in the complete darts set is built except DAR_VISITOUTCOME. Both lists
            // are sorted, so market order does not matter.
            Assert.Equal(DartsConstants.GetDartsMarketsComplete().Where(k => k != DartsConstants.DAR_VISITOUTCOME).Order(),
                game.StringMarkets.Select(m => m.Kind).Order());
            // Summing as decimal makes the check exact, which only passes once each market's
            // probabilities are rounded to a fixed number of places.
            Assert.All(game.StringMarkets, m => Assert.Equal(1m, m.Selections.Sum(s => (decimal)s.Probability)));
            var winner = game.StringMarkets.Single(m => m.Kind == DartsConstants.DAR_WINNER).Selections;
            // The winner market is built from truncated millionths of the outcomes where A wins.
            var winA = game.Probabilities.Where(p => p.Na > p.Nb).Sum(p => p.Probability);
            // The one-millionth tolerance absorbs the truncation described above.
            Assert.Equal(winA, winner.Single(s => s.Name == "1").Probability, 0.000001);
            // Under is the winner-weighted sigmoid of (strength - 10000) * 0.0002, on the non-nine mass.
            static double Sig(int strength) => 1 / (1 + Math.Exp(-(strength - 10000) * 0.0002));
            // Only outcomes where A needed more than three visits count towards the non-nine mass.
            var nonNine = game.Probabilities.Where(p => p.Na > 3).Sum(p => p.Probability);
            var under = game.StringMarkets.Single(m => m.Kind == DartsConstants.DAR_COUO).Selections.Single(s => s.Name == "U");
            // Worked numbers: Sig(10200) = 1/(1+e^-0.04) ≈ 0.5100 and Sig(9850) = 1/(1+e^0.03) ≈
            // 0.4925. Each is weighted by that player's chance of winning.
            Assert.Equal(nonNine * (Sig(10200) * winA + Sig(9850) * (1 - winA)), under.Probability, 0.00001);
        }

        // The providers must give different outcome probabilities, or the provider argument would
        // have no visible effect.
        Assert.NotEqual(poisson.Probabilities.Select(p => p.Probability), gaussian.Probabilities.Select(p => p.Probability));
    }

    [Fact]
    public void DetermineResult_SettlesMarketsAndInterleavesTheVisits()
    {
        // Resets the shared provider to the compiled-in sequences, whatever an earlier test
        // installed.
        DartsSequenceData.LoadFromGenerated();
        var game = Create();

        // 0.5 falls in the (5, 4) outcome: A wins on the fifth visit.
        var (na, nb) = DartsGameFactory.DetermineResult(game, new[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 });

        // The counts are A's and B's visits. Five against four means A checked out on the fifth
        // visit, before B threw a fifth.
        Assert.Equal((5, 4), (na, nb));
        Assert.Equal(1, game.Winner);
        // The suppressed DAR_COMAX market is outside the standard set and is not settled.
        Assert.All(game.StringMarkets.Where(m => DartsConstants.GetDartsMarketsStandard().Contains(m.Kind)),
            m => Assert.Single(m.Selections, s => s.ResultPosition == 1));
        Assert.Equal("1", Winner(game, DartsConstants.DAR_WINNER));
        Assert.Equal("N", Winner(game, DartsConstants.DAR_NINE));
        // The colour and range drawn for the checkout are kept on the game and must equal the
        // settled names. The winner-with-range name joins the player number and the range letter,
        // for example "1O".
        Assert.Equal(game.CheckoutColour, Winner(game, DartsConstants.DAR_COCOLOUR));
        Assert.Equal("1" + game.CheckoutRange, Winner(game, DartsConstants.DAR_WINCOUO));
        AssertInterleaved(game.Visits.Select(v => (v.PlayerNumber, v.VisitNumber)).ToList(), na, nb, 1);

        // The winner's last visit checks out on a double of the drawn colour and range.
        var last = game.Visits[^1];
        Assert.Equal(VisitType.Checkout, last.Type);
        Assert.Equal(0, last.Remaining);
        // A checkout must end on a double, so the last dart's multiplier is 2 and its segment's
        // colour is the drawn one.
        Assert.Equal(2, last.Darts[^1].Multiplier);
        Assert.Equal(game.CheckoutColour, CheckoutBucketHelper.GetColourForDouble(last.Darts[^1].Segment));
        // Range "O" holds exactly when the checkout score reaches DefaultBoundary.
        Assert.Equal(game.CheckoutRange == "O", last.VisitScore >= CheckoutBucketHelper.DefaultBoundary);
        Assert.Equal(last.VisitScore, game.CheckoutValue);
        // The loser never reaches zero: every visit by B leaves points remaining.
        Assert.All(game.Visits.Where(v => v.PlayerNumber == 2), v => Assert.True(v.Remaining > 0));
    }

    [Fact]
    public void DetermineResult_PlaysTheNineDarterAndDrawsFreshNumbersWhenTheCountIsWrong()
    {
        DartsSequenceData.LoadFromGenerated();
        var nine = Create();

        // 0.0 falls in the first outcome, (3, 2): a nine-darter by A.
        DartsGameFactory.DetermineResult(nine, new double[8]);

        // A nine-darter settles the nine market to "Y" and is played as 180, 180, then a 141
        // checkout. This also makes all three of A's first visits over 100.
        Assert.Equal("Y", Winner(nine, DartsConstants.DAR_NINE));
        Assert.Equal(141, nine.CheckoutValue);
        Assert.Equal(new[] { 180, 180, 141 }, nine.Visits.Where(v => v.PlayerNumber == 1).Select(v => v.VisitScore));
        Assert.True(nine.PlayerAFirst3Over100);

        var fresh = Create();
        // Only one number is supplied, and the factory then draws fresh ones itself. So only the
        // shape of the result can be checked, not the exact counts.
        var (na, nb) = DartsGameFactory.DetermineResult(fresh, new[] { 0.5 });
        AssertInterleaved(fresh.Visits.Select(v => (v.PlayerNumber, v.VisitNumber)).ToList(), na, nb, fresh.Winner);
    }

    [Fact]
    public void ResolveLeg_GivesVisitsThatMatchTheVisitCounts()
    {
        DartsSequenceData.LoadFromGenerated();
        var asp = new DartsPlayer(1L, "ASP", 10200);
        var cro = new DartsPlayer(2L, "CRO", 9850);

        // Sweeps the leading number from near 0 to near 1 to reach a spread of outcomes without
        // pricing a game.
        foreach (var r in new[] { 0.001, 0.002, 0.2, 0.35, 0.6, 0.75, 0.9, 0.99 })
        {
            // Eight numbers built from r and its complement feed the leg; event id 5 stays fixed.
            var leg = DartsLegRunner.ResolveLeg(5L, asp, cro, new[] { r, 1 - r, r, 0.5, 1 - r, r, r, 0.3 });

            Assert.Equal(leg.Winner == 1 ? "ASP" : "CRO", leg.WinnerCode);
            AssertInterleaved(leg.Visits.Select(v => (v.PlayerNumber, v.VisitNumber)).ToList(), leg.VisitsA, leg.VisitsB, leg.Winner);
            Assert.All(leg.Visits, v => Assert.Equal(v.PlayerNumber == 1 ? "ASP" : "CRO", v.PlayerCode));
            // The final visit is always the checkout, and its score is the leg's checkout value.
            Assert.True(leg.Visits[^1].IsCheckout);
            Assert.Equal(leg.CheckoutValue, leg.Visits[^1].VisitScore);
        }

        // Either player being null is rejected. The three-argument form shows the numbers may be
        // omitted.
        Assert.Throws<ArgumentNullException>(() => DartsLegRunner.ResolveLeg(5L, null!, cro));
        Assert.Throws<ArgumentNullException>(() => DartsLegRunner.ResolveLeg(5L, asp, null!));
    }

    [Fact]
    public void SampleGame_WritesAResolvedLegWithClipPools()
    {
        // Runs the sample into an in-memory writer and checks only the shape of the text. That
        // shape is the header line, some visit with named clips, some visit falling back to a
        // generic pool, and the checkout as the second-to-last non-empty line with 0 remaining.
        var writer = new StringWriter();

        DartsSampleGame.Run(writer);

        var lines = writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("Event 12345: ASP vs CRO", lines[0]);
        Assert.Contains(lines, l => l.Contains("clip pool ("));
        Assert.Contains(lines, l => l.Contains("clip pool: <generic"));
        Assert.Contains("[Checkout]", lines[^2]);
        Assert.EndsWith("(rem 0)", lines[^2]);
    }

    [Fact]
    public void CheckoutBucketHelper_MapsRangeColourAnd170ToBuckets()
    {
        // Bucket 1 is the 170 case. Red doubles give 2 below the boundary and 3 at or over it;
        // green doubles give 4 and 5.
        Assert.Equal(1, CheckoutBucketHelper.GetBucket(false, true, "GREEN"));
        Assert.Equal(2, CheckoutBucketHelper.GetBucket(false, false, "RED"));
        Assert.Equal(3, CheckoutBucketHelper.GetBucket(true, false, "RED"));
        Assert.Equal(4, CheckoutBucketHelper.GetBucket(false, false, "GREEN"));
        Assert.Equal(5, CheckoutBucketHelper.GetBucket(true, false, "GREEN"));
        Assert.Equal(2, CheckoutBucketHelper.GetBucket(true, false, "red"));
        // Each bucket's properties must map back to the same bucket.
        foreach (var bucket in CheckoutBucketHelper.AllBuckets)
        {
            var (over, is170, colour) = CheckoutBucketHelper.GetProperties(bucket);
            Assert.Equal(bucket, CheckoutBucketHelper.GetBucket(over, is170, colour));
        }
        // Bucket 0 is outside AllBuckets and reports the same properties as bucket 2.
        Assert.Equal(CheckoutBucketHelper.GetProperties(2), CheckoutBucketHelper.GetProperties(0));
        // Segments 20 and 25 (the bull) are red doubles; 16 is green.
        Assert.Equal("RED", CheckoutBucketHelper.GetColourForDouble(20));
        Assert.Equal("RED", CheckoutBucketHelper.GetColourForDouble(25));
        Assert.Equal("GREEN", CheckoutBucketHelper.GetColourForDouble(16));
    }

    [Fact]
    public void BuildExactScoreVisit_ScoresTheTargetInUpToThreeDarts()
    {
        // These totals cannot be made with one to three darts. Every other score from 1 to 180
        // must be hit exactly.
        var impossible = new[] { 163, 166, 169, 172, 173, 175, 176, 178, 179 };
        foreach (var target in Enumerable.Range(1, 180).Except(impossible))
        {
            var darts = DartsSequenceFactory.BuildExactScoreVisit(target);
            Assert.InRange(darts.Length, 1, 3);
            Assert.Equal(target, darts.Sum(d => new Dart(d).Score));
        }

        Assert.Equal(new[] { "T20" }, DartsSequenceFactory.BuildExactScoreVisit(60));
        // Targets outside the buildable range do not round-trip. 0 yields a single "1", 181 yields
        // three treble 20s, and the unreachable 179 yields T20, T20, 20, which is 140.
        Assert.Equal(new[] { "1" }, DartsSequenceFactory.BuildExactScoreVisit(0));
        Assert.Equal(new[] { "T20", "T20", "T20" }, DartsSequenceFactory.BuildExactScoreVisit(181));
        Assert.Equal(new[] { "T20", "T20", "20" }, DartsSequenceFactory.BuildExactScoreVisit(179));
    }

    [Fact]
    public void DartAndVisit_ReadNotationAndTotalTheVisit()
    {
        // Notation is a T or D prefix on a segment, "Bull" for double 25, or a bare number for a
        // single. Score is segment times multiplier, so D16 scores 32 and "25" scores 25.
        Assert.Equal((20, 3, 60), (new Dart("T20").Segment, new Dart("T20").Multiplier, new Dart("T20").Score));
        Assert.Equal(32, new Dart("D16").Score);
        Assert.Equal(50, new Dart("Bull").Score);
        Assert.Equal(25, new Dart("25").Score);
        Assert.Equal(19, new Dart("19").Score);
        Assert.Equal("Bull", new Dart(25, 2).Location);
        Assert.Equal("25", new Dart(25, 1).Location);
        Assert.Equal("D16", new Dart(16, 2).Location);
        // An unknown prefix throws FormatException.
        Assert.Throws<FormatException>(() => new Dart("X1"));

        // The third argument is the total scored before the visit. 331 plus T20, T20, Bull (170)
        // reaches 501 with 0 remaining.
        var visit = DartsVisit.Create(4, 2, 331, new[] { "T20", "T20", "Bull" }, VisitType.Checkout);
        Assert.Equal((170, 501, 0, true), (visit.VisitScore, visit.RunningTotal, visit.Remaining, visit.IsCheckout));
        // Clip ids are empty when none are given.
        Assert.Empty(visit.ClipIds);
        // Overshooting is not rejected: 450 plus 60 leaves remaining at -9, and the visit is not a
        // checkout.
        var bust = DartsVisit.Create(1, 1, 450, new[] { "T20" }, VisitType.Scoring);
        Assert.Equal((-9, false), (bust.Remaining, bust.IsCheckout));
    }
}
