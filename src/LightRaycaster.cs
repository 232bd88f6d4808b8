/*
 * Tests whether a GameObject's position is lit by a spot or point light. The object must be within
 * range, for spots also inside half the cone angle, and with nothing in between except the object
 * itself. The Light overload rejects missing or inactive lights and forwards the light's settings.
 */
using UnityEngine;

public class LightRaycaster : MonoBehaviour
{
    // Checks if a point is visible from the light.
    public static bool Visible(GameObject go, Light light)
    {
        // return if there is no light.
        if (light == null || light.enabled == false || light.gameObject == null || !light.gameObject.activeInHierarchy)
        {
            return false;
        }

        Transform lightTransform = light.transform;

        return Visible(go, light.type, lightTransform.position, lightTransform.forward, light.range, light.spotAngle);
    }

    public static bool Visible(GameObject go, LightType lightType, Vector3 lightPosition, Vector3 lightForward, float lightRange, float spotAngle)
    {

        // Direction and distance from the light to the object's pivot.
        Vector3 v = go.transform.position - lightPosition;
        float magnitude = v.magnitude;

        // An object at the light's position gives a zero vector that can't be normalised, so it
        // counts as not visible.
        if (magnitude <= 0f)
        {
            return false;
        }

        Vector3 normalizedVector = v / magnitude;

        bool passedAngleTestIfAny = false;

        switch (lightType)
        {

            case LightType.Spot:

                passedAngleTestIfAny = magnitude < lightRange;
                // Compares the angle from the light's forward in degrees with half the cone; for
                // example, a spotAngle of 60 accepts up to 30 degrees.
                passedAngleTestIfAny = passedAngleTestIfAny
                    && Mathf.Acos(Vector3.Dot(lightForward, normalizedVector)) * Mathf.Rad2Deg < spotAngle / 2;

                break;

            case LightType.Point:
                passedAngleTestIfAny = magnitude < lightRange;
                break;

            // Directional and other light types log a warning and report not visible.
            default:
                Debug.LogWarning("Unsupported light type: " + lightType);
                break;
        }

        if (passedAngleTestIfAny)
        {

            // The ray stops at the object's distance and ignores triggers; only a hit on a
            // collider whose GameObject is go itself counts as visible.
            RaycastHit raycastHit;

            // visibility is true if the cast is not against a thing.
            return !Physics.Raycast(lightPosition, normalizedVector, out raycastHit, magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                   || raycastHit.collider.gameObject == go;
        }
        else
        {
            return false;
        }
    }
}
