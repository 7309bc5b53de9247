using System;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Visit outcome provider using the Gaussian CDF model.
    ///
    /// How it works
    /// ─────────────
    /// The player's average (strength / 100) sets the mean μ and the spread
    /// of a normal distribution. Probabilities for the four outcome bands
    /// are computed from the normal CDF at the band boundaries 3.5, 4.5, 5.5
    /// and 6.5; band 0 is then set to a small fixed value.
    /// </summary>
    public sealed class GaussianProbabilityProvider : IDartsProbabilityProvider
    {
        public string Name => "Gaussian";

        // Outcomes: four bands, 0 to 3
        public double[] CalculateVisitProbabilities(int strength)
        {
            const int numOutcomes = 4;

            // Product strength is stored as strength * 100, so convert back
            double avg = strength / 100.0;

            // --- Tunable parameters ---------------------------------------
            // σ controls spread: higher value = more variance.
            double sigma = 0.9 - (avg - 85) * 0.025;
            sigma = Math.Max(0.4, Math.Min(0.9, sigma));

            // μ combines 501/avg with the spread as an offset.
            double mu = (501.0 / avg) + sigma;
            mu = Math.Max(3.5, Math.Min(6.5, mu));
            // --------------------------------------------------------------

            double scaledX = (avg - 85) / 33.0;

            // Spread of the CDF: decreases as the average increases above 85.
            double sigma1 = 1.5 - scaledX;
            
            double[] probs = new double[numOutcomes];
            double[] cumulative = new double[numOutcomes+1];

            // Boundaries of the four bands in continuous space.
            for (int i = 0; i < numOutcomes; i++)
            {
                // Band i's boundary is 3.5 + i, so bands 0 to 3 span boundaries 3.5, 4.5, 5.5 and
                // 6.5.
                double lowerBound  = 3 + i + 0.5;  // i=0 → 3.5, i=1 → 4.5, i=2 → 5.5, i=3 → 6.5
                // The normal CDF is 0.5·(1 + erf((x − μ)/(σ√2))); σ here is sigma1, and sigma is
                // used only to shift μ.
                double z = (lowerBound - mu) / (sigma1 * Math.Sqrt(2));
                cumulative[i] = 0.5 * (1.0 + Erf(z));
            }
            cumulative[4] = 1.0;

            // Each band takes the CDF step from the previous boundary; band 0 is then replaced
            // below.
            for (int i = 0; i < numOutcomes; i++)
            {
                double cdfAtB = i == 0 ? 0.0 : cumulative[i-1];
                probs[i] = cumulative[i] - cdfAtB;
            }

            // Band 0 is set to a small fixed value, larger for averages of 110 and above.
            probs[0] = avg >= 110 ? 0.0010 : 0.0001;

            return probs;
        }

        /// <summary>
        /// Uses the odd symmetry erf(−x) = −erf(x), so only |x| goes through the polynomial.
        /// </summary>
        private static double Erf(double x)
        {
            // Abramowitz & Stegun approximation
            int sign = x < 0 ? -1 : 1;
            x = Math.Abs(x);
            double t = 1.0 / (1.0 + 0.3275911 * x);
            double y = 1.0 - (((((1.061405429 * t + -1.453152027) * t + 1.421413741) * t + -0.284496736) * t + 0.254829592) * t) * Math.Exp(-x * x);
            return sign * y;
        }      
    }
}
