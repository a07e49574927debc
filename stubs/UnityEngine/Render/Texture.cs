// Stand-in for Unity's textures and Graphics (the engine is the game's host, not rebuilt here): no pixels reach a screen; sizes are kept, and draws in OnGUI are recorded.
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
		// A blank placeholder (as Resources gives for missing art) is 1x1.
		internal Texture2D() : this(1, 1) { }

		public Texture2D(int width, int height)
		{
			texWidth = Math.Max(0, width);
			texHeight = Math.Max(0, height);
		}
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
