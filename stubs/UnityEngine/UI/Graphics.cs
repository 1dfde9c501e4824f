// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Text, Image, RawImage, GraphicRaycaster, BaseMeshEffect):
// they keep the values set on them and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material defaultGraphicMaterial;
		Material m_Material;

		public Color color = Color.white;
		public bool raycastTarget = true;

		public static Material defaultMaterial => defaultGraphicMaterial ??= new Material { name = "Default UI Material" };
		// As in Unity, a graphic without its own material answers the shared default one.
		public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public string text { get => m_Text; set => m_Text = value ?? ""; }
		public int fontSize = 14;
		public int resizeTextMaxSize = 40;
	}

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite;
		public bool preserveAspect;
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

		public void SetNativeSize()
		{
			if (sprite == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;

		public void SetNativeSize()
		{
			if (texture == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class GraphicRaycaster : UIBehaviour { }

	public abstract class BaseMeshEffect : UIBehaviour { }
}
