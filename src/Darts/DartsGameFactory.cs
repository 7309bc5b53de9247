/*
 * Prices and then settles a single darts leg between two players, starting from their strength
 * ratings. CreateSimple turns each player's per-visit finishing chances into a normalised
 * distribution over who finishes on which visit. GenerateMarkets then derives every priced market
 * from that distribution and from sigmoid models of strength, working in integer millionths.
 * DetermineResult is called afterwards on the same game. It draws the visit outcome and each
 * market's result from the stored probabilities and prices, picks recorded visit sequences for
 * both players, settles the markets and rebuilds the visit list, with each random draw taken from
 * a fixed slot of an eight-number array.
 */
using System.Text.Json;
using CaldeLor.Game.Core;

namespace CaldeLor.Sports.Games.Darts;

public static class DartsGameFactory
{
    /// <summary>
    /// Visit counts are indexed from MinVisitsPerPlayer: entry k - 3 of a provider array holds the
    /// chance of finishing on visit k, so visits 3 to 6 use entries 0 to 3.
    /// </summary>
    private const int MinVisitsPerPlayer = 3;
    private const int MaxVisitsPerPlayer = 6;
    private const int Micro = 1_000_000;
    // Sigmoid table sampled every SigStep logit millionths, linearly interpolated in between.
    private const int SigShift = 13;
    private const int SigStep = 1 << SigShift;
    private const int SigMask = SigStep - 1;
    /// <summary>
    /// 9,994,240 is exactly 1220 steps of 8192, so the table has 1222 entries; Sigmoid saturates at
    /// that logit, which keeps its index at most 1219 and i + 1 inside the table.
    /// </summary>
    private const int SigTableLen = (int)(9994240L >> SigShift) + 2;
    /// <summary>
    /// DetermineResult expects exactly this many draws; an array of any other length is replaced
    /// with fresh random numbers.
    /// </summary>
    public const int RequiredRandomNumbers = 8;

    /// <summary>
    /// Each pair is (A's visits, B's visits) when the leg ends. A throws first, so Na = Nb + 1
    /// means A finished on visit Na, and Na = Nb means B finished on visit Nb while A missed in all
    /// Na of its visits. (3, 2) and (3, 3) are the nine-dart finishes, and this order is the order
    /// DetermineResult walks when drawing the outcome.
    /// </summary>
    private static readonly List<(int Na, int Nb)> ValidVisitOutcomes = new()
    {
        (3, 2),
        (3, 3),
        (4, 3),
        (4, 4),
        (5, 4),
        (5, 5),
        (6, 5),
        (6, 6)
    };

    /// <summary>
    /// Used by CreateSimple whenever no provider is passed in.
    /// </summary>
    public static readonly IDartsProbabilityProvider DefaultProbabilityProvider = new PoissonProbabilityProvider(2.0, 0.09, 105.0, 0.0004, 0.0001, 90.8);

    // Logistic sigmoid table: SigTable[i] = millionths of sigmoid(i * SigStep / 1e6).
    private static readonly int[] SigTable = BuildSigmoidTable();

    /// <summary>
    /// Entry 0 is 500000, the sigmoid of 0, and the last entry, index 1221, is for a logit of about
    /// 10.0. Values are truncated, not rounded, to millionths.
    /// </summary>
    private static int[] BuildSigmoidTable()
    {
        var t = new int[SigTableLen];
        for (int i = 0; i < SigTableLen; i++)
        {
            double mag = i * (double)SigStep / Micro;
            t[i] = (int)(Micro / (1.0 + Math.Exp(-mag)));
        }
        return t;
    }

    /// <summary>
    /// Uses the symmetry sigmoid(-x) = 1 - sigmoid(x), so only non-negative logits need table
    /// entries, then interpolates linearly between adjacent entries. Example: u = 4096 is half a
    /// step, so r is lo plus half of (hi - lo), about 501024.
    /// </summary>
    private static int Sigmoid(long logitMicro)
    {
        bool neg = logitMicro < 0;
        long u = neg ? -logitMicro : logitMicro;
        if (u >= 9_994_240) return neg ? 0 : Micro;
        int i = (int)(u >> SigShift);
        int frac = (int)(u & SigMask);
        int lo = SigTable[i];
        int hi = SigTable[i + 1];
        // The product is formed in long before shifting right 13 bits, which divides by the 8192
        // step.
        int r = lo + (int)((long)(hi - lo) * frac >> SigShift);
        return neg ? Micro - r : r;
    }

    // logit = K*(strength - centre)*10 + offsetMicro, in millionths.
    private static long Logit(int strength, int centre, int kScaled, int offsetMicro)
        => (long)kScaled * (strength - centre) * 10L + offsetMicro;

    private static StringMarket BuildSogeiMarket(string kind, params (string Name, int ProbMicro)[] selections)
    {
        var market = new StringMarket
        {
            Kind = kind
        };

        for (int i = 0; i < selections.Length; i++)
        {
            // Each selection's millionths become a decimal fraction, for example 523400 becomes
            // 0.5234, with positions numbered from 1 in the order given. The whole market is then
            // passed to the 6dp rounding.
            MarketRounding.AddSelectionFromDecimal(market, selections[i].Name, (decimal)selections[i].ProbMicro / Micro, i + 1);
        }

        MarketRounding.RoundMarketSogei6dp(market);
        return market;
    }

    public static DartsGame CreateSimple(
        long eventId,
        IDictionary<long, int> strengths,
        long playerAIndex,
        long playerBIndex,
        DartsType type = DartsType.SingleLeg501,
        string playerACode = "",
        string playerBCode = "",
        IDartsProbabilityProvider? probabilityProvider = null)
    {
        var game = new DartsGame
        {
            EventId = eventId,
            Type = type,
            StartingScore = 501,
            MaxVisitsPerPlayer = MaxVisitsPerPlayer,
            PlayerACode = playerACode,
            PlayerBCode = playerBCode
        };

        // Fallback for default test case where inputs are substituted with 0.
        int sA = strengths[playerAIndex];
        int sB = strengths[playerBIndex];
        // Any pair whose sum is zero, such as 0 and 0, is replaced by 1 and 1, so both players get
        // equal inputs.
        if (sA + sB == 0)
        {
            sA = 1;
            sB = 1;
        }

        Console.WriteLine($"Player A Strength: {sA}");
        Console.WriteLine($"Player B Strength: {sB}");

        // Distribution over (Na, Nb) visit outcomes.
        var visitProvider = probabilityProvider ?? DefaultProbabilityProvider;
        // Each array needs at least four entries, for finishing on visits 3 to 6. Whatever its sum
        // falls short of 1 is treated as the chance of not finishing within six visits.
        double[] probA1 = visitProvider.CalculateVisitProbabilities(sA);
        double[] probB1 = visitProvider.CalculateVisitProbabilities(sB);
        var probabilities = new List<ProbabilityItem>();
        double totalProb = 0;

        foreach (var (Na, Nb) in ValidVisitOutcomes)
        {
            double p;

            // B wins on visit Na only if B finishes then and A has not finished in its first Na
            // visits, meaning A finishes later or not at all. The players are treated as
            // independent, so the two chances multiply.
            if (Na == Nb)
            {
                // Equal visits — B wins.
                double prB = probB1[Na - MinVisitsPerPlayer];
                double sumProbATail = 0;
                for (int k = Na + 1; k <= MaxVisitsPerPlayer; k++)
                {
                    sumProbATail += probA1[k - MinVisitsPerPlayer];
                }
                // For Na = 6 the loop adds nothing, and only this leftover mass remains.
                sumProbATail += 1 - probA1.Sum();
                p = sumProbATail * prB;
            }
            else
            {
                // Unequal visits — A wins.
                double prA = probA1[Na - MinVisitsPerPlayer];
                double sumProbBTail = 0;
                for (int k = Nb + 1; k <= MaxVisitsPerPlayer; k++)
                {
                    sumProbBTail += probB1[k - MinVisitsPerPlayer];
                }
                sumProbBTail += 1 - probB1.Sum();
                p = prA * sumProbBTail;
            }

            probabilities.Add(new ProbabilityItem(Na, Nb, p));
            totalProb += p;
        }

        // Normalise
        if (totalProb > 0)
        {
            // Dividing by the total drops the case where neither player finishes within six visits
            // and rescales the eight outcomes to sum to 1; with a zero total the raw zeros are
            // kept.
            probabilities = probabilities
                .Select(x => new ProbabilityItem(x.Na, x.Nb, x.Probability / totalProb))
                .ToList();
        }

        // DetermineResult walks this list in order when drawing the outcome.
        game.Probabilities = probabilities;

        // Generate markets
        game.StringMarkets = GenerateMarkets(probabilities, sA, sB);

        Console.WriteLine("\nVisit Outcome Probabilities:");
        foreach (var item in probabilities.OrderByDescending(x => x.Probability))
        {
            var winner = item.Na == item.Nb ? "B" : "A";
            Console.WriteLine($"  ({item.Na},{item.Nb}): {item.Probability:F4} - Winner: {winner}");
        }

        // A wins exactly when Na = Nb + 1 and B when Na = Nb, matching the winner labels printed
        // above.
        double probAWins = probabilities.Where(x => x.Na == x.Nb + 1).Sum(x => x.Probability);
        double probBWins = probabilities.Where(x => x.Na == x.Nb).Sum(x => x.Probability);
        Console.WriteLine($"\nOverall Win Probabilities:");
        Console.WriteLine($"  Player A: {probAWins:F4}");
        Console.WriteLine($"  Player B: {probBWins:F4}");

        return game;
    }

    // Build specified market families from canonical P1 probability tables.
    private static List<StringMarket> GenerateMarkets(
        List<ProbabilityItem> visitOutcomes,
        int playerAStrength,
        int playerBStrength)
    {
        // Every market's last selection is set to Micro minus the others. Each market therefore
        // sums to exactly 1000000 before the 6dp rounding, despite the truncating casts.
        var markets = new List<StringMarket>();

        // Winner
        int winnerProbAMicro = (int)(visitOutcomes.Where(x => x.Na == x.Nb + 1).Sum(x => x.Probability) * Micro);
        int winnerProbBMicro = Micro - winnerProbAMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_WINNER,
            ("1", winnerProbAMicro),
            ("2", winnerProbBMicro)));

        // 9-dart
        double ninedartA = visitOutcomes.Where(x => x.Na == 3 && x.Nb == 2).Sum(x => x.Probability);
        double ninedartB = visitOutcomes.Where(x => x.Na == 3 && x.Nb == 3).Sum(x => x.Probability);
        // Both players' three-visit finishes are summed here; the per-player parts are kept for
        // the markets below where a nine-darter forces a result.
        int nineProbMicro = (int)((ninedartA + ninedartB) * Micro);
        int noNineProbMicro = Micro - nineProbMicro;
        int ninedartAProbMicro = (int)(ninedartA * Micro);
        int ninedartBProbMicro = (int)(ninedartB * Micro);

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_NINE,
            ("Y", nineProbMicro),
            ("N", noNineProbMicro)));

        // 170 Checkout (suppressed)
        const int probComaxMicro = 0;
        // The 170 market is priced at zero chance, and that zero is still carried through the
        // colour arithmetic below.
        const int probNoComaxMicro = Micro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_COMAX,
            ("Y", probComaxMicro),
            ("N", probNoComaxMicro)));

        // Checkout colour
        int nonNineMicro = Math.Max(0, Micro - nineProbMicro - probComaxMicro);
        int checkoutRedMicro = CalculateCheckoutColourRedMicro(playerAStrength, playerBStrength, winnerProbAMicro);

        // Nine-darters count as red; the rest is split by the colour model
        int probCoRedMicro = nineProbMicro + probComaxMicro + (int)((long)nonNineMicro * checkoutRedMicro / Micro);
        // Example: a nine-dart chance of 20000 and a red model of 540000 give red = 20000 + 980000
        // * 0.54 = 549200 and green 450800.
        int probCoGreenMicro = Micro - probCoRedMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_COCOLOUR,
            ("RED", probCoRedMicro),
            ("GREEN", probCoGreenMicro)));

        // Checkout range
        var (checkoutUnderMicro, checkoutOverMicro) = CalculateCheckoutRangeMicro(playerAStrength, playerBStrength, winnerProbAMicro);
        // Every nine-darter counts as over, so under is only the non-nine share times the model's
        // under chance, and over is the remainder.
        int probCoUnderMicro = (int)((long)nonNineMicro * checkoutUnderMicro / Micro);
        int probCoOverMicro = Micro - probCoUnderMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_COUO,
            ("U", probCoUnderMicro),
            ("O", probCoOverMicro)));

        // Win + checkout range (Standard Darts specific)
        // P(1U) = (P(A wins) - P(A nine-dart)) * P(under)
        // P(1O) = P(A nine-dart) + (P(A wins) - P(A nine-dart)) * P(over)
        // P(2U) = (P(B wins) - P(B nine-dart)) * P(under)
        // P(2O) = remainder
        int probWUMicro = (int)((long)(winnerProbAMicro - ninedartAProbMicro) * checkoutUnderMicro / Micro);
        int probWOMicro = ninedartAProbMicro + (int)((long)(winnerProbAMicro - ninedartAProbMicro) * checkoutOverMicro / Micro);
        int probLUMicro = (int)((long)(winnerProbBMicro - ninedartBProbMicro) * checkoutUnderMicro / Micro);
        int probLOMicro = Micro - probWUMicro - probWOMicro - probLUMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_WINCOUO,
            ("1U", probWUMicro),
            ("1O", probWOMicro),
            ("2U", probLUMicro),
            ("2O", probLOMicro)));

        // First 3-Darts Over/Under 100
        int probAFirst3OverMicro = CalculateFirst3OverMicro(playerAStrength);
        // A player's own nine-dart finish always has a first visit over 100, so that mass is added
        // in full and the sigmoid model covers the rest. Example: nine 10000 and model 600000 give
        // 10000 + 990000 * 0.6 = 604000 for over.
        int probA1st3OMicro = ninedartAProbMicro + (int)((long)(Micro - ninedartAProbMicro) * probAFirst3OverMicro / Micro);
        int probA1st3UMicro = Micro - probA1st3OMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_A1ST3,
            ("U", probA1st3UMicro),
            ("O", probA1st3OMicro)));

        // Same construction for B, whose nine-darter is the (3, 3) outcome.
        int probBFirst3OverMicro = CalculateFirst3OverMicro(playerBStrength);
        int probB1st3OMicro = ninedartBProbMicro + (int)((long)(Micro - ninedartBProbMicro) * probBFirst3OverMicro / Micro);
        int probB1st3UMicro = Micro - probB1st3OMicro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_B1ST3,
            ("U", probB1st3UMicro),
            ("O", probB1st3OMicro)));


        // One-Eighties (0, 1, 2+)
        var (probP1_0, probP1_1, probP2p) = Calculate180Micro(playerAStrength, playerBStrength);
        // The 180 model is scaled onto the non-nine share. DetermineResult counts a nine-darter as
        // two 180s, so that mass lands in 2+ through the remainder.
        int probP1_0Micro = (int)((long)noNineProbMicro * probP1_0 / Micro);
        int probP1_1Micro = (int)((long)noNineProbMicro * probP1_1 / Micro);
        int probP1_2pMicro = Micro - probP1_0Micro - probP1_1Micro;

        markets.Add(BuildSogeiMarket(DartsConstants.DAR_180S,
            ("0", probP1_0Micro),
            ("1", probP1_1Micro),
            ("2+", probP1_2pMicro)));

        return markets;
    }

    private static (int Prob0, int Prob1, int Prob2p) Calculate180Micro(int strengthA, int strengthB)
    {
        // Alpha rises linearly from 0 at a combined strength of 17000 to 1000 at 22000, moving
        // chance from zero 180s toward one and two. The values are in ten-thousandths, so
        // multiplying by 100 gives millionths. Example: a sum of 20000 gives alpha 600, which
        // yields 480000, 410000 and 110000.
        int deltaStrength = strengthA + strengthB - 17000;
        int alpha = Math.Clamp(deltaStrength / 5, 0, 1000);

        int p1_0 = 6000 - 2 * alpha;
        int p1_1 = 3500 + alpha;

        int prob0 = p1_0 * 100;
        int prob1 = p1_1 * 100;
        // At alpha 0 the split is 600000, 350000 and 50000, and at 1000 it is 400000, 450000 and
        // 150000, so 2+ stays positive across the clamp range.
        int prob2p = Micro - prob0 - prob1;

        return (prob0, prob1, prob2p);
    }

    /// <summary>
    /// Each player's under chance is a sigmoid centred on strength 10000, rising by 200 millionths
    /// of logit per strength point; strength 11000 gives logit 0.2 and about 0.55.
    /// </summary>
    private static (int ProbUnderMicro, int ProbOverMicro) CalculateCheckoutRangeMicro(int strengthA, int strengthB, int probAWinsMicro)
    {
        // Under/Over
        int pA = Sigmoid(Logit(strengthA, 10000, 20, 0));
        int pB = Sigmoid(Logit(strengthB, 10000, 20, 0));

        int probBWinsMicro = Micro - probAWinsMicro;
        // The two chances are weighted by who wins, since the winner makes the checkout. With pA
        // 600000, pB 400000 and A winning 700000, under is 0.6 * 0.7 + 0.4 * 0.3 = 540000.
        int probUnderMicro = (int)(((long)pA * probAWinsMicro + (long)pB * probBWinsMicro) / Micro);
        int probOverMicro = Micro - probUnderMicro;

        return (probUnderMicro, probOverMicro);
    }

    /// <summary>
    /// A steeper slope than the checkout models, 760 millionths of logit per strength point:
    /// strength 10500 gives logit 0.38 and about 593900, and strength 10000 gives exactly 500000.
    /// </summary>
    private static int CalculateFirst3OverMicro(int strength)
    {
        // First 3 Overs
        return Sigmoid(Logit(strength, 10000, 76, 0));
    }

    private static int CalculateCheckoutColourRedMicro(int strengthA, int strengthB, int probAWinsMicro)
    {
        // Colour (Checkout Red)
        int probBWinsMicro = Micro - probAWinsMicro;
        // The offset of 160000 shifts the curve, so an average strength of 10000 already gives
        // about 539900 for red rather than 500000.
        int pA = Sigmoid(Logit(strengthA, 10000, 16, 16 * Micro / 100));
        int pB = Sigmoid(Logit(strengthB, 10000, 16, 16 * Micro / 100));
        return (int)(((long)pA * probAWinsMicro + (long)pB * probBWinsMicro) / Micro);
    }

    public static (int nA, int nB) DetermineResult(DartsGame game, double[]? randomNumbers = null)
    {
        // A missing or wrongly sized array is replaced entirely by fresh draws, so the result then
        // differs from call to call.
        if (randomNumbers == null || randomNumbers.Length != RequiredRandomNumbers)
        {
            var rnd = new Random();
            // Generate one random number for each step
            randomNumbers = new double[RequiredRandomNumbers];
            for (int i = 0; i < RequiredRandomNumbers; i++)
            {
                randomNumbers[i] = rnd.NextDouble();
            }
        }

        // Resolve sampled decimals onto the same 6dp grid used by published sogei outcomes.
        randomNumbers = MarketRounding.SnapToSixDp(randomNumbers);

        // Determine winner
        decimal cumulative = 0m;
        // Slot 0 picks the visit outcome, and slots 1, 2, 4, 5, 6 and 7 drive the later draws,
        // each compared against a probability rounded to 6dp.
        var randomOutcome = (decimal)randomNumbers[0];
        // Defaults to the last outcome, so a draw at or above the rounded cumulative total, which
        // may fall just under 1, still selects one; an empty list makes Last throw.
        ProbabilityItem selectedOutcome = game.Probabilities.Last();
        foreach (var outcome in game.Probabilities)
        {
            // Each probability is rounded to 6dp before it is accumulated. Example: rounded values
            // 0.1 and 0.3 put a draw of 0.35 in the second outcome, since 0.35 is not below 0.1
            // but is below 0.4.
            cumulative += Math.Round((decimal)outcome.Probability, 6, MidpointRounding.AwayFromZero);
            if (randomOutcome < cumulative)
            {
                selectedOutcome = outcome;
                break;
            }
        }

        game.VisitOutcomeA = selectedOutcome.Na;
        game.VisitOutcomeB = selectedOutcome.Nb;
        // A throws first, so a larger Na only occurs when A finished; equal counts mean B won.
        game.Winner = selectedOutcome.Na > selectedOutcome.Nb ? 1 : 2;

        bool isNineDarter = ((selectedOutcome.Na == 3 && selectedOutcome.Nb == 2) || (selectedOutcome.Na == 3 && selectedOutcome.Nb == 3));
        // The nine-dart and 170 chances come from the stored outcome list and the rounded market
        // prices. The denominator is the non-nine, non-170 share that the conditional draws below
        // divide by.
        double probNineDart = game.Probabilities.Where(x => (x.Na == 3 && x.Nb == 2) || (x.Na == 3 && x.Nb == 3)).Sum(x => x.Probability);
        double probNonNine = 1.0 - probNineDart;
        double probComax = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_COMAX).Selections.First(s => s.Name == "Y").Probability;
        double probNonNineDenom = Math.Max(0.0, 1.0 - probNineDart - probComax);

        string checkoutRange;
        string checkoutColour;
        bool is170;
        int oneEightyCount;

        if (isNineDarter)
        {
            // Nine-darter: over, red, two 180s and the winner's first three darts over 100.
            checkoutRange = "O";
            checkoutColour = "RED";
            is170 = false;
            oneEightyCount = 2;

            if (game.Winner == 1)
            {
                game.PlayerAFirst3Over100 = true;
                double probFirst3OverB = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_B1ST3).Selections.First(s => s.Name == "O").Probability;
                double nineDartProbB = game.Probabilities.Where(x => x.Na == 3 && x.Nb == 3).Sum(x => x.Probability);
                // The market folded B's own nine-darter into over, so subtracting it and dividing
                // by the rest recovers the model chance. Example: nine 0.01 and market 0.604 give
                // (0.604 - 0.01) / 0.99 = 0.6. If the rest is below 1e-12, the market price is
                // used unchanged.
                double condFirstB = (1.0 - nineDartProbB) > 1e-12 ? Math.Clamp((probFirst3OverB - nineDartProbB) / (1.0 - nineDartProbB), 0, 1) : probFirst3OverB;
                game.PlayerBFirst3Over100 = (decimal)randomNumbers[5] < Math.Round((decimal)condFirstB, 6, MidpointRounding.AwayFromZero);
            }
            else
            {
                game.PlayerBFirst3Over100 = true;
                double probFirst3OverA = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_A1ST3).Selections.First(s => s.Name == "O").Probability;
                double nineDartProbA = game.Probabilities.Where(x => x.Na == 3 && x.Nb == 2).Sum(x => x.Probability);
                // Same conditioning for A, using A's (3, 2) nine-dart chance and slot 4.
                double condFirstA = (1.0 - nineDartProbA) > 1e-12 ? Math.Clamp((probFirst3OverA - nineDartProbA) / (1.0 - nineDartProbA), 0, 1) : probFirst3OverA;
                game.PlayerAFirst3Over100 = (decimal)randomNumbers[4] < Math.Round((decimal)condFirstA, 6, MidpointRounding.AwayFromZero);
            }
        }
        else
        {
            // is170 is false in both branches, so neither Pick170 nor the 170 checkout value is
            // reached from this method.
            is170 = false;

            // Under/Over (Standard Darts specific)
            // conditional on non-nine and non-comax
            double probUnder = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_COUO).Selections.First(s => s.Name == "U").Probability;
            // The under price was the non-nine share times the model, so dividing by that share
            // recovers the model chance before comparing it with slot 1.
            double condUnder = probNonNineDenom > 1e-12 ? Math.Clamp(probUnder / probNonNineDenom, 0, 1) : probUnder;
            checkoutRange = (decimal)randomNumbers[1] < Math.Round((decimal)condUnder, 6, MidpointRounding.AwayFromZero) ? "U" : "O";

            // Colour conditional on non-nine and non-comax
            double probRed = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_COCOLOUR).Selections.First(s => s.Name == "RED").Probability;
            // Red included all nine-darters, so they are subtracted before dividing by the
            // non-nine share, which recovers the colour model's chance for slot 2.
            double condRed = probNonNineDenom > 1e-12 ? Math.Clamp((probRed - probNineDart) / probNonNineDenom, 0, 1) : probRed;
            checkoutColour = (decimal)randomNumbers[2] < Math.Round((decimal)condRed, 6, MidpointRounding.AwayFromZero) ? "RED" : "GREEN";

            // First 3 Overs (PlayerA then PlayerB)
            double probFirst3OverA = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_A1ST3).Selections.First(s => s.Name == "O").Probability;
            double nineDartProbA = game.Probabilities.Where(x => x.Na == 3 && x.Nb == 2).Sum(x => x.Probability);
            // Drawn independently of the checkout and conditioned the same way as in the
            // nine-darter branch; slots 4 and 5 belong to A and B in both branches.
            double condFirstA = (1.0 - nineDartProbA) > 1e-12 ? Math.Clamp((probFirst3OverA - nineDartProbA) / (1.0 - nineDartProbA), 0, 1) : probFirst3OverA;
            game.PlayerAFirst3Over100 = (decimal)randomNumbers[4] < Math.Round((decimal)condFirstA, 6, MidpointRounding.AwayFromZero);

            double probFirst3OverB = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_B1ST3).Selections.First(s => s.Name == "O").Probability;
            double nineDartProbB = game.Probabilities.Where(x => x.Na == 3 && x.Nb == 3).Sum(x => x.Probability);
            double condFirstB = (1.0 - nineDartProbB) > 1e-12 ? Math.Clamp((probFirst3OverB - nineDartProbB) / (1.0 - nineDartProbB), 0, 1) : probFirst3OverB;
            game.PlayerBFirst3Over100 = (decimal)randomNumbers[5] < Math.Round((decimal)condFirstB, 6, MidpointRounding.AwayFromZero);

            // 180 count conditional on non-nine
            var market180 = game.StringMarkets.First(m => m.Kind == DartsConstants.DAR_180S);
            double prob180_0 = market180.Selections.First(s => s.Name == "0").Probability;
            double prob180_1 = market180.Selections.First(s => s.Name == "1").Probability;
            // Dividing by the non-nine share recovers the 180 model's split; with no non-nine mass
            // both are 0, and the draw always gives two.
            double cond180_0 = probNonNine > 1e-12 ? Math.Clamp(prob180_0 / probNonNine, 0, 1) : 0;
            double cond180_1 = probNonNine > 1e-12 ? Math.Clamp(prob180_1 / probNonNine, 0, 1) : 0;
            // Rounding can push the two conditional chances above 1 in total, and rescaling them
            // keeps the 2+ band from going negative.
            if (cond180_0 + cond180_1 > 1) { double s = 1.0 / (cond180_0 + cond180_1); cond180_0 *= s; cond180_1 *= s; }
            decimal rand180 = (decimal)randomNumbers[6];
            decimal p0r = Math.Round((decimal)cond180_0, 6, MidpointRounding.AwayFromZero);
            decimal p1r = Math.Round((decimal)cond180_1, 6, MidpointRounding.AwayFromZero);
            // Slot 6 falls in the 0 band, the 1 band, or the rest, which means two or more.
            if (rand180 < p0r) { oneEightyCount = 0; }
            else if (rand180 < p0r + p1r) { oneEightyCount = 1; }
            else { oneEightyCount = 2; }
        }

        // Counts above two are stored as two, matching the 2+ selection.
        game.OneEightyCount = oneEightyCount >= 2 ? 2 : oneEightyCount;

        bool checkoutOver = checkoutRange == "O";
        // Maps the range, the 170 flag and the colour to the bucket number that keys the winner
        // sequence lookup.
        int checkoutBucket = CheckoutBucketHelper.GetBucket(checkoutOver, is170, checkoutColour);

        bool winnerFirst3Over = game.Winner == 1 ? game.PlayerAFirst3Over100 : game.PlayerBFirst3Over100;
        bool loserFirst3Over = game.Winner == 1 ? game.PlayerBFirst3Over100 : game.PlayerAFirst3Over100;
        string winnerCode = game.Winner == 1 ? game.PlayerACode : game.PlayerBCode;
        string loserCode = game.Winner == 1 ? game.PlayerBCode : game.PlayerACode;
        // VisitOutcomeA is the winner's visit count in both cases: A's own count when A wins, and
        // equal to B's count when B wins, since Na = Nb.
        int finalWinnerVisits = game.VisitOutcomeA;

        // Slot 7 chooses the recorded sequence; a null result keeps the model's visit counts.
        VisitSequence? winnerSequence = isNineDarter
            ? DartsSequenceData.PickNineDart(winnerCode, loserCode, randomNumbers[7])
            : is170
                ? DartsSequenceData.Pick170(new WinnerSequenceKey(winnerCode, loserCode, 1, winnerFirst3Over, finalWinnerVisits), randomNumbers[7])
                : DartsSequenceData.PickWinner(new WinnerSequenceKey(winnerCode, loserCode, checkoutBucket, winnerFirst3Over, finalWinnerVisits), randomNumbers[7]);

        int effectiveWinnerVisits = winnerSequence?.Visits.Count ?? finalWinnerVisits;
        // A throws first, so when A wins B has had one visit fewer; when B wins both have thrown
        // the same number.
        int effectiveLoserVisits = game.Winner == 1
            ? effectiveWinnerVisits - 1
            : effectiveWinnerVisits;

        // The drawn visit counts are replaced by the chosen sequence's length, and ResolveMarkets
        // settles the nine-dart market on these updated counts.
        game.VisitOutcomeA = game.Winner == 1
            ? effectiveWinnerVisits
            : effectiveLoserVisits;
        game.VisitOutcomeB = game.Winner == 1
            ? effectiveLoserVisits
            : effectiveWinnerVisits;

        int winnerSequenceOneEightyCount = winnerSequence?.OneEightyCount ?? 0;
        // The loser's 180s are what remains of the drawn total after the winner's sequence,
        // floored at zero and capped at two. Example: a drawn 2 and a winner sequence with 1
        // leaves 1 for the loser.
        int loserOneEightyCount = Math.Max(0, oneEightyCount - winnerSequenceOneEightyCount);
        if (loserOneEightyCount > 2)
        {
            loserOneEightyCount = 2;
        }

        int loserVisitCount = game.Winner == 1 ? effectiveLoserVisits : effectiveWinnerVisits;
        // Uses the same slot 7 draw as the winner's pick.
        var loserSequence = DartsSequenceData.PickLoser(
            new LoserSequenceKey(loserCode, winnerCode, loserFirst3Over, loserOneEightyCount, loserVisitCount),
            randomNumbers[7]);

        // A fixed checkout value for each case; a chosen winner sequence overwrites it below.
        game.CheckoutValue = isNineDarter ? 141 : (is170 ? 170 : (checkoutOver ? 80 : 32));
        game.BounceOccurred = false;
        game.CheckoutRange = checkoutRange;
        game.Is170Checkout = is170;
        game.CheckoutColour = checkoutColour;

        // Settlement runs before the sequence overwrites the checkout value and the 180 count, so
        // the 180 market is settled on the drawn count rather than on the sequences' combined
        // total.
        ResolveMarkets(game);

        if (winnerSequence != null)
        {
            game.CheckoutValue = winnerSequence.CheckoutValue;
            game.OneEightyCount = winnerSequence.OneEightyCount + (loserSequence?.OneEightyCount ?? 0);
            game.Visits.Clear();

            // Loser visits are cut to the count implied by the winner's sequence, so interleaving
            // shows no more loser turns than that count.
            var loserVisitsForInterleave = loserSequence?.Visits ?? new List<DartsVisit>();
            if (loserVisitsForInterleave.Count > loserVisitCount)
            {
                loserVisitsForInterleave = loserVisitsForInterleave.Take(loserVisitCount).ToList();
            }

            InterleaveVisits(game, winnerSequence.Visits, loserVisitsForInterleave, game.Winner);
        }

        return (game.VisitOutcomeA, game.VisitOutcomeB);
    }

    /// <summary>
    /// Marks each selection 1 if it won and 2 otherwise, using the fields DetermineResult has set
    /// on the game.
    /// </summary>
    private static void ResolveMarkets(DartsGame game)
    {
        foreach (var market in game.StringMarkets)
        {
            switch (market.Kind)
            {
                case DartsConstants.DAR_WINNER:
                    foreach (var sel in market.Selections)
                    {
                        // The winner, 1 or 2, is compared with the selection names "1" and "2"
                        // that GenerateMarkets created.
                        sel.ResultPosition = sel.Name == game.Winner.ToString()
                            ? 1
                            : 2;
                    }
                    break;
                case DartsConstants.DAR_NINE:
                    {
                        bool wasNineDarter = (game.VisitOutcomeA == 3 && game.VisitOutcomeB == 2) ||
                                             (game.VisitOutcomeA == 3 && game.VisitOutcomeB == 3);
                        foreach (var sel in market.Selections)
                        {
                            sel.ResultPosition = (sel.Name == "Y" && wasNineDarter) ||
                                                 (sel.Name == "N" && !wasNineDarter)
                                ? 1
                                : 2;
                        }
                        break;
                    }
                case DartsConstants.DAR_COCOLOUR:
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = sel.Name == game.CheckoutColour ? 1 : 2;
                    }
                    break;
                case DartsConstants.DAR_COUO:
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = sel.Name == game.CheckoutRange ? 1 : 2;
                    }
                    break;
                case DartsConstants.DAR_WINCOUO:
                    // Builds names like "1U" or "2O" to match the combined market's selections.
                    var winRange = $"{game.Winner}{game.CheckoutRange}";
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = sel.Name == winRange ? 1 : 2;
                    }
                    break;
                case DartsConstants.DAR_180S:
                    var pResult = game.OneEightyCount >= 2 ? "2+" : game.OneEightyCount.ToString();
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = sel.Name == pResult ? 1 : 2;
                    }
                    break;
                case DartsConstants.DAR_A1ST3:
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = (sel.Name == "O" && game.PlayerAFirst3Over100) ||
                                             (sel.Name == "U" && !game.PlayerAFirst3Over100)
                            ? 1
                            : 2;
                    }
                    break;
                case DartsConstants.DAR_B1ST3:
                    foreach (var sel in market.Selections)
                    {
                        sel.ResultPosition = (sel.Name == "O" && game.PlayerBFirst3Over100) ||
                                             (sel.Name == "U" && !game.PlayerBFirst3Over100)
                            ? 1
                            : 2;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// When A wins, A threw first, so visits alternate winner then loser and stop right after the
    /// winner's last visit; when B wins, each round is loser then winner. Loser visits that run out
    /// are skipped. Example: A winning in 4 with 3 loser visits gives W L W L W L W, numbered 1 to
    /// 7.
    /// </summary>
    private static void InterleaveVisits(
        DartsGame game,
        List<DartsVisit> winnerVisits,
        List<DartsVisit> loserVisits,
        int winnerPlayer)
    {
        int loserPlayer = winnerPlayer == 1 ? 2 : 1;
        int winnerIndex = 0;
        int loserIndex = 0;
        int visitNumber = 1;
        bool seedWithWinnerVisit = winnerPlayer == 1;

        while (winnerIndex < winnerVisits.Count)
        {
            if (seedWithWinnerVisit)
            {
                AppendVisit(game, winnerVisits[winnerIndex++], winnerPlayer, visitNumber++);
                // Stops here, so no loser visit follows the winning one.
                if (winnerIndex >= winnerVisits.Count)
                {
                    break;
                }

                if (loserIndex < loserVisits.Count)
                {
                    AppendVisit(game, loserVisits[loserIndex++], loserPlayer, visitNumber++);
                }
            }
            else
            {
                if (loserIndex < loserVisits.Count)
                {
                    AppendVisit(game, loserVisits[loserIndex++], loserPlayer, visitNumber++);
                }

                AppendVisit(game, winnerVisits[winnerIndex++], winnerPlayer, visitNumber++);
            }
        }
    }

    private static void AppendVisit(DartsGame game, DartsVisit visit, int playerNumber, int visitNumber)
    {
        // Overwrites the number and the player on the visit passed in before adding it to the
        // game.
        visit.VisitNumber = visitNumber;
        visit.PlayerNumber = playerNumber;
        game.Visits.Add(visit);
    }
}
