/*
 * Picks a graphics quality from the reported video memory, applies it, and stores matching
 * crash-particle and shadow settings in Options, setting a flag so later starts skip detection.
 */
using UnityEngine;

namespace MELDENEX
{
	public class AutoDetectQuality : MonoBehaviour
	{
		public int[] m_minQualityMemory;
		public int m_minShadowMemory;
		// Use this for initialization
		void Start ()
		{
			if (Options.QualityDetected)
				return;
			Debug.Log (string.Format("System returned having {0}MB of video memory", SystemInfo.graphicsMemorySize ));

			// Keeps the last index whose threshold is met, so thresholds {0, 512, 1024} with 768MB
			// give level 1; if none is met it stays 0.
			int quality = 0;
			for(int i = 0; i < m_minQualityMemory.Length; i++)
			{
				if (SystemInfo.graphicsMemorySize >= m_minQualityMemory[i])
					quality = i;
			}
			QualitySettings.SetQualityLevel(quality, true);
			Options.CrashParticles = (Options.CarScope)quality;
			// slightly different when dealing with shadows
			Options.GraphicShadows = SystemInfo.graphicsMemorySize >= m_minShadowMemory;
			Options.QualityDetected = true;
		}
	}
}
