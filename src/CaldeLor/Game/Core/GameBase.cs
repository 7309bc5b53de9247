namespace CaldeLor.Game.Core;

/// <summary>
/// Common base of the games built by the factories.
/// </summary>
public abstract class GameBase
{
}
