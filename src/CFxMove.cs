/*
 * Translates the object by Velocity per second in its local space; with a positive MaxDistance it
 * stops once the travelled distance exceeds that limit.
 */
using UnityEngine;

public class CFxMove : MonoBehaviour {
  public Vector3 Velocity = new Vector3(0, 0, 1);
  public float MaxDistance = 0f;
  float Speed;
  float Distance;

  void Start() {
    if (0 < MaxDistance)
      Speed = Velocity.magnitude;
  }

  void Update() {
    transform.Translate(Velocity * Time.deltaTime);
    if (0 < MaxDistance) {
      Distance += Speed * Time.deltaTime;
      if (MaxDistance < Distance)
        enabled = false;
    }
  }
} // end class: CFxMove
