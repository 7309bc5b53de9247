/*
 * Represents one dart throw as a segment, a multiplier, their product as the score, and a text
 * location such as "T20", "D16", "25" or "Bull". The two filling constructors convert between the
 * numeric and text forms so that all four properties agree, while the parameterless one leaves
 * them unset.
 */
namespace CaldeLor.Sports.Games.Darts;

public class Dart
{
    public int Segment { get; set; }
    public int Multiplier { get; set; }
    public int Score { get; set; }
    public string Location { get; set; }

    public Dart()
    {
    }

    public Dart(int segment, int multiplier)
    {
        Segment = segment;
        Multiplier = multiplier;
        // Score is the product, e.g. (20, 3) gives 60.
        Score = segment * multiplier;
        Location = FormatLocation(segment, multiplier);
    }

    public Dart(string location)
    {
        var (segment, multiplier) = ParseLocation(location);
        Segment = segment;
        Multiplier = multiplier;
        Score = Segment * Multiplier;
        // The input string is kept as given, so "D25" parses to 25×2 but still prints as "D25",
        // not "Bull".
        Location = location;
    }

    private static string FormatLocation(int segment, int multiplier)
    {
        // Checked before the generic prefix so that 25×2 reads "Bull" rather than "D25".
        if (segment == 25 && multiplier == 2)
            return "Bull";

        if (segment == 25 && multiplier == 1)
            return "25";

        // Any multiplier other than 2 or 3 gets no prefix, so (7, 1) gives "7".
        var prefix = multiplier switch
        {
            2 => "D",
            3 => "T",
            _ => ""
        };

        return $"{prefix}{segment}";
    }

    /// <summary>
    /// Inverse of FormatLocation: "T19" gives (19, 3). Text after the prefix must be an integer, or
    /// int.Parse throws.
    /// </summary>
    private static (int segment, int multiplier) ParseLocation(string location)
    {
        if (location == "Bull")
            return (25, 2);

        if (location == "25")
            return (25, 1);

        var multiplier = 1;
        var numberStr = location;

        if (location.StartsWith("T"))
        {
            multiplier = 3;
            numberStr = location.Substring(1);
        }
        else if (location.StartsWith("D"))
        {
            multiplier = 2;
            numberStr = location.Substring(1);
        }

        return (int.Parse(numberStr), multiplier);
    }

    public override string ToString()
    {
        return Location;
    }
}
