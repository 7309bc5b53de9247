/*
 * Checks where visit sequences come from: a JSON provider parsed from a small inline document, the
 * static DartsSequenceData switch between providers, and the compiled-in generated data. The
 * generated data must agree with its own keys. The JSON holds one winner leg for AAA against BBB
 * in bucket 4 and one losing run for BBB, so lookups, fallbacks and counts can be traced by hand.
 * DartsSequenceData is shared static state, so the switching test restores the generated provider
 * in a finally block.
 */
using CaldeLor.Sports.Games.Darts;

namespace CaldeLor.Sports.Games.Tests;

public class SequenceSourceTests
{
    /// <summary>
    /// Each visit lists darts, type, score and remaining, and clip ids are optional. The winner leg
    /// goes 140, 140, 162, 59 down to 0; the loser run scores 60, 180, 66 = 306 and leaves 195.
    /// </summary>
    private const string Json = """
        {
          "nine_dart": [],
          "winners": [
            { "thrower": "AAA", "opponent": "BBB", "bucket": 4, "first3_over_100": true, "visit_count": 4,
              "sequences": [[
                { "clip_ids": ["AAA-140"], "darts": "T20,T20,20", "type": "Scoring", "score": 140, "remaining": 361 },
                { "darts": "T20,T20,20", "type": "Scoring", "score": 140, "remaining": 221 },
                { "darts": "T20,T19,T15", "type": "Strategic", "score": 162, "remaining": 59 },
                { "clip_ids": ["AAA-59"], "darts": "19,D20", "type": "Checkout", "score": 59, "remaining": 0 }
              ]] }
          ],
          "losers": [
            { "thrower": "BBB", "opponent": "AAA", "first3_over_100": false, "one_eighty_count": 1, "visit_count": 3,
              "sequences": [[
                { "darts": "20,20,20", "type": "Scoring", "score": 60, "remaining": 441 },
                { "darts": "T20,T20,T20", "type": "Scoring", "score": 180, "remaining": 261 },
                { "darts": "T20,5,1", "type": "Scoring", "score": 66, "remaining": 195 }
              ]] }
          ]
        }
        """;

    [Fact]
    public void JsonSequenceProvider_PicksByKeyAndFallsBackOnVisitCount()
    {
        var provider = JsonSequenceProvider.FromJson(Json);

        // The key's fields line up with the JSON: thrower, opponent, bucket, first-three-over-100
        // flag, visit count. 0.5 is the draw among that key's sequences.
        var exact = provider.PickWinner(new WinnerSequenceKey("AAA", "BBB", 4, true, 4), 0.5);
        Assert.NotNull(exact);
        Assert.Equal(59, exact.CheckoutValue);
        // Remaining values are taken from the JSON as given. A missing clip_ids array reads as an
        // empty list.
        Assert.Equal(new[] { 361, 221, 59, 0 }, exact.Visits.Select(v => v.Remaining));
        Assert.Equal(new[] { "AAA-140" }, exact.Visits[0].ClipIds);
        Assert.Empty(exact.Visits[1].ClipIds);
        Assert.Equal(VisitType.Strategic, exact.Visits[2].Type);

        // No five-visit or under-100 sequence: the nearest visit count, then the other flag, is used.
        Assert.Same(exact, provider.PickWinner(new WinnerSequenceKey("AAA", "BBB", 4, false, 5), 0.5));
        // A different bucket finds nothing, and so does a visit count of 7.
        Assert.Null(provider.PickWinner(new WinnerSequenceKey("AAA", "BBB", 5, true, 4), 0.5));
        Assert.Null(provider.PickWinner(new WinnerSequenceKey("AAA", "BBB", 4, true, 7), 0.5));
        // The key asks for no 180s, yet the run holding one 180 is still returned.
        var loser = provider.PickLoser(new LoserSequenceKey("BBB", "AAA", false, 0, 3), 0.5);
        Assert.Equal(1, loser?.OneEightyCount);
        // The counts are winner keys, loser keys, nine-dart legs, and all sequences: one winner
        // leg plus one loser run makes 2.
        Assert.Equal((1, 1, 0, 2), (provider.WinnerKeyCount, provider.LoserKeyCount, provider.NineDartCount, provider.TotalSequences));
        // A JSON document of null is rejected with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => JsonSequenceProvider.FromJson("null"));

        // The 170 leg goes into bucket 1 of each winner pair, with or without nine-darters in the file.
        var with170 = JsonSequenceProvider.FromJson(Json.Replace("\"nine_dart\": [],", """
            "nine_dart": [], "one_seventy": [ { "darts": "T20,T20,T20", "type": "Scoring" },
              { "darts": "T20,T20,T20", "type": "Scoring" }, { "darts": "T20,T20,Bull", "type": "Checkout" } ],
            """));
        // The inserted legs close with T20, T20, Bull after two 180s, so the picked leg's checkout
        // value is 170.
        Assert.Equal(170, with170.Pick170(new WinnerSequenceKey("AAA", "BBB", 1, false, 3), 0.5)?.CheckoutValue);
    }

    [Fact]
    public void DartsSequenceData_SwitchesBetweenSources()
    {
        try
        {
            // An explicitly set provider replaces the active one, and its description records that
            // it was explicit.
            DartsSequenceData.SetProvider(JsonSequenceProvider.FromJson(Json));
            Assert.Equal("JsonSequenceProvider (explicit)", DartsSequenceData.ActiveProviderDescription);
            Assert.Equal(2, DartsSequenceData.TotalSequences);
            Assert.NotNull(DartsSequenceData.PickWinner(new WinnerSequenceKey("AAA", "BBB", 4, true, 4), 0));
            // The inline JSON has no nine-darters, so this lookup returns null.
            Assert.Null(DartsSequenceData.PickNineDart("ASP", "CRO", 0));

            // PopulateAll installs the generated provider in place of the JSON one, which is why
            // the AAA key no longer resolves below.
            DartsSequenceFactory.PopulateAll();
            Assert.Equal("GeneratedSequenceProvider (explicit)", DartsSequenceData.ActiveProviderDescription);
            Assert.Equal(2, DartsSequenceData.NineDartCount);
            // 24 winner keys plus the 170 leg in bucket 1 for both players and both flags.
            Assert.Equal(28, DartsSequenceData.WinnerKeyCount);
            Assert.Equal(30, DartsSequenceData.LoserKeyCount);
            Assert.Equal(170, DartsSequenceData.Pick170(new WinnerSequenceKey("ASP", "CRO", 1, false, 4), 0)?.CheckoutValue);
            Assert.Null(DartsSequenceData.PickWinner(new WinnerSequenceKey("AAA", "BBB", 4, true, 4), 0));
            Assert.Throws<ArgumentNullException>(() => DartsSequenceData.SetProvider(null!));
        }
        finally
        {
            // Restores the generated data even when an assertion failed, so later tests see the
            // usual provider.
            DartsSequenceData.LoadFromGenerated();
        }
    }

    [Fact]
    public void CompiledInSequences_MatchTheirKeys()
    {
        // Checks that each visit's darts add up to its score and that its remaining equals 501
        // minus the running total, then returns the scores.
        static int[] Scores((string[] Ids, string Darts, VisitType Type, int Score, int Rem)[] visits)
        {
            var total = 0;
            foreach (var v in visits)
            {
                Assert.Equal(v.Score, v.Darts.Split(',').Sum(d => new Dart(d).Score));
                total += v.Score;
                Assert.Equal(501 - total, v.Rem);
            }
            return visits.Select(v => v.Score).ToArray();
        }

        // Every generated winner key must hold exactly one leg that agrees with the key. Its visit
        // count, 501 total, first-visit flag, single final checkout on a double, and bucket colour
        // and range must all match. Every clip id starts with the thrower's code.
        foreach (var ((thrower, _, bucket, over100, visitCount), legs) in DartsSequenceDataGenerated.Winners)
        {
            var leg = Assert.Single(legs);
            var scores = Scores(leg);
            Assert.Equal(visitCount, leg.Length);
            Assert.Equal(501, scores.Sum());
            Assert.Equal(over100, scores[0] > 100);
            Assert.Equal(VisitType.Checkout, leg[^1].Type);
            Assert.All(leg.SkipLast(1), v => Assert.NotEqual(VisitType.Checkout, v.Type));
            var lastDart = new Dart(leg[^1].Darts.Split(',')[^1]);
            Assert.Equal(2, lastDart.Multiplier);
            var (isOver, _, colour) = CheckoutBucketHelper.GetProperties(bucket);
            Assert.Equal(colour, CheckoutBucketHelper.GetColourForDouble(lastDart.Segment));
            Assert.Equal(isOver, leg[^1].Score >= CheckoutBucketHelper.DefaultBoundary);
            Assert.All(leg, v => Assert.All(v.Ids, id => Assert.StartsWith(thrower, id)));
        }

        // Loser runs stop short of 501, and their 180 count and first-visit flag match the key.
        foreach (var ((_, _, over100, oneEighties, visitCount), runs) in DartsSequenceDataGenerated.Losers)
        {
            var scores = Scores(Assert.Single(runs));
            Assert.Equal(visitCount, scores.Length);
            Assert.True(scores.Sum() < 501);
            Assert.Equal(oneEighties, scores.Count(s => s == 180));
            Assert.Equal(over100, scores[0] > 100);
        }

        // Nine-dart legs must be 180, 180, 141, and the 170 leg must total 501 and end on T20,
        // T20, Bull.
        Assert.All(DartsSequenceDataGenerated.NineDarts.Values, leg => Assert.Equal(new[] { 180, 180, 141 }, Scores(leg)));
        Assert.Equal(501, Scores(DartsSequenceDataGenerated.OneSeventy).Sum());
        Assert.Equal("T20,T20,Bull", DartsSequenceDataGenerated.OneSeventy[^1].Darts);
    }
}
