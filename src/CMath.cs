using System;
using UnityEngine;

/// <summary>
/// Float helpers that compare with a small tolerance, so values that differ only by rounding
/// count as equal.
/// </summary>
internal static class CMath
{
	internal const float c_Epsilon = 0.0001f;

	internal static bool IsZero(float Value)				{ return Math.Abs(Value) < c_Epsilon; }
	internal static bool Same(float A, float B)			{ return Math.Abs(A - B) < c_Epsilon; }
	internal static bool Bigger(float A, float B)			{ return A > B + c_Epsilon; }
	internal static bool GreaterOrEqual(float A, float B)	{ return A > B - c_Epsilon; }
	internal static bool LowerOrEqual(float A, float B)	{ return A < B + c_Epsilon; }
	internal static float Squarred(float Value)			{ return Value * Value; }
	internal static double Max(double A, double B)			{ return A > B ? A : B; }

	/// <summary>
	/// Not clamped: a factor above 1 goes past To.
	/// </summary>
	internal static Vector3 Lerp(Vector3 From, Vector3 To, float Factor)
	{
		return From + (To - From) * Factor;
	}
}
