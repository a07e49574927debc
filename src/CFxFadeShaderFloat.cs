/*
 * Drives a float shader property between zero and PeakValue along the fade timeline.
 */
using UnityEngine;

public class CFxFadeShaderFloat : CFxFadeMaterial {
  public string PropertyName = "_Color";
  public float PeakValue = 1f;

  void Start() {
    MaxValue = PeakValue;
    Init();
  }

  protected override void Set(float Value) {
    FadeMaterial.SetFloat(PropertyName, Value);
  }
} // end class: CFxFadeShaderFloat
