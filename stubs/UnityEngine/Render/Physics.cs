// Stand-in for Unity's physics queries and messages (the engine is the game's host, not rebuilt here): worked out from the colliders in the scene; the only simulation is bodies falling onto what is below them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct RaycastHit
	{
		Vector3 hitPoint, hitNormal;
		float hitDistance;
		Collider hitCollider;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
		{
			hitPoint = point; hitNormal = normal; hitDistance = distance; hitCollider = collider;
		}

		public Vector3 point { get { return hitPoint; } }
		public Vector3 normal { get { return hitNormal; } }
		public Collider collider { get { return hitCollider; } }
	}

	public struct ContactPoint
	{
		Vector3 contactPoint, contactNormal;

		internal ContactPoint(Vector3 point, Vector3 normal) { contactPoint = point; contactNormal = normal; }

		public Vector3 point { get { return contactPoint; } }
	}

	public class Collision
	{
		Collider other;
		ContactPoint[] points;
		Vector3 velocity;

		internal Collision(Collider other, ContactPoint[] points, Vector3 relativeVelocity)
		{
			this.other = other; this.points = points; velocity = relativeVelocity;
		}

		public ContactPoint[] contacts { get { return points; } }
		public Vector3 relativeVelocity { get { return velocity; } }
	}

	public class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		// ---- Queries ----------------------------------------------------------------------------
		// Triggers are hit too (queriesHitTriggers is on by default); nearest hit first.

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask);
		}

		static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude == 0f) return false;
			Vector3 dir = direction.normalized;
			bool found = false;
			float best = maxDistance;
			foreach (Collider c in Object.FindAllLive<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float dist;
				Vector3 point, normal;
				if (!c.Cast(origin, dir, radius, out dist, out point, out normal) || dist > best) continue;
				if (found && dist == best) continue;
				best = dist;
				hitInfo = new RaycastHit(point, normal, dist, c);
				found = true;
			}
			return found;
		}

		// ---- Gravity ---------------------------------------------------------------------------

		const float Gravity = 9.81f;

		// Called each fixed step before the messages: a body with gravity on and not kinematic falls
		// (its velocity gains gravity) until the bottom of its solid colliders rests on the top of the
		// highest solid collider below their middle; resting, it stops.
		internal static void ApplyGravity()
		{
			List<Collider> live = null;
			foreach (Rigidbody body in Object.FindAllLive<Rigidbody>())
			{
				if (!body.useGravity || body.isKinematic) continue;
				if (live == null)
				{
					live = new List<Collider>();
					foreach (Collider c in Object.FindAllLive<Collider>())
						if (c.enabled && !c.isTrigger) live.Add(c);
				}
				bool found = false;
				Bounds box = new Bounds();
				foreach (Collider c in live)
					if (c.attachedRigidbody == body)
					{
						Bounds b = c.WorldBounds();
						if (found) { box.Encapsulate(b.min); box.Encapsulate(b.max); } else box = b;
						found = true;
					}
				if (!found) continue;
				float top = float.NegativeInfinity;
				foreach (Collider c in live)
				{
					if (c.attachedRigidbody == body) continue;
					Bounds b = c.WorldBounds();
					if (b.max.y <= box.center.y && b.max.y > top && box.min.x < b.max.x && box.max.x > b.min.x && box.min.z < b.max.z && box.max.z > b.min.z)
						top = b.max.y;
				}
				Vector3 v = body.velocity;
				v.y -= Gravity * Time.fixedDeltaTime;
				float y = box.min.y + v.y * Time.fixedDeltaTime;
				if (y <= top) { y = top; v = Vector3.zero; }
				body.velocity = v;
				body.position += new Vector3(0f, y - box.min.y, 0f);
			}
		}

		// ---- Trigger and collision messages -----------------------------------------------------

		struct Pair
		{
			public Collider a, b;
			public bool trigger;
			public Pair(Collider a, Collider b, bool trigger) { this.a = a; this.b = b; this.trigger = trigger; }
		}

		sealed class PairComparer : IEqualityComparer<Pair>
		{
			public bool Equals(Pair x, Pair y)
			{
				return (ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b)) || (ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a));
			}
			public int GetHashCode(Pair p) { return RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b); }
		}

		static List<Pair> s_Touching = new List<Pair>();

		// Called after each fixed step: every pair of enabled colliders whose shapes touch, where at
		// least one has a Rigidbody (as the engine requires), gets OnTriggerEnter/Stay/Exit when one
		// of them is a trigger, and OnCollisionEnter otherwise (with a moving body). A pair that ends
		// because an object was destroyed or switched off gets no Exit, as in the engine.
		internal static void ProcessTriggers()
		{
			var live = new List<Collider>();
			foreach (Collider c in Object.FindAllLive<Collider>())
				if (c.enabled) live.Add(c);
			var boxes = new Bounds[live.Count];
			var bodies = new Rigidbody[live.Count];
			for (int i = 0; i < live.Count; i++) { boxes[i] = live[i].WorldBounds(); bodies[i] = live[i].attachedRigidbody; }

			var withBody = new List<int>();
			for (int i = 0; i < live.Count; i++) if (bodies[i] != null) withBody.Add(i);

			var now = new List<Pair>();
			for (int i = 0; i < live.Count; i++)
				for (int k = 0, count = bodies[i] != null ? live.Count : withBody.Count; k < count; k++)
				{
					int j = bodies[i] != null ? k : withBody[k];
					if (j <= i) continue;
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra != null && (object)ra == (object)rb) continue;
					bool trigger = live[i].isTrigger || live[j].isTrigger;
					if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
					if (Collider.Overlap(live[i], boxes[i], live[j], boxes[j])) now.Add(new Pair(live[i], live[j], trigger));
				}

			var comparer = new PairComparer();
			var before = new HashSet<Pair>(s_Touching, comparer);
			var current = new HashSet<Pair>(now, comparer);
			var liveSet = new HashSet<Collider>(live);
			List<Pair> previous = s_Touching;
			s_Touching = now;

			foreach (Pair p in now)
			{
				if (!Alive(p)) continue;
				bool stay = before.Contains(p);
				if (p.trigger)
				{
					string message = stay ? "OnTriggerStay" : "OnTriggerEnter";
					Send(p.a, message, p.b);
					if (Alive(p)) Send(p.b, message, p.a);
				}
				else if (!stay)
				{
					Send(p.a, "OnCollisionEnter", MakeCollision(p.a, p.b));
					if (Alive(p)) Send(p.b, "OnCollisionEnter", MakeCollision(p.b, p.a));
				}
			}
			foreach (Pair p in previous)
			{
				if (!p.trigger || current.Contains(p)) continue;
				if (!liveSet.Contains(p.a) || !liveSet.Contains(p.b) || !Alive(p)) continue;
				Send(p.a, "OnTriggerExit", p.b);
				if (Alive(p)) Send(p.b, "OnTriggerExit", p.a);
			}
		}

		static bool Alive(Pair p) { return p.a != null && p.b != null; }

		// The collider's own object hears it, and so does the object of the Rigidbody it belongs to.
		static void Send(Collider to, string message, object arg)
		{
			GameObject g = to.gameObject;
			g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = to.attachedRigidbody;
			if (rb != null && to != null && rb.gameObject != g) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			Bounds a = self.bounds, b = other.bounds;
			Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max);
			Vector3 normal = (a.center - b.center).normalized;
			Rigidbody ra = self.attachedRigidbody, rb = other.attachedRigidbody;
			Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
			return new Collision(other, new[] { new ContactPoint((lo + hi) * 0.5f, normal) }, va - vb);
		}
	}
}
