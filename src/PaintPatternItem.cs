/*
 * Shows a skin pattern preview whose Image uses a single material shared by every item. Awake
 * copies the material once, counts the live items and subscribes to the three paint color events,
 * which write _Color1 to _Color3 on the shared material. Start seeds those colors from the current
 * user's car customization, and Update sets the sprite and an alpha that depends on selection.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

namespace MELDENEX {
public class PaintPatternItem : CustomizationItem<SkinPattern> {

	public float m_normalAlpha = 0.6f;
	public float m_selectedAlpha = 1f;

	Image m_image;
	static Material s_material;
	static int s_itemCount;
	IDisposable[] m_events;

	protected override void Awake() {
		base.Awake();

		m_image = GetComponent<Image>();
		// Only the first item to wake copies its Image's material; later items reuse that copy.
		s_material = s_material ?? new Material(m_image.material);
		++s_itemCount;
		m_image.material = s_material;

		m_events = new[] {
			Event.Get<Color>(GarageController.ColorType.Paint1).Subscribe(c => s_material.SetColor("_Color1", c)),
			Event.Get<Color>(GarageController.ColorType.Paint2).Subscribe(c => s_material.SetColor("_Color2", c)),
			Event.Get<Color>(GarageController.ColorType.Paint3).Subscribe(c => s_material.SetColor("_Color3", c))
		};
	}

	protected override void Start() {
		base.Start();

		var customization = User.CurrentUser.carCustomization;
		s_material.SetColor("_Color1", customization.m_color1);
		s_material.SetColor("_Color2", customization.m_color2);
		s_material.SetColor("_Color3", customization.m_color3);
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		// Disposing the subscriptions stops their lambdas from writing to the shared material
		// after this item is gone.
		Array.ForEach(m_events, d => d.Dispose());
		m_events = null;

		m_image.material = null;
		
		// The last item destroyed frees the shared material and clears it, and the next item to
		// wake builds a new one.
		if (--s_itemCount == 0 && s_material != null) {
			Destroy(s_material);
			s_material = null;
		}
	}

	protected override void Update() {
		base.Update();

		var wrapper = (CustomizationElementWrapper<SkinPattern>)item;

		m_image.sprite = wrapper.m_item.m_preview;
	
		var c = m_image.color;
		c.a = selected ? m_selectedAlpha : m_normalAlpha;
		m_image.color = c;
	}
}

}
