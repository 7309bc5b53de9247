/*
 * Checks the tennis set decided by a tie-break. A game is priced from two strengths into twelve
 * set scores and five markets, and every market other than the score market is derived from it.
 * One uniform number then settles every market, and a tie-break is generated point by point and
 * validated. Create fixes event 7 and players 1 and 2, varying only their strengths.
 * DetermineTennisResult takes just the market list, reads the score market and writes result
 * positions back onto those same selections.
 */
using CaldeLor.Game.Core;
using CaldeLor.Sports.Games.Tennis;

namespace CaldeLor.Sports.Games.Tests;

public class TennisTests
{
    private static TennisGame Create(int strengthA, int strengthB) =>
        TennisGameFactory.CreateSimple(7L, new Dictionary<long, int> { [1L] = strengthA, [2L] = strengthB }, 1L, 2L);

    private static StringMarket Market(TennisGame game, string kind) => game.StringMarkets.Single(m => m.Kind == kind);

    private static string Winner(TennisGame game, string kind) =>
        Market(game, kind).Selections.Single(s => s.ResultPosition == 1).Name;

    [Fact]
    public void CreateSimple_PricesTwelveScoresAndFiveMarkets()
    {
        // Strength 3 against 1 makes A the favourite.
        var game = Create(3, 1);

        Assert.Equal(12, game.Probabilities.Count);
        Assert.Equal(1.0, game.Probabilities.Sum(p => p.weight), 9);
        Assert.Equal(TennisConstants.GetTennisMarketsTieBreak().Order(), game.StringMarkets.Select(m => m.Kind).Order());
        foreach (var market in game.StringMarkets)
        {
            Assert.Equal(1m, market.Selections.Sum(s => (decimal)s.Probability));
            // Every probability is already at six decimals and priced at the 106 overround.
            Assert.All(market.Selections, s => Assert.Equal(Math.Round(s.Probability, 6), s.Probability));
            Assert.All(market.Selections, s => Assert.Equal(MarketDefinition.CalculatePricePredetermined(s.Probability, 106m), s.Price));
        }
    }

    [Fact]
    public void CreateSimple_DerivesMarketsFromTheRenamedScores()
    {
        var game = Create(3, 1);
        var score = Market(game, TennisConstants.TEN_SCORE).Selections.ToDictionary(s => s.Name, s => (decimal)s.Probability);
        decimal Sum(params string[] names) => names.Sum(n => score[n]);

        // No 6-5 selection exists; the close scores appear only as 7-5 and its mirror 5-7.
        Assert.Contains("7-5", score.Keys);
        Assert.Contains("5-7", score.Keys);
        Assert.DoesNotContain("6-5", score.Keys);
        var winner = Market(game, TennisConstants.TEN_WINNER).Selections;
        // A wins on every score where A reaches 6 or 7. Under holds the three shortest sets either
        // way, six to eight games. The smallest margin, 2, groups 6-4 and 7-5 with their mirrors.
        Assert.Equal(Sum("6-0", "6-1", "6-2", "6-3", "6-4", "7-5"), (decimal)winner.Single(s => s.Name == "1").Probability);
        var total = Market(game, TennisConstants.TEN_TOTALUO).Selections;
        Assert.Equal(Sum("6-0", "6-1", "6-2", "0-6", "1-6", "2-6"), (decimal)total.Single(s => s.Name == "U").Probability);
        var margin = Market(game, TennisConstants.TEN_MARGIN).Selections;
        Assert.Equal(new[] { "2", "3", "4", "5", "6" }, margin.Select(s => s.Name));
        Assert.Equal(Sum("6-4", "7-5", "4-6", "5-7"), (decimal)margin[0].Probability);
        Assert.True(winner.Single(s => s.Name == "1").Probability > 0.5);
    }

    [Fact]
    public void CreateSimple_TreatsTwoZeroStrengthsAsEqual()
    {
        // Strengths of zero price exactly like equal strengths of 1.
        Assert.Equal(Create(1, 1).Probabilities, Create(0, 0).Probabilities);
        // The 0.01 shift favours player A even at equal strengths.
        Assert.True(Create(1, 1).Probabilities[0].weight > Create(1, 1).Probabilities[6].weight);
    }

    [Fact]
    public void DetermineTennisResult_SettlesEveryMarket()
    {
        var game = Create(3, 1);

        // A draw of 0.0 lands in the first score, 6-0. That settles A as winner, under, and margin
        // 6, and with no second number the first point also goes to A.
        var result = TennisGameFactory.DetermineTennisResult(game.StringMarkets, new[] { 0.0 });

        Assert.Equal((6, 0), result);
        // Every selection ends with result position 1 for a winner or 2 for a loser, and each
        // market has exactly one winner.
        Assert.All(game.StringMarkets, m =>
        {
            Assert.Single(m.Selections, s => s.ResultPosition == 1);
            Assert.All(m.Selections, s => Assert.Contains(s.ResultPosition, new[] { 1, 2 }));
        });
        Assert.Equal("6-0", Winner(game, TennisConstants.TEN_SCORE));
        Assert.Equal("1", Winner(game, TennisConstants.TEN_WINNER));
        Assert.Equal("U", Winner(game, TennisConstants.TEN_TOTALUO));
        Assert.Equal("6", Winner(game, TennisConstants.TEN_MARGIN));
        Assert.Equal("1", Winner(game, TennisConstants.TEN_FIRSTPOINT));
    }

    [Fact]
    public void DetermineTennisResult_CountsSevenAsAWinAndDrawsTheFirstPoint()
    {
        var game = Create(3, 1);
        // The cumulative probability up to and including 7-5, the sixth score.
        var upTo75 = (double)Market(game, TennisConstants.TEN_SCORE).Selections.Take(6).Sum(s => (decimal)s.Probability);

        // A draw equal to the cumulative total through 7-5 selects 7-5, so a boundary value
        // belongs to the lower-ranked score. 7-5 counts as an A win, over, and margin 2. The
        // second number picks the first-point winner: 0.0 gives A and 1.0 gives B.
        Assert.Equal((7, 5), TennisGameFactory.DetermineTennisResult(game.StringMarkets, new[] { upTo75, 0.0 }));
        Assert.Equal("1", Winner(game, TennisConstants.TEN_WINNER));
        Assert.Equal("O", Winner(game, TennisConstants.TEN_TOTALUO));
        Assert.Equal("2", Winner(game, TennisConstants.TEN_MARGIN));
        Assert.Equal("1", Winner(game, TennisConstants.TEN_FIRSTPOINT));

        TennisGameFactory.DetermineTennisResult(game.StringMarkets, new[] { upTo75, 1.0 });
        Assert.Equal("2", Winner(game, TennisConstants.TEN_FIRSTPOINT));

        // 1.0 selects the last score, 5-7, which settles B as winner.
        Assert.Equal((5, 7), TennisGameFactory.DetermineTennisResult(game.StringMarkets, new[] { 1.0 }));
        Assert.Equal("2", Winner(game, TennisConstants.TEN_WINNER));
    }

    [Fact]
    public void DetermineTennisResult_RejectsMissingInput()
    {
        var markets = Create(3, 1).StringMarkets;

        // An empty market list, an empty number array, or a list without the score market each
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => TennisGameFactory.DetermineTennisResult(new List<StringMarket>(), new[] { 0.5 }));
        Assert.Throws<ArgumentException>(() => TennisGameFactory.DetermineTennisResult(markets, Array.Empty<double>()));
        var noScore = markets.Where(m => m.Kind != TennisConstants.TEN_SCORE).ToList();
        Assert.Throws<ArgumentException>(() => TennisGameFactory.DetermineTennisResult(noScore, new[] { 0.5 }));
    }

    [Fact]
    public void GenerateTiebreakerSequence_ListsEveryPointAndMirrorsAlternateCalls()
    {
        var first = TennisGameFactory.GenerateTiebreakerSequence(7, 5, 2);
        // Identical arguments give mirrored court locations on the second call. The generator
        // therefore keeps state between calls and alternates sides.
        var second = TennisGameFactory.GenerateTiebreakerSequence(7, 5, 2);

        // 7-5 is twelve points. The third argument names who wins the first point, and the set
        // winner takes the last one.
        Assert.Equal(12, first.Count);
        Assert.Equal(2, first[0].Scorer);
        Assert.Equal(1, first[^1].Scorer);
        Assert.Equal(7, first.Count(p => p.Scorer == 1));
        // Serve goes to player 1 for the first point and then alternates in pairs.
        Assert.Equal(new[] { 1, 2, 2, 1, 1, 2, 2, 1, 1, 2, 2, 1 }, first.Select(p => p.Server));
        var mirror = new Dictionary<string, string> { ["tl"] = "tr", ["tr"] = "tl", ["bl"] = "br", ["br"] = "bl" };
        Assert.Equal(first.Select(p => mirror[p.Location]), second.Select(p => p.Location));

        // A lost tie-break: B has the seven points and the last one.
        var lost = TennisGameFactory.GenerateTiebreakerSequence(6, 7, 1);
        Assert.Equal((6, 7, 2), (lost.Count(p => p.Scorer == 1), lost.Count(p => p.Scorer == 2), lost[^1].Scorer));
    }

    /// <summary>
    /// Rejected inputs are a 5-4 score with nobody on seven, an 8-3 score, a negative score, and a
    /// first scorer other than 1 or 2.
    /// </summary>
    [Theory]
    [InlineData(5, 4, 1)]
    [InlineData(8, 3, 1)]
    [InlineData(6, -1, 1)]
    [InlineData(6, 3, 3)]
    public void GenerateTiebreakerSequence_RejectsBadInput(int scoreA, int scoreB, int firstScorer)
    {
        Assert.Throws<ArgumentException>(() => TennisGameFactory.GenerateTiebreakerSequence(scoreA, scoreB, firstScorer));
    }
}
