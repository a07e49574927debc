using System;
using UnityEngine;

/// <summary>
/// Controller of a camera: gamma and ambient light; orbiting (the camera turns with the mouse
/// around a centre, at the distance B: the editor's look around a cell and the game's free look,
/// with B 0, and the editor's item preview). The scene's main camera is placed by CGame or
/// CMapEditor when it does not orbit; a camera without a CGame (the editor's preview, drawn
/// offscreen into the panel) always looks at its centre.
/// </summary>
class CCamera : MonoBehaviour
{
	// Orbiting mode.
	internal enum q : int
	{
		B = 2,
	}

	// Orbiting.
	internal bool acd;
	internal q acl;
	// Level the orbiting camera is in.
	internal int acm;
	// Orbit angles (pan and tilt), in degrees.
	internal float angle_p;
	internal float angle_t;
	// Distance from the orbit's centre.
	internal float B;
	// Mouse look speed: degrees per unit of the mouse axes.
	internal float b = 5f;

	Vector3 m_Center;
	Vector3 m_SavedPos;
	Quaternion m_SavedRot;
	bool m_Offscreen;

	// The ambient light for the Ambient option (1 normal; the editor's boost is 6).
	internal static Color GetAmbientColor(float Ambient)
	{
		float Level = 0.1f * Ambient;
		return new Color(Level, Level, Level, 1f);
	}

	// The party light's intensity for the Ambient option.
	internal static float GetLightIntensity(float Ambient)
	{
		return 0.5f * Ambient;
	}

	// Also run again when the editor takes over the game's scene (CMapEditor.StartFromGame).
	internal void Start()
	{
		acd = false;
		m_Offscreen = GetComponent<CGame>() == null;
		CTooIni Ini = CGame.ajn;
		SetGamma(Ini.GetFloat("Video", "Gamma", 1f), Ini.GetFloat("Video", "Brightness", 1f), Ini.GetFloat("Video", "Contrast", 1f), Ini.GetFloat("Video", "Ambient", 1f));
	}

	// Gamma goes to the camera's gamma correction (if it has one), Ambient to the ambient light;
	// brightness and contrast have no setting of their own.
	internal void SetGamma(float Gamma, float Brightness, float Contrast, float Ambient)
	{
		CGammaCorrection Correction = GetComponent<CGammaCorrection>();
		if (Correction != null) {
			Correction.Set(Gamma);
		}
		RenderSettings.ambientLight = GetAmbientColor(Ambient);
	}

	// Orbits around Center raised by p1, from the camera's present angles; the party's level is
	// the one shown.
	internal void StartOrbiting(Vector3 Center, float p1)
	{
		if (!acd) {
			m_SavedPos = transform.position;
			m_SavedRot = transform.rotation;
		}
		acd = true;
		m_Center = Center + Vector3.up * p1;
		Vector3 Angles = transform.rotation.eulerAngles;
		angle_p = Angles.y;
		angle_t = Angles.x > 180f ? Angles.x - 360f : Angles.x;
		acm = CGame.Get().ako.aso.bej;
	}

	// Back where the camera was when the orbit started.
	internal void StopOrbiting()
	{
		if (!acd) {
			return;
		}
		acd = false;
		if (!m_Offscreen) {
			transform.position = m_SavedPos;
			transform.rotation = m_SavedRot;
		}
	}

	void LateUpdate()
	{
		if (acd) {
			float Speed = b * CInput.awt;
			angle_p += Input.GetAxis("Mouse X") * Speed;
			angle_t = Mathf.Clamp(angle_t + Input.GetAxis("Mouse Y") * Speed * (CInput.d ? 1f : -1f), -85f, 85f);
		}
		if (acd || m_Offscreen) {
			Quaternion Rotation = Quaternion.Euler(angle_t, angle_p, 0f);
			transform.rotation = Rotation;
			transform.position = m_Center - Rotation * Vector3.forward * B;
		}
	}
}
