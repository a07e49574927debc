// Stand-in for Unity's Camera (the engine is the game's host, not rebuilt here): nothing is drawn; settings are kept and a plain perspective model maps world and screen.
using System;

namespace UnityEngine
{
	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	public class Camera : Behaviour
	{
		float fov = 60f, near = 0.3f, far = 1000f;
		int mask = -1;
		Color background = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		RenderingPath path = RenderingPath.UsePlayerSettings;
		Rect viewport = new Rect(0f, 0f, 1f, 1f);
		bool customProjection;
		Matrix4x4 projection;

		public Camera() { }

		public float fieldOfView { get { return fov; } set { fov = value; } }
		public float nearClipPlane { get { return near; } set { near = value; } }
		public float farClipPlane { get { return far; } set { far = value; } }
		public int cullingMask { get { return mask; } set { mask = value; } }
		public Color backgroundColor { get { return background; } set { background = value; } }
		public RenderingPath renderingPath { get { return path; } set { path = value; } }

		// Whatever path is asked for is taken to be supported.
		public RenderingPath actualRenderingPath
		{
			get { return path == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : path; }
		}

		public Rect pixelRect
		{
			get { return new Rect(viewport.x * Screen.width, viewport.y * Screen.height, viewport.width * Screen.width, viewport.height * Screen.height); }
			set { viewport = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		public Matrix4x4 projectionMatrix
		{
			get { return customProjection ? projection : Matrix4x4.Perspective(fov, aspect, near, far); }
			set { projection = value; customProjection = true; }
		}

		public void ResetProjectionMatrix() { customProjection = false; }

		// Camera space looks down -z, as in the engine.
		public Matrix4x4 cameraToWorldMatrix
		{
			get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, 1f)) * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)); }
		}

		public Matrix4x4 worldToCameraMatrix { get { return cameraToWorldMatrix.inverse; } }

		// Screen pixels from the bottom left; z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
			Matrix4x4 p = projectionMatrix;
			float x = p.m00 * v.x + p.m01 * v.y + p.m02 * v.z + p.m03;
			float y = p.m10 * v.x + p.m11 * v.y + p.m12 * v.z + p.m13;
			float w = p.m30 * v.x + p.m31 * v.y + p.m32 * v.z + p.m33;
			if (w == 0f) w = 1e-6f;
			Rect r = pixelRect;
			return new Vector3(r.x + (x / w + 1f) * 0.5f * r.width, r.y + (y / w + 1f) * 0.5f * r.height, -v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float nx = r.width > 0f ? (position.x - r.x) / r.width * 2f - 1f : 0f;
			float ny = r.height > 0f ? (position.y - r.y) / r.height * 2f - 1f : 0f;
			Vector3 v = projectionMatrix.inverse.MultiplyPoint(new Vector3(nx, ny, 0.5f));
			if (v.z == 0f) v.z = -1e-6f;
			v = v * (position.z / -v.z);
			return cameraToWorldMatrix.MultiplyPoint3x4(v);
		}

		// From the near plane, away from the camera.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(position.x, position.y, near));
			return new Ray(o, o - transform.position);
		}
	}
}
