/*
 * Declares a MonoBehaviour type with no fields or methods of its own.
 */
using UnityEngine;

namespace MELDENEX
{
	public class LevelDownloadHandler : MonoBehaviour
	{
	}
}
