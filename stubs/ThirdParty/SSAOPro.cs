// Stand-in for the SSAO Pro image effect (no rendering here): cvg is the obfuscated "supported" flag the settings menu reads.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
	public bool cvg = true;
}
