/*
 * Fades a material color property by multiplying the color read at startup, alpha included, by the
 * fade value.
 */
using UnityEngine;

public class CFxFadeShaderColor : CFxFadeMaterial {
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
    FadeMaterial.SetColor(PropertyName, StartColor * Value);
  }
} // end class: CFxFadeShaderColor
