// Stand-in for the Frost screen effect (no rendering here): holds the three obfuscated floats the pause screen writes (frost amount and wobble).
using UnityEngine;

public class FrostEffect : MonoBehaviour
{
	public float a;
	public float c;
	public float C;
}
