/*
 * Game type names used as string identifiers for tennis, darts and races.
 */
namespace CaldeLor.Sports.Games;

public class SportsConstants
{
    public const string GAMETYPE_TENNIS = "Tennis";
    public const string GAMETYPE_DARTS = "Darts";
    public const string GAMETYPE_RACES = "Races";
}
