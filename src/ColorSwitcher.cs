/*
 * Sets the attached Graphic's color to an entry of m_colors chosen by index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX {

[RequireComponent(typeof(Graphic))]
public class ColorSwitcher : MonoBehaviour {

	public Color[] m_colors;

	Graphic m_graphic;

	void Awake() {
		m_graphic = GetComponent<Graphic>();
	}

	public void SetColor(int id) {
		m_graphic.color = m_colors[id];
	}

}

}
