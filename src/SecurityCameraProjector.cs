using UnityEngine;

/// <summary>
/// Projector artefact to projecting a texture of SecurityCameraBehaviour on the cone that is covering an area.
/// </summary>
public class SecurityCameraProjector : MonoBehaviour
{
    private const int kTextureSquareSize = 512;

    // Reference to the projector component
    public Projector m_projector;

    // Instanced material in material system
    private bool m_instancedMaterial = false;

    /// <summary>
    /// The material is cloned so per-camera colour changes leave the shared asset untouched. The
    /// flag lets OnDestroy free only this clone.
    /// </summary>
    private void Awake()
    {
        // Make instance of preset material for projection
        m_projector.material = UnityEngine.Object.Instantiate(m_projector.material);
        m_instancedMaterial = true;

        // Initially turn of the projector, it's set to inactive.
        m_projector.enabled = false;

        // Ignoring every layer projects onto nothing until UpdateProjector narrows the mask.
        m_projector.ignoreLayers = ~0;
    }

    private void OnDestroy()
    {
        // Destroy material instance
        if(m_instancedMaterial)
        {
            UnityEngine.Object.Destroy(m_projector.material);
            m_instancedMaterial = false;
        }
    }

    public void Init(Vector2 fov, float distance)
    {
        // Rescale the fov to the texture square
        fov /= 510.0f;

        // The net scale is 512/510, so 60 degrees becomes about 60.24.
        fov *= kTextureSquareSize;

        // Aspect ratio from the tangents of the half angles
        float aspect = Mathf.Tan((fov.x / 2) * Mathf.Deg2Rad) / Mathf.Tan((fov.y / 2) * Mathf.Deg2Rad);

        // Aspect is tan(x/2)/tan(y/2); for example, 90 by 60 degrees gives 1/0.577, about 1.73.
        m_projector.aspectRatio = aspect;
        m_projector.fieldOfView = fov.y;

        // Must be non-zero or 0, 0 accuracy problems
        m_projector.nearClipPlane = 1.0f;

        // Must be good distance else 0, 0 accuracy problems
        m_projector.farClipPlane = distance;

        // Perspective only
        m_projector.orthographic = false;
    }

    public void UpdateProjector(Color colour, float timeSinceReported, float timeToFlash, float flashRate, float lerpVal)
    {
        if( m_projector.enabled )
        {
            m_projector.ignoreLayers = ~0;
            // The & 31 keeps the shift inside the 32-bit mask.
            m_projector.ignoreLayers &= ~(1 << (gameObject.layer & 31)); // Only project onto this object's layer

            // After the flash window, a lerpVal of 2 or more gives flash 1.
            float flash = Mathf.Clamp01(lerpVal / 2.0f);

            // While flashing, flash is a triangle wave over flashRate seconds, rising from 0 to 1
            // and falling back. For example, with flashRate 0.5, t 0.1 gives 0.4 and t 0.35 gives
            // 0.6.
            if (timeSinceReported < timeToFlash)
            {
                float halfFlashRateTime = flashRate / 2.0f;

                if ((int)(timeSinceReported / halfFlashRateTime) % 2 == 0)
                {
                    flash = (timeSinceReported % halfFlashRateTime) / halfFlashRateTime;
                }
                else
                {
                    flash = 1.0f - ((timeSinceReported % halfFlashRateTime) / halfFlashRateTime);
                }
            }

            // Alpha scales by 1 - flash, so flash 1 hides the projection completely.
            m_projector.material.color = new Color(colour.r, colour.g, colour.b, Mathf.Clamp01(colour.a * (1.0f - flash)));
        }
    }

    public void SetActive(bool set)
    {
        if(m_projector != null)
        {
            m_projector.enabled = set;
        }
    }
}
