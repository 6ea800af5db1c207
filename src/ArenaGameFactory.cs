/*
 * Factory whose CreateGame returns a new ArenaGame through the generic base.
 */
namespace MELDENEX
{

public class ArenaGameFactory : GameTypeFactory<ArenaGame>
{
}
}
