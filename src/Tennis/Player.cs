/*
 * Holds a tennis player's identifier, name, strength and country, all settable after construction;
 * country defaults to an empty string.
 */
namespace CaldeLor.Sports.Games.Tennis;

public class Player
{
    public long Id { get; set; }
    public string Name { get; set; }
    public int Strength { get; set; } 
    public string Country { get; set; }


    
    public Player(long id, string name, int strength, int number, string country = "")
    {
        Id = id;
        Name = name;
        Strength = strength;
        Country = country;
    }
}
