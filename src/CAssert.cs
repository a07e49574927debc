using UnityEngine;

internal static class CAssert
{
	/// <summary>
	/// A failed check is logged as an error and the game goes on.
	/// </summary>
	internal static void Check(bool Condition, string Message = null)
	{
		if (!Condition)
			Debug.LogError("Assert failed" + (string.IsNullOrEmpty(Message) ? "!" : ": " + Message));
	}
}
