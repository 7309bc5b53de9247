using System;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Poisson visit-outcome provider.
    ///
    /// Models a player's visit output as X ~ Poisson(lambda), where lambda scales
    /// linearly with their average:
    ///
    ///     λ(avg) = λ_int + (λ_ref − avg) · λ_slope
    ///
    /// Defaults (LambdaIntercept=2.0, LambdaSlope=0.09, LambdaReferenceAvg=105):
    ///     avg=85  → λ = 3.8
    ///     avg=105 → λ = 2.0
    ///     avg=110 → λ = 1.55
    ///
    /// Bands 1 to 3 are P(X = 1), P(X = 2) and P(X = 3).
    /// Band 0 is replaced by a linear function of the average:
    ///     NineOverrideIntercept + (avg − NineOverrideReferenceAvg) · NineOverrideSlope
    /// </summary>
    public sealed class PoissonProbabilityProvider : IDartsProbabilityProvider
    {
        public string Name => "Poisson";

        /// <summary>λ at LambdaReferenceAvg.</summary>
        public double LambdaIntercept { get; }

        /// <summary>Decrease in λ per point of average increase. Defaults to 0.09.</summary>
        public double LambdaSlope { get; }

        /// <summary>Reference average at which λ equals LambdaIntercept.</summary>
        public double LambdaReferenceAvg { get; }

        /// <summary>
        /// Value of band 0 at NineOverrideReferenceAvg. Defaults to 0.0004.
        /// </summary>
        public double NineOverrideIntercept { get; }

        /// <summary>Change in band 0 per point of average above the reference. Defaults to 0.0001.</summary>
        public double NineOverrideSlope { get; }

        /// <summary>Reference average for band 0. Defaults to 90.8.</summary>
        public double NineOverrideReferenceAvg { get; }

        public PoissonProbabilityProvider(
            double lambdaIntercept = 2.0,
            double lambdaSlope = 0.09,
            double lambdaReferenceAvg = 105.0,
            double nineOverrideIntercept = 0.0004,
            double nineOverrideSlope = 0.0001,
            double nineOverrideReferenceAvg = 90.8)
        {
            LambdaIntercept = lambdaIntercept;
            LambdaSlope = lambdaSlope;
            LambdaReferenceAvg = lambdaReferenceAvg;
            NineOverrideIntercept = nineOverrideIntercept;
            NineOverrideSlope = nineOverrideSlope;
            NineOverrideReferenceAvg = nineOverrideReferenceAvg;
        }

        /// <summary>
        /// The returned bands are not normalised, so they need not sum to 1.
        /// </summary>
        public double[] CalculateVisitProbabilities(int strength)
        {
            double avg = strength / 100.0;

            // λ: higher avg → lower λ
            double lambda = LambdaIntercept + (LambdaReferenceAvg - avg) * LambdaSlope;

            // Poisson PMF
            double[] probs = new double[4];
            // Builds the PMF by recurrence, P(k) = P(k−1)·λ/k; at λ = 2 this gives 0.135, 0.271,
            // 0.271 and 0.180.
            double pmf = Math.Exp(-lambda);
            probs[0] = pmf;                                          // P(X = 0)
            for (int k = 1; k <= 3; k++)
            {
                pmf *= lambda / k;
                probs[k] = pmf;                                       // P(X = k)
            }
            // Band 0 is overwritten after the loop so that P(X = 0) can seed pmf; at avg 100 it is
            // 0.0004 + 9.2·0.0001 = 0.00132.
            probs[0] = NineOverrideIntercept + (avg - NineOverrideReferenceAvg) * NineOverrideSlope;

            return probs;
        }

       
    }
}
