/*
 * A mutable entry of two integer counts, Na and Nb, with a probability; it can be made empty and
 * filled through setters, or set all at once through the constructor.
 */
using System.Text.Json;

namespace CaldeLor.Sports.Games.Darts
{
    /// <summary>
    /// Represents a Na/Nb/probability entry for training data.
    /// </summary>
    public class ProbabilityItem
    {
        public ProbabilityItem() { }
        public ProbabilityItem(int na, int nb, double prob)
        {
            Na = na;
            Nb = nb;
            Probability = prob;
        }

        public int Na { get; set; }
        public int Nb { get; set; }
        public double Probability { get; set; }
    }
}
