/*
 * Each time the object is enabled, its Text shows one entry of m_texts chosen at random.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	[RequireComponent(typeof(Text))]
	public class RandomText : MonoBehaviour
	{
		public string[] m_texts;

		public void OnEnable()
		{
			GetComponent<Text>().text = m_texts[UnityEngine.Random.Range(0, m_texts.Length)];
		}
	}
}
