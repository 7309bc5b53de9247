using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games.Tennis;

/// <summary>
/// Builds short-set tennis games: score probabilities, derived markets, tie-break point sequences
/// and settlement from supplied random numbers.
/// </summary>
public static class TennisGameFactory
{
    /// <summary>Math engine version.</summary>
    public static string MathVersion => "Tennis v1.0";

    /// <summary>
    /// Toggled on every tie-break sequence, so consecutive sequences alternate between mirrored and
    /// unmirrored court positions. Shared static state with no locking.
    /// </summary>
    private static bool _cameraPosition;
    /// <summary>
    /// Order matters: selection Ids and Order in the score market follow this list, and settlement
    /// walks cumulative probability in this order.
    /// </summary>
    private static readonly List<(int A, int B)> ValidScores = new()
    {
        (6, 0), (6, 1), (6, 2), (6, 3), (6, 4), (6, 5),
        (0, 6), (1, 6), (2, 6), (3, 6), (4, 6), (5, 6)
    };

    /// <summary>
    /// Creates a simple tennis game from the strengths of both players.
    /// </summary>
    public static TennisGame CreateSimple(long eventId, IDictionary<long, int> strengths, long a, long b,
        TennisType type = TennisType.TieBreak)
    {
        var g = new TennisGame { EventId = eventId, Type = type };

        // Calculate per-point win probability from Bradley-Terry strengths
        var strengthA = strengths[a];
        // Both keys must exist in the dictionary, otherwise the indexer throws
        // KeyNotFoundException.
        var strengthB = strengths[b];

        // If both are 0, treat as equal strength (prevent division by zero)
        if (strengthA + strengthB == 0)
        {
            strengthA = 1;
            strengthB = 1;
        }

        // Example: strengths 3 and 1 give 0.75, then 0.76 after the 0.01 shift. The result is
        // clamped to [0.01, 0.99] so neither player's probability reaches 0 or 1.
        var p_a = (double)strengthA / (strengthA + strengthB);
        // Applied only to player A, so equal strengths still give A 0.51.
        var maxHandicap = 0.01;
        p_a = Math.Min(0.99, Math.Max(0.01, p_a + maxHandicap));

        Console.WriteLine($"Player A Strength: {strengthA}, Per-point Win Probability: {p_a:F4}");
        Console.WriteLine($"Player B Strength: {strengthB}, Per-point Win Probability: {(1 - p_a):F4}");

        // Helper function for binomial coefficient
        Func<int, int, double> BinomialCoeff = (n, k) =>
        {
            // Out-of-range k gives 0 rather than throwing.
            if (k > n || k < 0) return 0;
            if (k == 0 || k == n) return 1;
            k = Math.Min(k, n - k);
            double result = 1;
            for (int i = 0; i < k; i++)
            {
                // Multiplying before dividing keeps each partial result an exact binomial value
                // while it stays within double precision. Example: C(5,2) = 5/1 = 5, then 5*4/2 =
                // 10.
                result = result * (n - i) / (i + 1);
            }

            return result;
        };

        // Treats each game as an independent trial that A wins with p_a. Example: 6-1 is
        // C(6,1)·p^6·(1-p).
        Func<int, int, double> prob = (i, j) =>
        {
            // Probability that A wins exactly with final set score i:j
            if (i == 6 && j < 6)
            {
                // A won 6:j where j < 6
                // A must win the final game. Before that, in the first (i+j-1) games, A won 5 games.
                // Number of ways: choose positions for B's j wins
                int totalGamesBefore = i + j - 1;
                return BinomialCoeff(totalGamesBefore, j) *
                       Math.Pow(p_a, i) * Math.Pow(1 - p_a, j);
            }
            else if (j == 6 && i < 6)
            {
                // B won i:6 where i < 6
                // B must win the final game. Before that, in the first (i+j-1) games, B won 5 games.
                int totalGamesBefore = i + j - 1;
                return BinomialCoeff(totalGamesBefore, i) *
                       Math.Pow(p_a, i) * Math.Pow(1 - p_a, j);
            }

            // Any score with no 6, or with both players at 6, gets probability 0.
            return 0;
        };

        // Calculate all score probabilities using the specified valid scores (first to 6, scores 0-5)
        var scoreList = new List<(int A, int B, double Prob)>();
        var totalProb = 0.0;
        foreach (var (scoreA, scoreB) in ValidScores)
        {
            var p = prob(scoreA, scoreB);
            scoreList.Add((scoreA, scoreB, p));
            totalProb += p;
        }

        // Normalize probabilities to ensure they sum to 1
        if (totalProb > 0)
        {
            // The twelve outcomes do not cover every possible result, so the raw values sum to
            // less than 1. Rescaling makes the market add up to 1.
            scoreList = scoreList.Select(sp => (sp.A, sp.B, sp.Prob / totalProb)).ToList();
        }

        g.Probabilities = scoreList;
        g.StringMarkets = GenerateMarkets(scoreList);

        return g;
    }

    /// <summary>
    /// Generates betting markets from score probabilities.
    /// </summary>
    private static List<StringMarket> GenerateMarkets(List<(int A, int B, double Prob)> scoreProbs)
    {
        var markets = new List<StringMarket>();

        // Market 1: Score (primary market)
        var scoreMarket = new StringMarket
        {
            Kind = TennisConstants.TEN_SCORE
        };

        var order = 1;
        foreach (var (a, b, prob) in scoreProbs)
        {
            // Names use the "A-B" form. The margin market and settlement both split on '-' to read
            // the two numbers back.
            var selectionName = $"{a}-{b}";
            //We swap 5-6 and 6-5 for creating markets - players treat it as 5-7/7-5
            switch (selectionName)
            {
                // After this rename, derived markets must refer to 7-5 and 5-7, never 6-5 or 5-6.
                // The 7 also counts as a win when the winner market is settled.
                case "5-6":
                    selectionName = "5-7";
                    break;
                case "6-5":
                    selectionName = "7-5";
                    break;
            }

            scoreMarket.AddSelection(new Selection
            {
                Id = order,
                Name = selectionName,
                Probability = prob,
                Price = MarketDefinition.CalculatePricePredetermined(prob,
                    StringOverrounder.GetOverround(TennisConstants.TEN_SCORE)),
                ResultPosition = 0,
                Order = order
            });
            order++;
        }

        // Rounding runs before any derived market is built, so derived prices sum the rounded
        // score probabilities.
        markets.Add(scoreMarket);
        // Apply market rounding (6dp).
        MarketRounding.RoundMarketSogei6dp(scoreMarket);

        // Market 2: Match Winner (derived from score)
        var winnerMarket = new StringMarket
        {
            Kind = TennisConstants.TEN_WINNER
        };
        // Each name must exactly match a score selection. A misspelled name contributes nothing,
        // and no error is raised.
        MarketRounding.AddDerivedSelection(winnerMarket, "1", new[]
        {
            "6-0",
            "6-1",
            "6-2",
            "6-3",
            "6-4",
            "7-5"
        }, scoreMarket, 1);
        MarketRounding.AddDerivedSelection(winnerMarket, "2", new[]
        {
            "0-6",
            "1-6",
            "2-6",
            "3-6",
            "4-6",
            "5-7"
        }, scoreMarket, 2);
        markets.Add(winnerMarket);

        // Market 3: Total (Under/Over 8.5 games)
        var totalMarket = new StringMarket
        {
            Kind = TennisConstants.TEN_TOTALUO
        };
        // Under 8.5 means at most 8 games. 6-2 has 8 games; 6-3 has 9 and belongs to Over.
        MarketRounding.AddDerivedSelection(totalMarket, "U", new[]
        {
            "6-0",
            "6-1",
            "6-2",
            "0-6",
            "1-6",
            "2-6"
        }, scoreMarket, 1);
        MarketRounding.AddDerivedSelection(totalMarket, "O", new[]
        {
            "6-3",
            "6-4",
            "7-5",
            "3-6",
            "4-6",
            "5-7"
        }, scoreMarket, 2);
        markets.Add(totalMarket);

        // Market 4: Margin (score difference -> exact match to Score market)
        var marginMarket = new StringMarket
        {
            Kind = TennisConstants.TEN_MARGIN
        };
        // Group scores by margin from Score market and add derived selections
        var marginGroups = scoreMarket.Selections
            .GroupBy(s =>
            {
                // Uses the renamed names, so 7-5 gives margin 2 and is grouped with 6-4.
                // Selections are ordered by ascending margin.
                var parts = s.Name.Split('-');
                return Math.Abs(int.Parse(parts[0]) - int.Parse(parts[1]));
            })
            .OrderBy(g => g.Key)
            .ToList();
        var margOrder = 1;
        foreach (var group in marginGroups)
        {
            var selectionNames = group.Select(s => s.Name).ToArray();
            MarketRounding.AddDerivedSelection(marginMarket, group.Key.ToString(), selectionNames, scoreMarket,
                margOrder);
            margOrder++;
        }

        markets.Add(marginMarket);

        // Market 5: First Point by Player (6:0 and 0:6 pure probabilities + games-share for all other scores)
        var firstPointMarket = new StringMarket
        {
            Kind = TennisConstants.TEN_FIRSTPOINT
        };
        // Expected games won by each player, weighted by score probability
        double gamesA = 0;
        double gamesB = 0;
        foreach (var (a, b, prob) in scoreProbs)
        {
            gamesA += a * prob;
            gamesB += b * prob;
        }

        var totalGames = gamesA + gamesB;
        // Falls back to an even split when no games are expected, which avoids dividing by zero.
        var gamesShareA = totalGames > 0 ? gamesA / totalGames : 0.5;

        // Pure 6:0 and 0:6 probabilities from score table (exact match)
        var pWinFrom6_0 = scoreProbs.Where(s => s.A == 6 && s.B == 0).Sum(s => s.Prob);
        var pWinFrom0_6 = scoreProbs.Where(s => s.A == 0 && s.B == 6).Sum(s => s.Prob);

        // Mixed scores: A takes the first point in proportion to its share of games
        var totalMixedProb = 1 - pWinFrom6_0 - pWinFrom0_6;
        // A 6-0 result always gives A the first point. For all other scores, A gets a share of the
        // remaining probability equal to A's share of expected games. Example: 6-0 = 0.1, 0-6 =
        // 0.05, share 0.6 gives 0.1 + 0.85·0.6 = 0.61.
        var probPlayerA_firstPoint = pWinFrom6_0 + totalMixedProb * gamesShareA;
        var probPlayerB_firstPoint = 1 - probPlayerA_firstPoint;

        MarketRounding.AddSelectionFromDecimal(firstPointMarket, "1", (decimal)probPlayerA_firstPoint, 1);
        MarketRounding.AddSelectionFromDecimal(firstPointMarket, "2", (decimal)probPlayerB_firstPoint, 2);
        MarketRounding.RoundMarketSogei6dp(firstPointMarket);
        markets.Add(firstPointMarket);

        return markets;
    }

    private static double Derive(IEnumerable<string> selections, StringMarket cs)
    {
        return cs.Selections.Where(x => selections.Contains(x.Name))
            .Sum(s => s.Probability);
    }

    private static double Derive(String selections, StringMarket cs)
    {
        return Derive(selections.Trim().Replace(" ", "").Split(","), cs);
    }

    private static void SetSelection(StringMarket market, String selection, String selections, StringMarket cs,
        int order = 0)
    {
        var prob = Derive(selections, cs);
        var s = new Selection
        {
            Name = selection, Probability = prob,
            Price = MarketDefinition.CalculatePricePredetermined(prob,
                StringOverrounder.GetOverround(market.Kind)),
            ResultPosition = 0,
            Id = order, Order = order
        };
        market.AddSelection(s);
    }

    /// <summary>
    /// Generates a complete tiebreaker sequence from a detailed tennis score.
    /// </summary>
    /// <param name="scoreA">Final score for Player A (should be 6 or 7).</param>
    /// <param name="scoreB">Final score for Player B (should be 6 or 7).</param>
    /// <param name="firstScorer">Which player scored the first tiebreaker point (1=A, 2=B).</param>
    /// <returns>List of tiebreaker points in order, with randomized but legally valid sequence.</returns>
    public static List<TiebreakerPoint> GenerateTiebreakerSequence(int scoreA, int scoreB, int firstScorer)
    {
        var sequence = new List<TiebreakerPoint>();

        // Validate score (must have a player at 6 or 7, and the other at 0-6)
        if ((scoreA != 6 && scoreA != 7 && scoreB != 6 && scoreB != 7) ||
            scoreA < 0 || scoreB < 0 || scoreA > 7 || scoreB > 7)
        {
            throw new ArgumentException("Invalid score: exactly one player must have 6/7 points");
        }

        if (firstScorer != 1 && firstScorer != 2)
        {
            throw new ArgumentException("firstScorer must be 1 or 2");
        }

        // Determine winner and loser
        var winner = scoreA >= scoreB ? 1 : 2;
        var loser = winner == 1 ? 2 : 1;
        var winnerScore = Math.Max(scoreA, scoreB);
        var loserScore = winner == 1 ? scoreB : scoreA;

        // Calculate remaining points after first scorer has scored
        var remainingWinner = winnerScore - 1;
        var remainingLoser = loserScore;

        // Adjust for first scorer
        if (firstScorer == winner)
        {
            remainingWinner--;
        }
        else
        {
            remainingLoser--;
        }

        // Create list of remaining scorers
        var remainingScorers = new List<int>();
        for (var i = 0; i < remainingWinner; i++)
        {
            remainingScorers.Add(winner);
        }

        for (var i = 0; i < remainingLoser; i++)
        {
            remainingScorers.Add(loser);
        }

        // Randomize the remaining sequence
        var random = new Random();
        // Fisher–Yates shuffle: each ordering of the middle points is equally likely. The final
        // point always goes to the winner.
        for (var i = 0; i < remainingScorers.Count - 1; i++)
        {
            var j = random.Next(i, remainingScorers.Count);
            var temp = remainingScorers[i];
            remainingScorers[i] = remainingScorers[j];
            remainingScorers[j] = temp;
        }

        // Build complete sequence: first scorer, then randomized rest
        var fullSequence = new List<int> { firstScorer };
        fullSequence.AddRange(remainingScorers);
        fullSequence.Add(winner); // Game-winning point

        // Getting the position information for the points
        var flipPosition = _cameraPosition;
        _cameraPosition = !_cameraPosition;
        for (var i = 0; i < fullSequence.Count; i++)
        {
            var point = new TiebreakerPoint
            {
                Server = _positionInfo[i % _positionInfo.Length].Server,
                Scorer = fullSequence[i],
                Location = Flip(flipPosition, _positionInfo[i % _positionInfo.Length].Position)
            };
            sequence.Add(point);
        }

        return sequence;
    }

    private static string Flip(bool cameraPosition, string position)
    {
        // When the flag is true the position is kept as is. When false, left and right are
        // swapped.
        if (cameraPosition)
            return position;

        return position switch
        {
            "tl" => "tr",
            "tr" => "tl",
            "bl" => "br",
            "br" => "bl",
            _ => position
        };
    }

    private static PositionInfo[] _positionInfo =
    [
        new PositionInfo
        {
            Position = "tl",
            Server = 1
        },

        new PositionInfo
        {
            Position = "bl",
            Server = 2
        },

        new PositionInfo
        {
            Position = "br",
            Server = 2
        },
        new PositionInfo
        {
            Position = "tr",
            Server = 1
        },
        new PositionInfo
        {
            Position = "tl",
            Server = 1
        },
        new PositionInfo
        {
            Position = "bl",
            Server = 2
        },
        new PositionInfo
        {
            Position = "tl",
            Server = 2
        },

        new PositionInfo
        {
            Position = "bl",
            Server = 1
        },

        new PositionInfo
        {
            Position = "br",
            Server = 1
        },
        new PositionInfo
        {
            Position = "tr",
            Server = 2
        },
        new PositionInfo
        {
            Position = "tl",
            Server = 2
        },
        new PositionInfo
        {
            Position = "bl",
            Server = 1
        }
    ];

    /// <summary>
    /// Determines the final result of a tennis match based on random numbers
    /// and sets ResultPosition on all market selections accordingly.
    /// This method is deterministic and uses the provided random numbers to select outcomes.
    /// </summary>
    /// <param name="markets">List of markets including at least the Score market.</param>
    /// <param name="randomNumbers">Pre-generated random numbers for deterministic results.
    /// Array[0] is used for score determination, Array[1] (if present) for the first point.</param>
    /// <returns>Tuple of (scoreA, scoreB) representing the final score of the match.</returns>
    public static (int ScoreA, int ScoreB) DetermineTennisResult(
        List<StringMarket> markets,
        double[] randomNumbers)
    {
        if (markets == null || markets.Count == 0)
            throw new ArgumentException("Markets list cannot be null or empty");

        if (randomNumbers == null || randomNumbers.Length == 0)
            throw new ArgumentException("randomNumbers array cannot be null or empty");

        // Snapping to six decimals matches the 6dp rounding of the market, so draws at a boundary
        // settle consistently.
        randomNumbers = MarketRounding.SnapToSixDp(randomNumbers);
        // Step 1: Determine score from random number using cumulative probability
        var scoreMarket = markets.FirstOrDefault(m => m.Kind == TennisConstants.TEN_SCORE);
        if (scoreMarket == null)
            throw new ArgumentException("TEN_Score market not found or has no selections");
        if (!scoreMarket.Selections.Any())
            throw new ArgumentException("TEN_Score market has no selections");

        var randomScore = Math.Round((decimal)randomNumbers[0], 6, MidpointRounding.AwayFromZero);
        decimal cumulative = 0;
        var finalScoreA = 0;
        var finalScoreB = 0;

        // Reset all result positions to loser (position 2)
        foreach (var selection in scoreMarket.Selections)
        {
            selection.ResultPosition = 2;
        }

        // Find selected score by cumulative probability
        foreach (var selection in scoreMarket.Selections)
        {
            cumulative += Math.Round((decimal)selection.Probability, 6, MidpointRounding.AwayFromZero);
            if (randomScore <= cumulative && selection.ResultPosition != 1)
            {
                // Parse score to extract A and B scores
                var parts = selection.Name.Split('-');

                // If a name cannot be parsed, that selection is still marked as the winner, but
                // the score stays 0-0.
                if (parts.Length == 2 &&
                    int.TryParse(parts[0], out var a) &&
                    int.TryParse(parts[1], out var b))
                {
                    finalScoreA = a;
                    finalScoreB = b;
                }

                selection.ResultPosition = 1;
                break;
            }
        }


        // Step 2: Set Winner market result based on score (6 or 7 = winner)
        var winnerMarket = markets.FirstOrDefault(m => m.Kind == TennisConstants.TEN_WINNER);
        if (winnerMarket != null)
        {
            foreach (var selection in winnerMarket.Selections)
            {
                // Relies on the renamed 7-5 and 5-7, which is why 7 counts as a winning score.
                var isWinner = (selection.Name == "1" && (finalScoreA == 6 || finalScoreA == 7)) ||
                               (selection.Name == "2" && (finalScoreB == 6 || finalScoreB == 7));
                selection.ResultPosition = isWinner ? 1 : 2;
            }
        }

        // Step 3: Set Total market result based on total games played
        var totalMarket = markets.FirstOrDefault(m => m.Kind == TennisConstants.TEN_TOTALUO);
        if (totalMarket != null)
        {
            var totalGames = finalScoreA + finalScoreB;
            foreach (var selection in totalMarket.Selections)
            {
                // Under: 8 or less games, Over: 9 or more games
                var isWinner = (selection.Name == "U" && totalGames <= 8) ||
                               (selection.Name == "O" && totalGames > 8);
                selection.ResultPosition = isWinner ? 1 : 2;
            }
        }

        // Step 4: Set Margin market result based on score difference
        var marginMarket = markets.FirstOrDefault(m => m.Kind == TennisConstants.TEN_MARGIN);
        if (marginMarket != null)
        {
            var margin = Math.Abs(finalScoreA - finalScoreB);
            foreach (var selection in marginMarket.Selections)
            {
                // Names come from the integer margin groups, so comparing against the margin as a
                // string matches exactly.
                var isWinner = selection.Name == margin.ToString();
                selection.ResultPosition = isWinner ? 1 : 2;
            }
        }

        // Step 5: First Point market result
        var firstPointMarket = markets.FirstOrDefault(m => m.Kind == TennisConstants.TEN_FIRSTPOINT);
        if (firstPointMarket != null)
        {
            int firstPointWinner;

            // Checks A first, so a 0-0 result (no score found) settles the first point to B.
            if (finalScoreA == 0)
            {
                // Player A won no games (0:6) - B got first point
                firstPointWinner = 2;
            }
            else if (finalScoreB == 0)
            {
                // Player B won no games (6:0) - A got first point
                firstPointWinner = 1;
            }
            else
            {
                // Not pure 6:0 or 0:6 - rely on separate random number for first point lottery
                var randomFirstPoint = randomNumbers.Length > 1 ? randomNumbers[1] : 0.5;
                var probFirstPointA = firstPointMarket.Selections
                    .FirstOrDefault(s => s.Name == "1")?.Probability ?? 0.5;
                var probPure_6_0_A = scoreMarket.Selections
                    .FirstOrDefault(s => s.Name == "6-0")?.Probability ?? 0;
                var probPure_0_6_A = scoreMarket.Selections
                    .FirstOrDefault(s => s.Name == "0-6")?.Probability ?? 0;
                var scoreNot60Prob = 1 - probPure_6_0_A - probPure_0_6_A;
                // Inverts the first-point pricing to get A's conditional chance when the score is
                // neither 6-0 nor 0-6. Example: (0.61-0.1)/0.85 = 0.6. Clamped to [0,1].
                decimal a = Math.Round((decimal)(scoreNot60Prob > 1e-12
                    ? Math.Clamp((probFirstPointA - probPure_6_0_A) / scoreNot60Prob, 0.0, 1.0)
                    : 0.5), 6, MidpointRounding.AwayFromZero);
                var r = Math.Round((decimal)randomFirstPoint, 6, MidpointRounding.AwayFromZero);
                if (r <= a)
                    firstPointWinner = 1;
                else
                    firstPointWinner = 2;
            }

            foreach (var selection in firstPointMarket.Selections)
            {
                var isWinner = (selection.Name == "1" && firstPointWinner == 1) ||
                               (selection.Name == "2" && firstPointWinner == 2);
                selection.ResultPosition = isWinner ? 1 : 2;
            }
        }

        return (finalScoreA, finalScoreB);
    }
}
