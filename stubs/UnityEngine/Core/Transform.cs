// Stand-in for Unity's Transform (the engine is the game's host, not rebuilt here): the parent/child hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentValue;
		Vector3 localPositionValue;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

		internal Transform() { }

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return (object)parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = (object)parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = (object)parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		// Like the engine's, only exact without rotated, non-uniformly scaled parents.
		public Vector3 lossyScale
		{
			get { return (object)parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This stub only has a getter for forward, while Unity's Transform.forward can also be
		/// set, which rotates the transform.
		/// </summary>
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, position);
			return (object)parentValue == null ? p : parentValue.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if ((object)parentValue != null) position = parentValue.InverseTransformPoint(position);
			Vector3 p = Quaternion.Inverse(localRotationValue) * (position - localPositionValue);
			return new Vector3(Div(p.x, localScaleValue.x), Div(p.y, localScaleValue.y), Div(p.z, localScaleValue.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		// ---- hierarchy --------------------------------------------------------------------------

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent != null && parent.destroyed) parent = null;
			if ((object)parent == parentValue) return;
			for (Transform t = parent; (object)t != null; t = t.parentValue)
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("A transform cannot be parented to itself or its children.");
					return;
				}
			var before = gameObject.CaptureActivity();
			Vector3 worldPos = position, worldScale = lossyScale;
			Quaternion worldRot = rotation;
			Attach(parent);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				if ((object)parent == null) localScaleValue = worldScale;
				else
				{
					Vector3 ps = parent.lossyScale;
					localScaleValue = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
				}
			}
			GameObject.ApplyActivity(before);
		}

		// Moves this transform under another one keeping the local values.
		internal void Attach(Transform parent)
		{
			if ((object)parentValue != null) Loop.RemoveRef(parentValue.children, this);
			parentValue = parent;
			if ((object)parent != null) parent.children.Add(this);
		}

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
		/// throws a UnityException instead.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.parentValue != null) t = t.parentValue;
				return t;
			}
		}
	}
}
