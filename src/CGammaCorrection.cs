/*
 * Runs each rendered camera frame through a gamma-correction material, which is loaded once and
 * shared by all instances.
 */
using UnityEngine;

// This script has to be attatch to the (main) camera
public class CGammaCorrection : MonoBehaviour {
	static Material gMaterial = null;
	public float Gamma = 1;

	/// <summary>
	/// Only the first instance to start applies its own Gamma field, and later instances keep the
	/// shared value.
	/// </summary>
	void Start() {
		if (gMaterial==null) {
			Set(Gamma);
		}
	}

	internal void Set(float Gamma) {
		if (gMaterial==null) {
			gMaterial = Resources.Load("Materials/GammaCorrection") as Material;
			gMaterial.shader = Shader.Find("Hidden/GammaCorrection");
		}
		gMaterial.SetFloat("_Gamma", Gamma);
	}

	void OnRenderImage(RenderTexture Src, RenderTexture Dest) {
		Graphics.Blit(Src, Dest, gMaterial);
	}
}
