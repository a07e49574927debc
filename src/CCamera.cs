using System;
using UnityEngine;

/// <summary>
/// Controller of a camera: the party view, orbiting around a point (editor preview, free look),
/// gamma and ambient light.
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
	internal float B;
	// Mouse look speed.
	internal float b;

	internal static Color GetAmbientColor(float Ambient)
	{
		throw new NotImplementedException();
	}

	internal static float GetLightIntensity(float Ambient)
	{
		throw new NotImplementedException();
	}

	internal void Start()
	{
		throw new NotImplementedException();
	}

	internal void SetGamma(float Gamma, float Brightness, float Contrast, float Ambient)
	{
		throw new NotImplementedException();
	}

	internal void StartOrbiting(Vector3 Center, float p1)
	{
		throw new NotImplementedException();
	}

	internal void StopOrbiting()
	{
		throw new NotImplementedException();
	}
}
