/*
 * Factory whose CreateGame returns a plain GameType instance.
 */
namespace MELDENEX
{

public class DummyGameTypeFactory : GameTypeFactory<GameType>
{
}

}
