namespace CaldeLor.Game.Core;

/// <summary>
/// One outcome of a market. ResultPosition is 0 until settled, then 1 for won and 2 for lost.
/// </summary>
public class Selection
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public double Probability { get; set; }
    public decimal Price { get; set; }
    public int ResultPosition { get; set; }
    public int Order { get; set; }
}
