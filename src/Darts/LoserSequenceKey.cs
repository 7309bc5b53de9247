/*
 * Record with value equality, so keys match when all five fields match.
 */
namespace CaldeLor.Sports.Games.Darts
{
    public record LoserSequenceKey(
        string ThrowerCode,
        string OpponentCode,
        bool First3Over100,
        int OneEightyCount,
        int VisitCount
    );

}
