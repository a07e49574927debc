// Stand-in for Unity's Screen (the engine is the game's host, not rebuilt here): a fixed size the host may change (Host.SetScreenSize).
namespace UnityEngine
{
	public sealed class Screen
	{
		internal static int s_Width = 1024, s_Height = 768;

		Screen() { }

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static bool fullScreen { get; set; }
	}
}
