/*
 * Scales the object's start local scale by ScaleFactor times sin(value·π/2), so a value of 0.5
 * gives about 0.71 of it.
 */
using UnityEngine;

public class CFxFadeScale : CFxFade {
  public float ScaleFactor = 1f;
  Vector3 StartScale;

  void Start() {
    StartScale = transform.localScale;
    Init();
  }

  protected override void Set(float Value) {
    transform.localScale = StartScale * ScaleFactor * Mathf.Sin(Value * Mathf.PI * 0.5f);
  }
} // end class: CFxFadeScale
