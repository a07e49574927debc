// Stand-in for Unity's meshes and renderers (the engine is the game's host, not rebuilt here): nothing is drawn; meshes are blank unit cubes, and materials are kept and instanced per renderer as the engine does.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}

	// A blank mesh: the 24 corners of a unit cube around the origin.
	public sealed class Mesh : Object
	{
		int vertices = 24;
		Bounds box = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));

		public Mesh() { }

		public int vertexCount { get { return vertices; } }
		public Bounds bounds { get { return box; } set { box = value; } }
	}

	public sealed class MeshFilter : Component
	{
		Mesh shared;

		public MeshFilter() { }

		public Mesh sharedMesh { get { return shared; } set { shared = value; } }

		// As in the engine, asking a filter without a mesh for its mesh gives it a new one.
		public Mesh mesh
		{
			get { if (shared == null) shared = new Mesh(); return shared; }
			set { shared = value; }
		}
	}

	public class Renderer : Component
	{
		static Material defaultMaterial;

		bool rendererEnabled = true;
		Material[] shared;

		public Renderer() { }

		public bool enabled { get { return rendererEnabled; } set { rendererEnabled = value; } }

		// A new renderer has the engine's default material.
		Material[] Shared
		{
			get
			{
				if (shared == null)
				{
					if (defaultMaterial == null) { defaultMaterial = new Material(Shader.Find("Standard")); defaultMaterial.name = "Default-Material"; }
					shared = new[] { defaultMaterial };
				}
				return shared;
			}
		}

		public Material sharedMaterial
		{
			get { Material[] m = Shared; return m.Length > 0 ? m[0] : null; }
			set { Material[] m = (Material[])Shared.Clone(); if (m.Length == 0) m = new Material[1]; m[0] = value; shared = m; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Shared.Clone(); }
			set { shared = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// Reading material(s) gives this renderer its own copies, named "<name> (Instance)", once.
		public Material material
		{
			get { Material[] m = Own(); return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { return (Material[])Own().Clone(); }
			set { sharedMaterials = value; }
		}

		Material[] Own()
		{
			Material[] m = Shared;
			for (int i = 0; i < m.Length; i++)
			{
				if (m[i] == null || m[i].instanceOf == this) continue;
				Material copy = new Material(m[i]);
				copy.name = m[i].name.EndsWith(" (Instance)") ? m[i].name : m[i].name + " (Instance)";
				copy.instanceOf = this;
				m[i] = copy;
			}
			return m;
		}

		// The mesh's box (a unit cube without one) placed by the transform.
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Mesh mesh = f != null ? f.sharedMesh : null;
				SkinnedMeshRenderer skin = this as SkinnedMeshRenderer;
				if (skin != null) mesh = skin.sharedMesh;
				Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
				Vector3 c = local.center, e = local.extents;
				Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		public MeshRenderer() { }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Mesh skinMesh;
		bool meshSet;

		public SkinnedMeshRenderer() { }

		// A placeholder skin has a blank mesh, so vertex counts are never zero.
		public Mesh sharedMesh
		{
			get { if (!meshSet) { skinMesh = new Mesh(); meshSet = true; } return skinMesh; }
			set { skinMesh = value; meshSet = true; }
		}
	}

	public class LineRenderer : Renderer
	{
		public LineRenderer() { }
	}

	public class Projector : Behaviour
	{
		Material projected;

		public Projector() { }

		public Material material { get { return projected; } set { projected = value; } }
	}

	public sealed class GUITexture : Behaviour
	{
		public GUITexture() { }

		// Where it is drawn: screen pixels, bottom-left origin.
		public Rect pixelInset { get; set; }
	}
}
