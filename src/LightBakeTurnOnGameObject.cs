/*
 * Static helpers that bracket light baking. Activate turns on every self-inactive GameObject
 * carrying this script, and Restore turns exactly those back off. Restore must follow an Activate.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightBakeTurnOnGameObject : MonoBehaviour {

    private static List<GameObject> m_turnedOn = null;

    public static void Activate() {
        m_turnedOn = new List<GameObject>();

        // Unlike FindObjectsOfType, FindObjectsOfTypeAll also returns scripts on inactive objects.
        LightBakeTurnOnGameObject[] lbScripts = Resources.FindObjectsOfTypeAll( typeof( LightBakeTurnOnGameObject ) ) as LightBakeTurnOnGameObject[];
        foreach( LightBakeTurnOnGameObject lbScript in lbScripts ) {
            GameObject lbGameObject = lbScript.gameObject;
            // Only objects switched off themselves are turned on and recorded, so objects that
            // were already active stay on after Restore.
            if( lbGameObject != null && !lbGameObject.activeSelf ) {
                lbGameObject.SetActive( true );
                m_turnedOn.Add( lbGameObject );
            }
        }
    }

    public static void Restore() {
        foreach( GameObject go in m_turnedOn ) {
            go.SetActive( false );
        }
        m_turnedOn = null;
    }
}
