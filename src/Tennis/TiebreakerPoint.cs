/*
 * Holds one tiebreak point's server, scorer and location, with location defaulting to empty.
 */
namespace CaldeLor.Sports.Games.Tennis;

public class TiebreakerPoint
{
    public int Server { get; set; }
    public int Scorer { get; set; }
    public string Location { get; set; } = "";

    public TiebreakerPoint()
    {
    }
}
