// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, legacy Text) and the text
// enums they use: properties are kept (colours, so fades run); nothing is drawn. Text sizes are estimated from the
// string (TextMeasure) where the code lays out by them.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[SerializeField] protected Material m_Material;
		static Material s_DefaultUI;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		// Without a material of its own a graphic draws with the shared default UI material, as in Unity.
		public virtual Material material { get => m_Material != null ? m_Material : (s_DefaultUI ??= new Material { name = "Default UI Material" }); set => m_Material = value; }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get => m_Texture; set => m_Texture = value; }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MaxSize = 40;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public Font font { get => m_Font; set => m_Font = value; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
		public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
		public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }
		public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
		public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
		public virtual float preferredWidth => TextMeasure.Size(m_Text, m_FontSize).x;
		public virtual float preferredHeight => TextMeasure.Size(m_Text, m_FontSize).y;
	}

	// No font metrics here: a glyph is taken as half the font size wide and a line as 1.2 times it high;
	// rich-text tags take no room and trailing blank lines none.
	internal static class TextMeasure
	{
		internal static Vector2 Size(string text, float fontSize)
		{
			var lines = Regex.Replace(text ?? "", "<[^>]*>", "").TrimEnd('\n', '\r').Split('\n');
			int width = lines.Max(l => l.TrimEnd('\r').Length);
			if (width == 0 && lines.Length == 1) return new Vector2(0, 0);
			return new Vector2(width * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
		}
	}
}

namespace UnityEngine.UI
{
	// Stand-in for UnityEngine.UI.CanvasScaler: the width/height match is kept; no scaling is computed.
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] float m_MatchWidthOrHeight;
		public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
	}
}
