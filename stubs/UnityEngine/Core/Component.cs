// Stand-in for Unity's Component and Behaviour (the engine is the game's host, not rebuilt here): the owner object, lookups forwarded to it, enabled with OnEnable/OnDisable.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		// The object a component is being made for (set while AddComponent runs the constructor).
		internal static GameObject s_Attaching;

		internal GameObject owner;

		public Component() { owner = s_Attaching; }

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner != null ? owner.transform : null; } }

		internal override string ReadName() { return owner != null ? owner.name : base.ReadName(); }

		internal override void WriteName(string value)
		{
			if (owner != null) owner.name = value;
			else base.WriteName(value);
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			owner.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				var mb = this as MonoBehaviour;
				if (mb != null && mb.awoken && !destroyed && owner != null && owner.inScene && owner.activeInHierarchy)
					mb.Send(value ? mb.Messages.OnEnable : mb.Messages.OnDisable);
			}
		}
	}
}
