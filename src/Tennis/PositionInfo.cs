/*
 * Pairs a server value with a position string that starts empty.
 */
namespace CaldeLor.Sports.Games.Tennis;

internal class PositionInfo
{
    public int Server { get; set; }
    public string Position { get; set; } = "";
}
