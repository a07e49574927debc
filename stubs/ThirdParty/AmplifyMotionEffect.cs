// Stand-in for the Amplify Motion blur effect (no rendering here): MotionScale (also written under its obfuscated name vx) and the "supported" flag e.
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour
{
	public float MotionScale;
	public bool e = true;

	public float vx { get { return MotionScale; } set { MotionScale = value; } }
}
