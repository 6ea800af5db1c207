/*
 * Factory whose CreateGame returns a new RaceGame through the generic base.
 */
using UnityEngine;

namespace MELDENEX
{

public class RaceGameFactory : GameTypeFactory<RaceGame>
{
}
}
