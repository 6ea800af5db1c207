namespace MELDENEX.Multiplayer
{
}
