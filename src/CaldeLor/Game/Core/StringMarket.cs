namespace CaldeLor.Game.Core;

/// <summary>
/// A market identified by its kind, holding its selections in the order they were added.
/// </summary>
public class StringMarket
{
    public string Kind { get; set; } = "";
    public List<Selection> Selections { get; } = new();

    public void AddSelection(Selection selection) => Selections.Add(selection);
}
