// Stand-in for Unity's MonoBehaviour and its coroutines (the engine is the game's host, not rebuilt here): messages found by name, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		MessageTable messages;

		public MonoBehaviour() { }

		internal MessageTable Messages { get { return messages ?? (messages = MessageTable.For(GetType())); } }

		internal void DoAwake()
		{
			awoken = true;
			Send(Messages.Awake);
		}

		internal void DoStart()
		{
			started = true;
			MethodInfo m = Messages.Start;
			if (m == null) return;
			var routine = MessageTable.Invoke(this, m, null) as IEnumerator;
			if (routine != null) StartCoroutine(routine);
		}

		internal void Send(MethodInfo m)
		{
			if (m != null) MessageTable.Invoke(this, m, null);
		}

		// ---- coroutines -------------------------------------------------------------------------

		// Runs the routine at once up to its first yield; the loop resumes it after Update.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner == null || destroyed || !owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			Loop.coroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
		}

		// ---- Invoke -----------------------------------------------------------------------------

		public void Invoke(string methodName, float time) { AddInvoke(methodName, time, 0f, false); }

		void AddInvoke(string methodName, float time, float rate, bool repeat)
		{
			MethodInfo m = MessageTable.Find(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			Loop.invokes.Add(new Invocation { owner = this, name = methodName, method = m, due = Loop.Now + time, rate = rate, repeat = repeat });
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		object wait;
		double resumeAt;
		internal bool done;
		internal int lastStep = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready
		{
			get
			{
				if (wait == null) return true;
				if (wait is WaitForSeconds) return Loop.Now >= resumeAt;
				if (wait is Coroutine) return ((Coroutine)wait).done;
				if (wait is WWW) return ((WWW)wait).isDone;
				// In this stub, any other yielded value, WaitForFixedUpdate and WaitForEndOfFrame
				// included, resumes like null after the next Update. Unity resumes those two after
				// the fixed step and at the end of the frame.
				return true;
			}
		}

		internal void Step()
		{
			lastStep = Loop.s_FrameSerial;
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e)
			{
				Debug.LogExceptionInternal(e);
				more = false;
			}
			if (!more || done)
			{
				done = true;
				return;
			}
			wait = routine.Current;
			if (wait is WaitForSeconds) resumeAt = Loop.Now + ((WaitForSeconds)wait).seconds;
			else if (wait is IEnumerator) wait = owner.StartCoroutine((IEnumerator)wait);
		}
	}

	internal sealed class Invocation
	{
		internal MonoBehaviour owner;
		internal string name;
		internal MethodInfo method;
		internal double due;
		internal float rate;
		internal bool repeat;
		internal bool cancelled;
	}

	// The engine messages a script class implements, found once per class by name (any access,
	// declared anywhere in its class chain).
	internal sealed class MessageTable
	{
		internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;

		static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MessageTable For(Type type)
		{
			MessageTable t;
			if (s_Tables.TryGetValue(type, out t)) return t;
			t = new MessageTable
			{
				Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
				FixedUpdate = Find(type, "FixedUpdate"), Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"),
				OnGUI = Find(type, "OnGUI"), OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"),
				OnApplicationQuit = Find(type, "OnApplicationQuit"),
			};
			s_Tables[type] = t;
			return t;
		}

		// A parameterless instance method of a script class.
		internal static MethodInfo Find(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		// A method with one parameter that accepts the value, else one with none.
		internal static MethodInfo FindWithArg(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = m;
					if (ps.Length != 1) continue;
					Type pt = ps[0].ParameterType;
					if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value)) return m;
				}
				if (none != null) return none;
			}
			return null;
		}

		// Calls a script method; an exception is logged and the loop goes on, as in the engine.
		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e)
			{
				Debug.LogExceptionInternal(e);
				return null;
			}
		}
	}
}
