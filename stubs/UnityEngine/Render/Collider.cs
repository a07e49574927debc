// Stand-in for Unity's colliders and Rigidbody (the engine is the game's host, not rebuilt here): shapes from the transform; bodies only fall (Physics.ApplyGravity).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool colliderEnabled = true;
		bool trigger;

		public Collider() { }

		public bool enabled { get { return colliderEnabled; } set { colliderEnabled = value; } }
		public bool isTrigger { get { return trigger; } set { trigger = value; } }

		// The Rigidbody on this object or the nearest parent, as the engine attaches it.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// World axis-aligned box around the shape; as in the engine, empty when the collider is off or its object inactive.
		public Bounds bounds { get { return colliderEnabled && gameObject.activeInHierarchy ? WorldBounds() : new Bounds(); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float dist;
			Vector3 normal, point;
			if (!Cast(ray.origin, ray.direction, 0f, out dist, out point, out normal) || dist > maxDistance) return false;
			hitInfo = new RaycastHit(point, normal, dist, this);
			return true;
		}

		// A plain Collider is taken as the unit box of its transform.
		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal virtual Vector3 LocalSize { get { return new Vector3(1f, 1f, 1f); } }

		internal Matrix4x4 LocalToWorld { get { return Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale); } }

		internal virtual Bounds WorldBounds()
		{
			Matrix4x4 m = LocalToWorld;
			Vector3 c = LocalCenter, e = LocalSize * 0.5f;
			Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
			return b;
		}

		// Ray (or a sphere of the given radius swept along it) against the oriented box, in world
		// distances along the normalised direction. An origin inside the shape does not hit.
		internal virtual bool Cast(Vector3 origin, Vector3 dir, float radius, out float dist, out Vector3 point, out Vector3 normal)
		{
			dist = 0f; point = Vector3.zero; normal = Vector3.zero;
			Vector3 s = transform.lossyScale;
			if (s.x == 0f || s.y == 0f || s.z == 0f) return false;
			Matrix4x4 inv = LocalToWorld.inverse;
			Vector3 lo = inv.MultiplyPoint3x4(origin), ld = inv.MultiplyVector(dir);
			Vector3 c = LocalCenter, e = LocalSize * 0.5f;
			float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float half = Math.Abs(e[i]) + radius / Math.Abs(s[i]);
				float lo_i = c[i] - half, hi_i = c[i] + half;
				if (Math.Abs(ld[i]) < 1e-9f)
				{
					if (lo[i] < lo_i || lo[i] > hi_i) return false;
					continue;
				}
				float t1 = (lo_i - lo[i]) / ld[i], t2 = (hi_i - lo[i]) / ld[i];
				float faceSign = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; faceSign = 1f; }
				if (t1 > tEnter) { tEnter = t1; axis = i; sign = faceSign; }
				if (t2 < tExit) tExit = t2;
				if (tEnter > tExit) return false;
			}
			if (axis < 0 || tEnter < 0f) return false;
			Vector3 ln = Vector3.zero;
			ln[axis] = sign;
			normal = (transform.rotation * ln).normalized;
			dist = tEnter;
			point = origin + dir * tEnter - normal * radius;
			return true;
		}

		// Whether two shapes touch, for the trigger and collision messages (boxes by their world
		// boxes, spheres by their centres).
		internal static bool Overlap(Collider a, Bounds ab, Collider b, Bounds bb)
		{
			if (!ab.Intersects(bb)) return false;
			SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
			if (sa != null && sb != null)
			{
				float r = sa.WorldRadius + sb.WorldRadius;
				return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r;
			}
			if (sa != null) return bb.SqrDistance(sa.WorldCenter) <= sa.WorldRadius * sa.WorldRadius;
			if (sb != null) return ab.SqrDistance(sb.WorldCenter) <= sb.WorldRadius * sb.WorldRadius;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 boxCenter = Vector3.zero;
		Vector3 boxSize = new Vector3(1f, 1f, 1f);

		public BoxCollider() { }

		public Vector3 center { get { return boxCenter; } set { boxCenter = value; } }
		public Vector3 size { get { return boxSize; } set { boxSize = value; } }

		internal override Vector3 LocalCenter { get { return boxCenter; } }
		internal override Vector3 LocalSize { get { return boxSize; } }
	}

	public class SphereCollider : Collider
	{
		Vector3 sphereCenter = Vector3.zero;
		float sphereRadius = 0.5f;

		public SphereCollider() { }

		public float radius { get { return sphereRadius; } set { sphereRadius = value; } }

		internal Vector3 WorldCenter { get { return LocalToWorld.MultiplyPoint3x4(sphereCenter); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return Math.Abs(sphereRadius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal override Bounds WorldBounds()
		{
			float r = WorldRadius;
			return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
		}

		internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float dist, out Vector3 point, out Vector3 normal)
		{
			dist = 0f; point = Vector3.zero; normal = Vector3.zero;
			Vector3 c = WorldCenter;
			float r = WorldRadius, big = r + radius;
			Vector3 oc = origin - c;
			float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - big * big;
			if (cc < 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) return false;
			normal = (origin + dir * t - c).normalized;
			dist = t;
			point = c + normal * r;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		Vector3 linearVelocity, spin;
		bool kinematic, gravity = true;

		public Rigidbody() { }

		// The body is where its transform is: only gravity moves it (Physics.ApplyGravity); other velocities are only stored.
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public Vector3 velocity { get { return linearVelocity; } set { linearVelocity = value; } }
		public Vector3 angularVelocity { get { return spin; } set { spin = value; } }
		public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
		public bool useGravity { get { return gravity; } set { gravity = value; } }

		// A body with no motion is at rest, as the engine's would be once settled.
		public bool IsSleeping() { return linearVelocity == Vector3.zero && spin == Vector3.zero; }
	}
}
