// Stand-in for the Amplify Motion blur effect (no rendering here): MotionScale and the "supported" flag e.
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour
{
	public float MotionScale;
	public bool e = true;
}
