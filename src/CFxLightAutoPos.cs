/*
 * Keeps a light midway between its parent's start and current positions, with a range of half
 * their distance. A nonzero MaxDistance caps that distance: a parent 10 units away with a cap of 4
 * gives an offset of 2 and a range of 2.
 */
using UnityEngine;

public class CFxLightAutoPos : MonoBehaviour {
  Vector3 StartPosition;
  Light PointLight;
  public float MaxDistance = 0f;

  void Start() {
    StartPosition = transform.parent.position;
    PointLight = GetComponent<Light>();
    PointLight.range = 0.1f;
  }

  void Update() {
    Vector3 P0 = transform.parent.position;
    Vector3 DP = StartPosition - P0;
    float DPL = DP.magnitude;

    if (MaxDistance != 0 && MaxDistance < DPL) {
      transform.position = P0 + 0.5f * DP * MaxDistance / DPL;
      DPL = MaxDistance;

    } else
      transform.position = P0 + 0.5f * DP;

    PointLight.range = DPL * 0.5f;
  }
} // end class: CFxLightAutoPos
