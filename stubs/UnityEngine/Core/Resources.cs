// Stand-in for Unity's Resources (the engine is the game's host, not rebuilt here): no art exists, so a load gives a blank placeholder of the asked type named after the path's last part, or a prefab the host built (Host.RegisterPrefab).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		// Non-zero while a prefab placeholder is made: such objects stay out of the scene.
		internal static int s_LoadingPrefab;
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		// Prefab builders the host registered, by path, in registration order.
		internal static readonly List<KeyValuePair<string, Action<GameObject>>> s_Prefabs = new List<KeyValuePair<string, Action<GameObject>>>();

		Resources() { }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// The same path and type give the same placeholder each time, as an asset would be.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance == typeof(Object) ? (Builder(path) != null ? typeof(GameObject) : Guess(path)) : systemTypeInstance;
			string key = type.FullName + "|" + path;
			Object obj;
			if (s_Cache.TryGetValue(key, out obj) && obj != null) return obj;
			obj = Make(path, type);
			if (obj != null) s_Cache[key] = obj;
			return obj;
		}

		// A folder of assets: the prefabs registered in it, else one placeholder.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new List<Object>();
			string folder = path.TrimEnd('/') + "/";
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
				foreach (var kv in s_Prefabs)
					if (kv.Key.StartsWith(folder, StringComparison.Ordinal) && kv.Key.IndexOf('/', folder.Length) < 0)
						found.Add(Load(kv.Key, typeof(GameObject)));
			if (found.Count > 0) return found.ToArray();
			Object obj = Load(path, systemTypeInstance);
			return obj != null ? new[] { obj } : new Object[0];
		}

		static Action<GameObject> Builder(string path)
		{
			foreach (var kv in s_Prefabs)
				if (kv.Key == path) return kv.Value;
			return null;
		}

		internal static void RegisterPrefab(string path, Action<GameObject> build)
		{
			s_Prefabs.RemoveAll(kv => kv.Key == path);
			s_Prefabs.Add(new KeyValuePair<string, Action<GameObject>>(path, build));
			s_Cache.Remove(typeof(GameObject).FullName + "|" + path);
		}

		// What an untyped load finds, by the top folder the game keeps each kind in.
		static Type Guess(string path)
		{
			int slash = path.IndexOf('/');
			switch (slash < 0 ? path : path.Substring(0, slash))
			{
				case "Materials": return typeof(Material);
				case "Sounds":
				case "Music": return typeof(AudioClip);
				case "Gui":
				case "Textures": return typeof(Texture2D);
				default: return typeof(GameObject);
			}
		}

		static Object Make(string path, Type type)
		{
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (typeof(Component).IsAssignableFrom(type))
			{
				// A component asked for is the one on the prefab of that path.
				var owner = (GameObject)Load(path, typeof(GameObject));
				return owner.GetComponent(type) ?? (type == typeof(Transform) ? null : owner.AddComponent(type));
			}
			if (type == typeof(GameObject))
			{
				GameObject prefab;
				s_LoadingPrefab++;
				try
				{
					prefab = new GameObject(name);
					Action<GameObject> build = Builder(path);
					if (build != null) build(prefab);
				}
				finally { s_LoadingPrefab--; }
				return prefab;
			}
			var obj = (Object)Activator.CreateInstance(type, true);
			obj.name = name;
			return obj;
		}
	}
}
