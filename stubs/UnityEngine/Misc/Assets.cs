// Stand-in for UnityEngine asset classes Texture/Texture2D/RenderTexture/Sprite/Font/TextAsset/Material and GL (engine):
// sizes and text kept, nothing is drawn; each has a parameterless ctor for blank placeholders.
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		public int depth { get; set; }
		public static RenderTexture active { get; set; }
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public bool Create() => true;
		public void Release() { }
	}

	public class Sprite : Object { }

	public class Font : Object { }

	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
		public byte[] bytes => Encoding.UTF8.GetBytes(text);
	}

	public class Material : Object
	{
		// Unity's UI default material draws in the transparent queue.
		public int renderQueue { get; set; } = 3000;
	}

	public static class GL
	{
		// Clears RenderTexture.active: nothing is drawn here, so there is nothing to clear.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
