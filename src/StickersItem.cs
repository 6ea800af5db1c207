/*
 * Shows a stickers preview sprite, using the full alpha when the item is selected and the lower
 * alpha otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX {

public class StickersItem : CustomizationItem<Stickers> {

	public float m_normalAlpha = 0.6f;
	public float m_selectedAlpha = 1f;

	Image m_image;

	protected override void Awake() {
		base.Awake();

		m_image = GetComponent<Image>();
	}

	protected override void Update() {
		base.Update();

		var wrapper = (CustomizationElementWrapper<Stickers>)item;
		
		m_image.sprite = wrapper.m_item.m_preview;
		
		var c = m_image.color;
		c.a = selected ? m_selectedAlpha : m_normalAlpha;
		m_image.color = c;
	}
}

}
