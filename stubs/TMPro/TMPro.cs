// Stand-in for TextMesh Pro (plug-in): text components keep their text, colour and sizes (text null becomes "");
// nothing is drawn. Text bounds are estimated from the string (UnityEngine.UI.TextMeasure). A font asset's glyph
// table is missing data, so every font asset stands for a Latin font: it holds U+0000..U+024F and general
// punctuation (U+2000..U+206F), the rest (Arabic, CJK, emoji ...) is missing.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
		static TMP_FontAsset s_Default;
		internal static TMP_FontAsset defaultFontAsset => s_Default ??= new TMP_FontAsset { name = "LiberationSans SDF" };

		public bool HasCharacters(string text) => text == null || text.All(c => c <= '\u024F' || (c >= '\u2000' && c <= '\u206F'));
	}

	// Concrete (TMP's is abstract) so that a scene's placeholder for a TMP_Text field can be made.
	public class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected float m_fontSizeMax = 72;
		[SerializeField] protected bool m_enableAutoSizing;

		public virtual string text { get => m_text; set => m_text = value ?? ""; }
		public TMP_FontAsset font { get { if (m_fontAsset == null) m_fontAsset = TMP_FontAsset.defaultFontAsset; return m_fontAsset; } set => m_fontAsset = value; }
		public float fontSize { get => m_fontSize; set => m_fontSize = value; }
		public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
		public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }

		// The "mesh" is measured whenever the bounds are read, so there is nothing to regenerate here.
		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
		public Bounds textBounds { get { Vector2 s = TextMeasure.Size(m_text, m_fontSize); return new Bounds(Vector3.zero, new Vector3(s.x, s.y, 0)); } }
		public Bounds bounds => textBounds;
	}

	public class TextMeshProUGUI : TMP_Text { }
	public class TextMeshPro : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[SerializeField] protected string m_Text = "";

		public string text { get => m_Text; set => m_Text = value ?? ""; }
		public OnValidateInput onValidateInput { get; set; }

		public void ActivateInputField() { }
		public void DeactivateInputField(bool clearSelection = false) { }

		// Typing: each character goes through onValidateInput (a '\0' answer drops it), as with keyboard input.
		protected virtual void Append(string input) { foreach (char c in input ?? "") Append(c); }
		protected virtual void Append(char input)
		{
			if (onValidateInput != null) input = onValidateInput(m_Text, m_Text.Length, input);
			if (input != '\0') m_Text += input;
		}
	}
}
