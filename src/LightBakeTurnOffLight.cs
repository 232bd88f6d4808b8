/*
 * Static helpers that bracket light baking. Activate disables each enabled Light on every active,
 * enabled object carrying this script and remembers those lights. Restore re-enables exactly those
 * lights and clears the list, so it must follow an Activate.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightBakeTurnOffLight : MonoBehaviour {

    private static List<Light> m_turnedOff = null;

    public static void Activate() {
        m_turnedOff = new List<Light>();
        // FindObjectsOfType returns only active objects.
        LightBakeTurnOffLight[] lbTOLScripts = GameObject.FindObjectsOfType<LightBakeTurnOffLight>();
        foreach( LightBakeTurnOffLight lbTOLScript in lbTOLScripts ) {
            if( lbTOLScript.isActiveAndEnabled && lbTOLScript.gameObject != null && lbTOLScript.gameObject.activeInHierarchy ) {
                Light[] lights = lbTOLScript.gameObject.GetComponents<Light>();
                foreach( Light light in lights ) {
                    if( light.isActiveAndEnabled ) {
                        light.enabled = false;
                        m_turnedOff.Add( light );
                    }
                }
            }
        }
    }

    public static void Restore() {
        foreach( Light light in m_turnedOff ) {
            light.enabled = true;
        }
        m_turnedOff = null;
    }
}
