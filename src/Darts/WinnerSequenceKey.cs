/*
 * Record key, equal when all five fields match, including checkout bucket.
 */
namespace CaldeLor.Sports.Games.Darts
{
    public record WinnerSequenceKey(
        string ThrowerCode,
        string OpponentCode,
        int CheckoutBucket,
        bool First3Over100,
        int VisitCount
    );
}
