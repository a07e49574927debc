// Stand-in for Unity's Object (the engine is the game's host, not rebuilt here): identity, "destroyed equals null", Instantiate as a deep clone, Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;

		internal int id;
		internal bool destroyed;
		string objName = "";

		public Object() { id = ++s_NextId; }

		public string name
		{
			get { return ReadName(); }
			set { WriteName(value); }
		}

		internal virtual string ReadName() { return objName; }
		internal virtual void WriteName(string value) { objName = value ?? ""; }

		// Called on a fresh clone after its fields were copied (and remapped), before Awake.
		internal virtual void OnCloned() { }

		public int GetInstanceID() { return id; }

		public override int GetHashCode() { return id; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.destroyed;
			bool yNull = (object)y == null || y.destroyed;
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return exists != null; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- Instantiate ----------------------------------------------------------------------

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, true, position, rotation);
		}

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");

			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
			if (srcRoot == null)
			{
				// An asset (Material, Mesh, ...): a field-by-field copy with its own containers.
				Object copy = (Object)original.MemberwiseClone();
				copy.id = ++s_NextId;
				copy.destroyed = false;
				var noMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				foreach (FieldInfo f in FieldsOf(copy.GetType(), true))
					f.SetValue(copy, CopyValue(f.GetValue(original), noMap));
				copy.name = original.name + "(Clone)";
				copy.OnCloned();
				return copy;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<Component>();
			Transform srcTr = srcRoot.transform;
			GameObject root = CloneTree(srcRoot, null, map, pairs);
			root.name = srcRoot.name + "(Clone)";
			root.transform.localPosition = placed ? position : srcTr.position;
			root.transform.localRotation = placed ? rotation : srcTr.rotation;

			foreach (Component src in pairs)
			{
				var dst = (Component)map[src];
				// Every instance field below the engine's base classes is copied here, private and
				// non-serialized ones included, and plain class instances stay shared. Unity's
				// Instantiate copies only serialized fields, leaving the others at their initial
				// values, and gives nested serializable classes their own copy.
				foreach (FieldInfo f in FieldsOf(src.GetType(), false))
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				if (src is Behaviour) ((Behaviour)dst).isEnabled = ((Behaviour)src).isEnabled;
			}
			foreach (Component src in pairs) ((Component)map[src]).OnCloned();

			var all = new List<GameObject>();
			root.CollectTree(all);
			foreach (GameObject g in all) g.Register();
			foreach (GameObject g in all) g.WakeUp();

			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
		{
			var g = new GameObject(src.name, false);
			g.activeSelfValue = src.activeSelfValue;
			g.layer = src.layer;
			map[src] = g;
			Transform st = src.transform, dt = g.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			if (parent != null) dt.Attach(parent);
			foreach (Component c in src.components.ToArray())
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = g.CreateComponent(c.GetType());
				map[c] = cc;
				pairs.Add(c);
			}
			foreach (Transform child in st.children.ToArray())
				CloneTree(child.gameObject, dt, map, pairs);
			return g;
		}

		static readonly Dictionary<(Type, bool), FieldInfo[]> s_Fields = new Dictionary<(Type, bool), FieldInfo[]>();

		// Instance fields of the type and its bases; the engine's own base classes keep their
		// per-instance state (owner, lifecycle) unless this is a plain asset copy.
		static FieldInfo[] FieldsOf(Type type, bool asset)
		{
			FieldInfo[] fields;
			if (s_Fields.TryGetValue((type, asset), out fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
					continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!asset || IsContainer(f.FieldType)) list.Add(f);
			}
			fields = list.ToArray();
			s_Fields[(type, asset)] = fields;
			return fields;
		}

		static bool IsContainer(Type t)
		{
			return t.IsArray || typeof(IList).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t == typeof(object);
		}

		// References into the cloned hierarchy point to the clones; arrays, lists and dictionaries
		// get their own copy; everything else is shared.
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object && map.TryGetValue(v, out mapped)) return mapped;
			Type t = v.GetType();
			if (t.IsArray)
			{
				var a = (Array)((Array)v).Clone();
				if (a.Rank == 1 && !t.GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var dst = (IList)Activator.CreateInstance(t, src.Count);
				foreach (object e in src) dst.Add(CopyValue(e, map));
				return dst;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				return Activator.CreateInstance(t, v);
			return v;
		}

		// ---- Destroy ----------------------------------------------------------------------------

		public static void Destroy(Object obj, float t = 0f)
		{
			if ((object)obj == null || obj.destroyed) return;
			Loop.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject;
			if (g == null && target is Component) g = ((Component)target).gameObject;
			// This stub marks the root of any object passed in. Unity acts only on root objects or
			// components on them, and logs a warning and does nothing for the rest.
			if (g != null) g.transform.root.gameObject.keepOnLoad = true;
		}

		// Components on live scene objects that are active in the hierarchy (objects made while
		// this runs are included; removals only happen in the loop's destroy steps).
		internal static IEnumerable<T> FindAllLive<T>() where T : Component
		{
			List<GameObject> objects = Loop.objects;
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject g = objects[i];
				if (g.destroyed || !g.activeInHierarchy) continue;
				List<Component> list = g.components;
				for (int k = 0; k < list.Count; k++)
				{
					Component c = list[k];
					if (!c.destroyed && c is T) yield return (T)c;
				}
			}
		}
	}
}
