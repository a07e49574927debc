/*
 * Fades the alpha of a material color property: the startup color keeps its RGB while its alpha is
 * scaled by the fade value.
 */
using UnityEngine;

public class CFxFadeShaderColorAlpha : CFxFadeMaterial {
  Color StartColor;
  public string PropertyName = "_Color";

  void Start() {
    Init();
  }

  protected override void GrabStartValue() {
    if (FadeMaterial != null)
      StartColor = FadeMaterial.GetColor(PropertyName);
  }

  protected override void Set(float Value) {
    Color R = StartColor;
    R.a *= Value;
    FadeMaterial.SetColor(PropertyName, R);
  }
} // end class: CFxFadeShaderColorAlpha
