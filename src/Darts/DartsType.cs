namespace CaldeLor.Sports.Games.Darts;

/// <summary>
/// Defines the available types of Darts matches.
/// </summary>
public enum DartsType
{
    /// <summary>
    /// A single leg of 501.
    /// </summary>
    SingleLeg501,

    /// <summary>
    /// Best of three.
    /// </summary>
    BestOfThree,

    /// <summary>
    /// Best of five.
    /// </summary>
    BestOfFive
}
