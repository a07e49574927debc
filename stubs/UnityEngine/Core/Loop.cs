// Stand-in for Unity's player loop (the engine is the game's host, not rebuilt here): one frame at a time, driven by UnityEngine.StandIn.Host.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	internal static class Loop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		static bool s_InFrame;
		// Counts frames as they begin (coroutines resume at most once in each).
		internal static int s_FrameSerial;
		static string s_PendingLevel;
		static bool s_QuitRequested;

		// Game time as scripts see it now (the fixed-step time inside FixedUpdate).
		internal static double Now { get { return Time.s_InFixed ? Time.s_FixedTime : Time.s_Time; } }

		internal static void Frame()
		{
			if (s_InFrame) return;
			s_InFrame = true;
			s_FrameSerial++;
			if (Time.s_FrameCount == 0)
			{
				Time.s_UnscaledDeltaTime = Host.FrameTime;
				Time.s_DeltaTime = Math.Min(Host.FrameTime, Time.s_MaximumDeltaTime) * Time.s_TimeScale;
			}
			try
			{
				ProcessDestroys();
				Input.BeginFrame();
				RunStarts();

				// Whole fixed steps that fit in the scaled time so far.
				while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-7)
				{
					Time.s_FixedTime += Time.s_FixedDeltaTime;
					Time.s_InFixed = true;
					try
					{
						foreach (MonoBehaviour b in Running())
							b.Send(b.Messages.FixedUpdate);
						Physics.ApplyGravity();
						Physics.ProcessTriggers();
					}
					finally { Time.s_InFixed = false; }
				}

				RunStarts();
				foreach (MonoBehaviour b in Running())
					b.Send(b.Messages.Update);

				RunCoroutines();
				RunInvokes();

				foreach (MonoBehaviour b in Running())
					b.Send(b.Messages.LateUpdate);

				GUIDispatcher.Run(CallOnGUI);

				ProcessDestroys();
				if (s_PendingLevel != null)
				{
					string level = s_PendingLevel;
					s_PendingLevel = null;
					LoadLevelNow(level);
				}
				if (s_QuitRequested) QuitNow();
			}
			finally { s_InFrame = false; }

			float dt = Host.FrameTime;
			Time.s_UnscaledDeltaTime = dt;
			Time.s_Unscaled += dt;
			Time.s_DeltaTime = Math.Min(dt, Time.s_MaximumDeltaTime) * Time.s_TimeScale;
			Time.s_Time += Time.s_DeltaTime;
			Time.s_FrameCount++;
		}

		// Started scripts that are enabled on active objects, from a snapshot (scripts added meanwhile
		// wait for their Start); each is checked again just before its call.
		static IEnumerable<MonoBehaviour> Running()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && IsLive(b)) yield return b;
		}

		static bool IsLive(MonoBehaviour b)
		{
			return !b.destroyed && b.isEnabled && b.owner.activeInHierarchy;
		}

		static void RunStarts()
		{
			// Scripts added by a Start are started in the same pass.
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (!b.started && b.awoken && IsLive(b)) b.DoStart();
			}
		}

		static void CallOnGUI()
		{
			foreach (MonoBehaviour b in Running())
				b.Send(b.Messages.OnGUI);
		}

		// Each coroutine resumes at most once a frame; one waiting for another that ends in this
		// pass resumes in the same frame.
		static void RunCoroutines()
		{
			for (bool stepped = true; stepped;)
			{
				stepped = false;
				foreach (Coroutine co in coroutines.ToArray())
					if (!co.done && co.lastStep != s_FrameSerial && co.Ready)
					{
						co.Step();
						stepped = true;
					}
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || i.owner.destroyed || Now < i.due) continue;
				if (i.repeat && i.rate > 0f) i.due += i.rate;
				else i.cancelled = true;
				MessageTable.Invoke(i.owner, i.method, null);
			}
			invokes.RemoveAll(i => i.cancelled || i.owner.destroyed);
		}

		internal static void StopCoroutines(MonoBehaviour b)
		{
			foreach (Coroutine co in coroutines)
				if (ReferenceEquals(co.owner, b)) co.done = true;
		}

		internal static void CancelInvokes(MonoBehaviour b, string name)
		{
			foreach (Invocation i in invokes)
				if (ReferenceEquals(i.owner, b) && (name == null || i.name == name)) i.cancelled = true;
		}

		// ---- destruction ----------------------------------------------------------------------------

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Now + delay));
			if (!s_InFrame && delay <= 0f) ProcessDestroys();
		}

		static void ProcessDestroys()
		{
			while (true)
			{
				int i = s_DestroyQueue.FindIndex(kv => kv.Value <= Time.s_Time);
				if (i < 0) return;
				Object obj = s_DestroyQueue[i].Key;
				s_DestroyQueue.RemoveAt(i);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject) DestroyGameObject((GameObject)obj);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted; destroy the game object instead.");
			else if (obj is Component) DestroyComponent((Component)obj);
			else obj.destroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			var tree = new List<GameObject>();
			root.CollectTree(tree);
			foreach (GameObject g in tree)
				if (g.inScene && !g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
					{
						var mb = c as MonoBehaviour;
						if (mb != null && mb.awoken && mb.isEnabled && !mb.destroyed) mb.Send(mb.Messages.OnDisable);
					}
			foreach (GameObject g in tree)
				if (g.inScene)
					foreach (Component c in g.components.ToArray())
					{
						var mb = c as MonoBehaviour;
						if (mb != null && mb.awoken && !mb.destroyed) mb.Send(mb.Messages.OnDestroy);
					}
			if (!root.destroyed) root.transform.Attach(null);
			foreach (GameObject g in tree)
			{
				RemoveRef(objects, g);
				foreach (Component c in g.components) Forget(c);
				g.destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			var mb = c as MonoBehaviour;
			GameObject g = c.owner;
			if (mb != null && mb.awoken && g != null && g.inScene)
			{
				if (mb.isEnabled && g.activeInHierarchy) mb.Send(mb.Messages.OnDisable);
				if (!mb.destroyed) mb.Send(mb.Messages.OnDestroy);
			}
			if ((object)g != null) RemoveRef(g.components, c);
			Forget(c);
		}

		static void Forget(Component c)
		{
			var mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				RemoveRef(behaviours, mb);
				StopCoroutines(mb);
				CancelInvokes(mb, null);
			}
			c.destroyed = true;
		}

		// By reference: a destroyed object equals every other destroyed one.
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0) list.RemoveAt(i);
		}

		// ---- scenes, quit, reset ----------------------------------------------------------------------

		internal static void LoadLevel(string name)
		{
			if (s_InFrame) s_PendingLevel = name;
			else LoadLevelNow(name);
		}

		static void LoadLevelNow(string name)
		{
			Action build;
			if (name == null || !scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && (object)g.transform.parent == null && !g.keepOnLoad) DestroyGameObject(g);
			s_DestroyQueue.RemoveAll(kv => kv.Key.destroyed);
			Application.s_LoadedLevelName = name;
			build();
		}

		internal static void Quit()
		{
			if (s_InFrame) s_QuitRequested = true;
			else QuitNow();
		}

		static void QuitNow()
		{
			s_QuitRequested = false;
			if (Host.Quitting) return;
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed && b.awoken) b.Send(b.Messages.OnApplicationQuit);
			DestroyAll();
			Host.Quitting = true;
		}

		static void DestroyAll()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && (object)g.transform.parent == null) DestroyGameObject(g);
			s_DestroyQueue.Clear();
		}

		internal static void Reset()
		{
			DestroyAll();
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			s_PendingLevel = null;
			s_QuitRequested = false;
			Resources.s_Cache.Clear();
			Application.s_LoadedLevelName = "";
			Time.ResetAll();
		}
	}
}
