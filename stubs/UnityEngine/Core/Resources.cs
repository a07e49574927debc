// Stand-in for Unity's Resources (the engine is the game's host, not rebuilt here): no art exists, so every load gives a blank placeholder of the asked type, named after the path's last part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		// Non-zero while a prefab placeholder is made: such objects stay out of the scene.
		internal static int s_LoadingPrefab;
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		Resources() { }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// The same path and type give the same placeholder each time, as an asset would be.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance == typeof(Object) ? Guess(path) : systemTypeInstance;
			string key = type.FullName + "|" + path;
			Object obj;
			if (s_Cache.TryGetValue(key, out obj) && obj != null) return obj;
			obj = Make(path, type);
			if (obj != null) s_Cache[key] = obj;
			return obj;
		}

		// A folder of assets: one placeholder.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			Object obj = Load(path, systemTypeInstance);
			return obj != null ? new[] { obj } : new Object[0];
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
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab;
				s_LoadingPrefab++;
				try { prefab = new GameObject(name); }
				finally { s_LoadingPrefab--; }
				if (type == typeof(GameObject)) return prefab;
				return type == typeof(Transform) ? prefab.transform : prefab.AddComponent(type);
			}
			var obj = (Object)Activator.CreateInstance(type, true);
			obj.name = name;
			return obj;
		}
	}
}
