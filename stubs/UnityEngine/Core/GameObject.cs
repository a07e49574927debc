// Stand-in for Unity's GameObject (the engine is the game's host, not rebuilt here): components, activation with OnEnable/OnDisable, lookup, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool inScene;		// takes part in the player loop (prefab placeholders do not)
		internal bool keepOnLoad;	// DontDestroyOnLoad
		readonly Transform transformValue;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, Resources.s_LoadingPrefab == 0) { }

		internal GameObject(string name, bool register)
		{
			this.name = name;
			transformValue = (Transform)CreateComponent(typeof(Transform));
			if (register) Register();
		}

		public Transform transform { get { return transformValue; } }

		/// <summary>
		/// Any int is kept as the layer in this stub, unlike Unity, which accepts only layers 0 to
		/// 31 and logs an error for any other value.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformValue; (object)t != null; t = t.parent)
					if (!t.gameObject.activeSelfValue) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			var before = CaptureActivity();
			activeSelfValue = value;
			ApplyActivity(before);
		}

		// ---- components -----------------------------------------------------------------------

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);

			Component c = CreateComponent(componentType);
			var mb = c as MonoBehaviour;
			if (mb != null && inScene)
			{
				Loop.behaviours.Add(mb);
				if (activeInHierarchy)
				{
					mb.DoAwake();
					if (mb.isEnabled && !mb.destroyed && activeInHierarchy) mb.Send(mb.Messages.OnEnable);
				}
			}
			return c;
		}

		// Makes and attaches a component; no messages.
		internal Component CreateComponent(Type type)
		{
			GameObject saved = Component.s_Attaching;
			Component.s_Attaching = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { Component.s_Attaching = saved; }
			c.owner = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(transformValue, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
		{
			GameObject g = t.gameObject;
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.components)
				if (c is T) list.Add((T)(object)c);
			foreach (Transform child in t.children)
				CollectInChildren(child, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transformValue; (object)t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		// ---- messages ---------------------------------------------------------------------------

		// Calls the named method (any access, declared anywhere in the class chain, with no
		// parameter or one that takes the value) on every script of this object.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (destroyed || !activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = MessageTable.FindWithArg(mb.GetType(), methodName, value);
				if (m == null) continue;
				received = true;
				MessageTable.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var g = new GameObject(type.ToString());
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			// In this stub every shape but a sphere gets a BoxCollider, and the MeshFilter gets no
			// mesh. Unity instead gives a capsule or cylinder a CapsuleCollider and a plane or
			// quad a MeshCollider, and fills in the primitive's mesh.
			if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
			else g.AddComponent<BoxCollider>();
			return g;
		}

		// ---- life cycle -------------------------------------------------------------------------

		// Pre-order: this object, then its children.
		internal void CollectTree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in transformValue.children)
				child.gameObject.CollectTree(list);
		}

		internal void Register()
		{
			if (inScene) return;
			inScene = true;
			Loop.objects.Add(this);
			foreach (Component c in components)
				if (c is MonoBehaviour) Loop.behaviours.Add((MonoBehaviour)c);
		}

		// Awake (once) and OnEnable for the scripts of an object that has become active.
		internal void WakeUp()
		{
			if (!inScene || destroyed || !activeInHierarchy) return;
			foreach (Component c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (!mb.awoken) mb.DoAwake();
				if (mb.isEnabled && !mb.destroyed && activeInHierarchy) mb.Send(mb.Messages.OnEnable);
			}
		}

		internal void GoToSleep()
		{
			foreach (Component c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !mb.awoken) continue;
				Loop.StopCoroutines(mb);
				if (mb.isEnabled) mb.Send(mb.Messages.OnDisable);
			}
		}

		internal List<KeyValuePair<GameObject, bool>> CaptureActivity()
		{
			var list = new List<GameObject>();
			CollectTree(list);
			var result = new List<KeyValuePair<GameObject, bool>>(list.Count);
			foreach (GameObject g in list) result.Add(new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy));
			return result;
		}

		internal static void ApplyActivity(List<KeyValuePair<GameObject, bool>> before)
		{
			foreach (var kv in before)
			{
				GameObject g = kv.Key;
				if (!g.inScene || g.destroyed) continue;
				bool now = g.activeInHierarchy;
				if (now && !kv.Value) g.WakeUp();
				else if (!now && kv.Value) g.GoToSleep();
			}
		}
	}
}
