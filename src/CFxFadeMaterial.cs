/*
 * Base for fades that drive a shader property. Init resolves the material to edit, lets the
 * subclass read its starting value, and only then starts the timeline, since starting it can call
 * Set right away.
 */
using UnityEngine;

public class CFxFadeMaterial : CFxFade {
  public int MaterialIndex = -1;

  protected Material FadeMaterial;
  Material[] Materials;

  protected void Init() {
    FadeMaterial = GetMaterial();
    GrabStartValue();
    base.Init();
  }

  protected virtual void GrabStartValue() {
  }

  void OnDestroy() {
    if (Materials != null) {
      for (int i = 0; i < Materials.Length; i++) {
        Destroy(Materials[i]);
        Materials[i] = null;
      }

    } else if (FadeMaterial != null) Destroy(FadeMaterial);

    FadeMaterial = null;
  }

  protected Material GetMaterial() {
    var Renderer = GetComponent<Renderer>();
    Material M;

    if (Renderer == null) {
      var LineRenderer = GetComponent<LineRenderer>();
      if (LineRenderer == null) {
        var Projector = GetComponent<Projector>();
        if (Projector != null) {
          // Clones the projector's shared material once; the suffix makes a later component on the
          // same projector reuse the clone.
          if (!Projector.material.name.EndsWith("(Instance)")) {
            M = new Material(Projector.material);
            M.name = Projector.material.name + " (Instance)";
            Projector.material = M;
          } else
            M = Projector.material;

        } else {
          M = null;
          Debug.LogError(string.Format("Couldn't find Material on Object {0}", name));
        } // end if-else: has Projector

      } else
        M = LineRenderer.material;

    } else if (0 <= MaterialIndex) {
      // Edits a per-object copy of the array and assigns it back; OnDestroy later destroys every
      // material in it.
      Materials = Renderer.materials;
      M = Materials[MaterialIndex];
      Renderer.materials = Materials;

    } else
      M = Renderer.material;

    return M;
  }
} // end class: CFxFadeMaterial
