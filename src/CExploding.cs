using UnityEngine;

/// <summary>
/// Public fields serialize, so scene-editor values override these initializers.
/// </summary>
public class CExploding : MonoBehaviour {

	public float	A;
	public float	a=0.05f;
	public float	B=0.35f;
	public bool		agu=true;

	// The names CProjectile.Explode reads them by.
	internal float OverrideLifetime { get { return A; } }	// seconds before the exploded projectile is deleted (0: at once)
	internal bool RemoveMesh { get { return agu; } }
}
