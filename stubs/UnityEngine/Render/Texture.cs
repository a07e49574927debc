// Stand-in for Unity's textures and Graphics (the engine is the game's host, not rebuilt here): no pixels reach a screen; sizes and pixels set are kept, and draws in OnGUI are recorded.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int texWidth, texHeight;

		internal Texture() { }

		public int width { get { return texWidth; } }
		public int height { get { return texHeight; } }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		// A blank placeholder (as Resources gives for missing art) is 1x1.
		internal Texture2D() : this(1, 1) { }

		public Texture2D(int width, int height)
		{
			texWidth = Math.Max(0, width);
			texHeight = Math.Max(0, height);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
			if (pixels == null) pixels = new Color[texWidth * texHeight];
			pixels[y * texWidth + x] = color;
		}

		public Color GetPixel(int x, int y)
		{
			if (pixels == null || texWidth == 0 || texHeight == 0) return new Color(0f, 0f, 0f, 0f);
			x = Math.Min(Math.Max(x, 0), texWidth - 1);
			y = Math.Min(Math.Max(y, 0), texHeight - 1);
			return pixels[y * texWidth + x];
		}

		public void Apply() { }
	}

	public sealed class RenderTexture : Texture
	{
		internal RenderTexture() { }
	}

	public sealed class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null)
		{
			GUIDispatcher.RecordDraw("Texture", screenRect, null, texture);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}
}
