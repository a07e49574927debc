// Stand-in for Unity's Light and scene render settings (the engine is the game's host, not rebuilt here): nothing is lit; the values set are kept.
namespace UnityEngine
{
	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public class Light : Behaviour
	{
		Color lightColor = new Color(1f, 1f, 1f, 1f);
		float lightIntensity = 1f, lightRange = 10f;
		LightShadows shadowType = LightShadows.None;

		public Light() { }

		public Color color { get { return lightColor; } set { lightColor = value; } }
		public float intensity { get { return lightIntensity; } set { lightIntensity = value; } }
		public float range { get { return lightRange; } set { lightRange = value; } }
		public LightShadows shadows { get { return shadowType; } set { shadowType = value; } }
	}

	public sealed class RenderSettings : Object
	{
		static Color ambient = new Color(0.2f, 0.2f, 0.2f, 1f);
		static float density = 0.01f, fogStart, fogEnd = 300f;

		internal RenderSettings() { }

		public static Color ambientLight { get { return ambient; } set { ambient = value; } }
		public static float fogDensity { get { return density; } set { density = value; } }
		public static float fogStartDistance { get { return fogStart; } set { fogStart = value; } }
		public static float fogEndDistance { get { return fogEnd; } set { fogEnd = value; } }
	}

	public sealed class QualitySettings : Object
	{
		static readonly string[] levels = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int level = 3, vSync = 1;

		internal QualitySettings() { }

		/// <summary>
		/// The six names are fixed here, whereas Unity returns the levels set up in the project's
		/// quality settings.
		/// </summary>
		public static string[] names { get { return (string[])levels.Clone(); } }
		public static int GetQualityLevel() { return level; }
		/// <summary>
		/// The stub ignores applyExpensiveChanges, whereas Unity uses it to decide whether costly
		/// changes such as anti-aliasing are applied.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			if (index < 0) index = 0;
			if (index >= levels.Length) index = levels.Length - 1;
			level = index;
		}
		public static int vSyncCount { get { return vSync; } set { vSync = value; } }
	}

	// Immediate-mode drawing: nothing is drawn.
	public sealed class GL
	{
		public const int LINES = 1;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void Vertex(Vector3 v) { }
		public static void End() { }
	}
}
