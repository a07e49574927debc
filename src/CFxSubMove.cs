/*
 * Offsets the object along its first nonzero local axis (X if all are zero) by
 * CGame.GetDualRand(Range). It then scales that coordinate by Damping per second, so 0.5 halves it
 * each second, while a Damping of 0 leaves it fixed.
 */
using UnityEngine;

public class CFxSubMove : MonoBehaviour {
  public float Range;
  public float Damping = 0f;
  int Axis;

  void Start() {
    var LocalPos = transform.localPosition;
    for (int i = 0; i < 3; i++)
      if (LocalPos[i] != 0f) {
      Axis = i;
      break;
    }

    LocalPos[Axis] += CGame.GetDualRand(Range);
    transform.localPosition = LocalPos;
  }

  void Update() {
    var LocalPos = transform.localPosition;
    if (Damping != 0)
      LocalPos[Axis] *= Mathf.Pow(Damping, Time.deltaTime);
    transform.localPosition = LocalPos;
  }
} // end class: CFxSubMove
