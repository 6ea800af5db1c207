/*
 * Empty MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace MELDENEX
{

public class StatboardDatasoutce : MonoBehaviour
{
}
}
