/*
 * Blinks the sibling Graphic by multiplying its starting colour by white for the first half of
 * each second and by grey for the second half. The starting colour comes back on disable or
 * destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	[RequireComponent(typeof(Graphic))]
	public class Blinker : MonoBehaviour 
	{
		private Color m_initialColor;
		private Action<Color> m_changeColorFunc;
		
		private void Awake ()
		{
			Graphic g = GetComponent<Graphic>();
			if (g is TMPro.TextMeshProUGUI)
			{
				m_initialColor = (g as TMPro.TextMeshProUGUI).color;
				// TextMesh Pro text is read and written through its own type; any other Graphic
				// uses Graphic.color.
				m_changeColorFunc = c => (g as TMPro.TextMeshProUGUI).color = c;
			}
			else 
			{
				m_initialColor = g.color;
				m_changeColorFunc = c => g.color = c;
			}
		}
		
		void Update ()
		{
			Color target = Time.time % 1.0f < 0.5f ? Color.white : Color.grey;
			m_changeColorFunc(m_initialColor * target);
		}
		void OnDisable ()
		{
			m_changeColorFunc(m_initialColor);
		}
		void OnDestroy ()
		{
			m_changeColorFunc(m_initialColor);
		}
	}
}
