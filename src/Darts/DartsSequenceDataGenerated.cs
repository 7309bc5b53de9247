namespace CaldeLor.Sports.Games.Darts
{
    public static partial class DartsSequenceDataGenerated
    {
        /// <summary>
        /// Shorthand for <see cref="VisitType.Scoring"/>.
        /// </summary>
        private const VisitType S = VisitType.Scoring;

        /// <summary>
        /// Shorthand for <see cref="VisitType.Strategic"/>.
        /// </summary>
        private const VisitType R = VisitType.Strategic;

        /// <summary>
        /// Shorthand for <see cref="VisitType.Checkout"/>.
        /// </summary>
        private const VisitType C = VisitType.Checkout;
    }
}
