/*
 * Builds a car's look from a CarCustomization, using its own paint, rim and tire materials, a
 * loaded skin texture and a render texture of decals. SetTarget must be called first, because the
 * customization setter and SetMaterials read the target and definition. The first assignment of
 * customization clones the base materials and puts them into the target's renderers. ApplyAll then
 * runs the Apply steps, with ApplyPattern before ApplyDecals because the decal texture is sized
 * from the skin. OnDestroy releases the materials, the skin and the render texture.
 */
using UnityEngine;
using System;

namespace MELDENEX
{
	public class CustomizationHandler : MonoBehaviour
	{
		public CarDefinitionsDatabase m_db;

		public FontDatasource m_fonts;

		public StickersDatasource m_stickers;

		GameObject m_target;

		CarDefinition m_definition;

		CarCustomization m_customization;

		Material m_customPaintMaterial;

		Material m_customRimMaterial;

		Material m_customTireMaterial;

		Texture m_skinTexture;

		RenderTexture m_decalTexture;

		public CarCustomization customization
		{
			get
			{
				return m_customization;
			}
			set
			{
				m_customization = value;

				// The materials are created only once, so a later customization takes effect only
				// through the Apply methods.
				if (m_customPaintMaterial == null)
				{
					m_customPaintMaterial = new Material(m_definition.m_basePaintMaterial);
					m_customRimMaterial = new Material(m_db.m_baseRimMaterial);
					m_customTireMaterial = new Material(m_db.m_baseTireMaterial);

					SetMaterials(m_customPaintMaterial, m_customTireMaterial, m_customRimMaterial);
				}
			}
		}

		public Color[] colorOverrides
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the customization's three colors when it is set and not empty; otherwise it
		/// returns whatever colorOverrides holds, which may be null.
		/// </summary>
		public Color[] colors
		{
			get
			{
				if (m_customization != null && !m_customization.empty)
				{
					return new Color[] { m_customization.m_color1, m_customization.m_color2, m_customization.m_color3 };
				}

				return colorOverrides;
			}
		}

		void OnDestroy()
		{
			if (m_customPaintMaterial != null)
			{
				Destroy(m_customPaintMaterial);
				Destroy(m_customRimMaterial);
				Destroy(m_customTireMaterial);
			}

			if (m_skinTexture != null)
			{
				ResourceManager.Unload(m_skinTexture);
				m_skinTexture = null;
			}

			if (m_decalTexture != null)
			{
				m_decalTexture.Release();
				Destroy(m_decalTexture);
				m_decalTexture = null;
			}
		}

		public void SetTarget(GameObject target, CarDefinition definition)
		{
			m_target = target;
			m_definition = definition;
		}

		public void SetMaterials(Material paint, Material tires, Material rims)
		{
			foreach (ObjectMaterialType objectMaterial in m_definition.m_objectMaterials)
			{
				var objectTransform = m_target.transform.Find(objectMaterial.m_path);

				// Paths that are not found, and objects without a renderer, are skipped.
				if (objectTransform == null)
					continue;

				var renderer = objectTransform.renderer;

				if (renderer == null)
					continue;

				var mats = renderer.sharedMaterials;

				// Only slots covered by both the renderer's materials and m_types are changed, and
				// extra slots keep their material.
				for (int i = 0; i < Mathf.Min(mats.Length, objectMaterial.m_types.Length); i++)
				{
					switch (objectMaterial.m_types[i])
					{
						case MaterialType.Fixed:
							mats[i] = objectMaterial.m_fixedMaterials[i];
							break;
						case MaterialType.Paint:
							mats[i] = paint;
							break;
						case MaterialType.Rim:
							mats[i] = rims;
							break;
						case MaterialType.Tire:
							mats[i] = tires;
							break;
					}
				}

				renderer.sharedMaterials = mats;
			}
		}

		public void ApplyAll(string playerName)
		{
			ApplyPattern();
			ApplyPaintColors();
            ApplyDecals(playerName);
			ApplyRimsColor();
			ApplyTires();
		}

		public void ApplyPattern()
		{
			if (m_skinTexture != null)
			{
				// The previous skin is unloaded first, so repeated calls hold only one skin at a
				// time.
				ResourceManager.Unload(m_skinTexture);
			}

			// For example, a definition id of gt and a pattern id of stripes load
			// Skins/gt/stripes.
			m_skinTexture = ResourceManager.Load<Texture>(string.Format("Skins/{0}/{1}", m_definition.m_id.m_id, m_customization.m_pattern.m_id));

			m_customPaintMaterial.mainTexture = m_skinTexture;
		}

		public void ApplyPaintColors()
		{
			m_customPaintMaterial.SetColor("_Color1", m_customization.m_color1);
			m_customPaintMaterial.SetColor("_Color2", m_customization.m_color2);
			m_customPaintMaterial.SetColor("_Color3", m_customization.m_color3);
		}

		public void ApplyDecals(string playerName)
		{
			if (m_decalTexture == null)
			{
				// The render texture is sized from the skin once and reused afterwards. It keeps
				// that first size even if a later skin differs.
				m_decalTexture = new RenderTexture(m_skinTexture.width, m_skinTexture.height, 16);
			}
			else
			{
				m_decalTexture.DiscardContents();
			}

			// Decals are queued on the drawer, and the result reaches the paint material through
			// the OnTextureGenerated callback passed here.
			using (var drawer = new TextureDrawer(m_decalTexture, OnTextureGenerated))
			{
				var font = m_fonts.Find(f => f.m_id == m_customization.m_numberFont);

				foreach (var number in m_definition.m_numbers)
				{
					// Scales the font's base size and truncates it: 32 times 1.5 gives 48. The
					// vertical offset is m_yOffset times that size.
					int fontSize = (int)(font.m_font.fontSize * number.m_scale);
					// The number is padded to two digits, so 7 is drawn as "07".
					drawer.AddText(m_customization.m_number.ToString("00"), number.m_position, font.m_yOffset * fontSize, number.m_angle, font.m_font, fontSize, m_customization.m_numberColor, m_customization.m_numberOutline, GetOutlineColor(m_customization.m_numberColor));
				}

				font = m_fonts.Find(f => f.m_id == m_customization.m_playerNameFont);

				foreach (var playerNameElement in m_definition.m_playerNames)
				{
					int fontSize = (int)(font.m_font.fontSize * playerNameElement.m_scale);
					drawer.AddText(playerName, playerNameElement.m_position, font.m_yOffset * fontSize, playerNameElement.m_angle, font.m_font, fontSize, m_customization.m_playerNameColor, m_customization.m_playerNameOutline, GetOutlineColor(m_customization.m_playerNameColor));
				}

				font = m_fonts.Find(f => f.m_id == m_customization.m_teamNameFont);

				foreach (var teamNameElement in m_definition.m_teamNames)
				{
					// m_enabledTeamNames is a bit mask, and a placement is drawn only if its bits
					// overlap the mask.
					if ((m_customization.m_enabledTeamNames & teamNameElement.m_placement) == 0)
						continue;

					var element = teamNameElement.m_text;
					int fontSize = (int)(font.m_font.fontSize * element.m_scale);
					drawer.AddText(m_customization.m_teamName, element.m_position, font.m_yOffset * fontSize, element.m_angle, font.m_font, fontSize, m_customization.m_teamNameColor, m_customization.m_teamNameOutline, GetOutlineColor(m_customization.m_teamNameColor));
				}

				var stickerSet = m_stickers.Find(s => s.m_id == m_customization.m_stickers);

				foreach (var sticker in m_definition.m_stickers)
				{
					// Stickers are paired by index with placement elements, up to the shorter of
					// the two arrays.
					for (int i = 0; i < Mathf.Min(stickerSet.m_stickers.Length, sticker.m_elements.Length); i++)
						drawer.AddSprite(stickerSet.m_stickers[i], sticker.m_elements[i].m_position, sticker.m_elements[i].m_angle, stickerSet.m_stickers[i].rect.size * sticker.m_elements[i].m_scale);
				}
			}
		}

		public void ApplyRimsColor()
		{
			m_customRimMaterial.color = m_customization.m_rimColor;
		}

		public void ApplyTires()
		{
			m_customTireMaterial.mainTexture = Array.Find(m_db.m_wheels, w => w.m_id == m_customization.m_tires).m_texture;
		}

		void OnTextureGenerated(Texture tex)
		{
			m_customPaintMaterial.SetTexture("_Decal", tex);
		}

		static Color GetOutlineColor(Color textColor)
		{
			// Dark text gets a white outline and other text a black one: (0.2, 0.2, 0.2) sums to
			// 0.6, which is under 0.75, so it gets white.
			var sum = textColor.r + textColor.g + textColor.b;
			return sum < 0.75f ? Color.white : Color.black;
		}
	}
}
