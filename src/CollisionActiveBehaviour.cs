/*
 * Finds the nearest EffectSettings up the parent chain, registers this object with it as an
 * inactive or active element for the activation time, and can turn it toward each reported
 * collision normal.
 */
using UnityEngine;

public class CollisionActiveBehaviour : MonoBehaviour
{
    public bool isDestroyActivatedElement = false;
    public float elementActivationTime;
    public bool UseColliisonDirection;

    private EffectSettings settings;

    void Start ()
    {
        GetEffectSettingsComponent (transform);

        if (isDestroyActivatedElement) {
            settings.RegistreInactiveElement (gameObject, elementActivationTime);
            gameObject.SetActive (false);
        } else {
            settings.RegistreActiveElement (gameObject, elementActivationTime);
        }

        if (UseColliisonDirection) {
            settings.CollisionEnter += effectSettings_CollisionEnter;
        }

    }

    void effectSettings_CollisionEnter (object sender, CollisionInfo e)
    {
        // Aims at a point one unit along the hit normal from the EffectSettings object's position,
        // not from this object's own position.
        transform.LookAt (settings.transform.position + e.hit.normal);
    }



    void GetEffectSettingsComponent (Transform tr)
    {
        Transform parent = tr.parent;
        if (parent != null) {            
            // Searches the parent's whole subtree, siblings included; if the root is reached with
            // none found, settings stays null.
            settings = parent.GetComponentInChildren<EffectSettings> ();
            if (settings == null) {
                GetEffectSettingsComponent (parent.transform);
            }
        }
    }

}
