namespace CaldeLor.Sports.Games.Tennis;

/// <summary>
/// Defines the available types of tennis matches.
/// </summary>
public enum TennisType
{
    /// <summary>
    /// A tennis tie-break.
    /// </summary>
    TieBreak,

    /// <summary>
    /// A single tennis match.
    /// </summary>
    SingleMatch
}
