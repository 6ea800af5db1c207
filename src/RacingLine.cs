/*
 * Concrete racing line whose behaviour comes entirely from BaseRacingLine.
 */
using UnityEngine;
using MELDENEX;

public class RacingLine : BaseRacingLine
{
}
