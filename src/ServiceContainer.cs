namespace MELDENEX
{
}
