// Stand-in for Unity's Material and Shader (the engine is the game's host, not rebuilt here): nothing is shaded; named properties are kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		internal Shader() { }

		// Every shader exists: the same one for the same name.
		public static Shader Find(string name)
		{
			Shader s;
			if (name == null) return null;
			if (!found.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		Shader materialShader;
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		// The renderer that made this copy through Renderer.material(s), if any.
		internal Renderer instanceOf;

		internal Material() : this(Shader.Find("Standard")) { }

		public Material(Shader shader)
		{
			materialShader = shader;
		}

		public Material(Material source)
		{
			materialShader = source.materialShader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Shader shader { get { return materialShader; } set { materialShader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float v; return floats.TryGetValue(propertyName, out v) ? v : 0f; }

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

		// An unset colour is white for the main colour, clear black otherwise.
		public Color GetColor(string propertyName)
		{
			Color c;
			if (colors.TryGetValue(propertyName, out c)) return c;
			return propertyName == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
		public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
		public Vector2 GetTextureScale(string propertyName) { Vector2 v; return scales.TryGetValue(propertyName, out v) ? v : new Vector2(1f, 1f); }

		public bool SetPass(int pass) { return true; }
	}
}
