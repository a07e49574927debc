using UnityEngine;

/// <summary>
/// Public fields serialize, so scene-editor values override these initializers.
/// </summary>
public class CExploding : MonoBehaviour {

	public float	A;
	public float	a=0.05f;
	public float	B=0.35f;
	public bool		agu=true;
}
