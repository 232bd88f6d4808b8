/*
 * Picks, per camera and per frame, which of three outline shader swaps a moving entity renders
 * with: interrogate (downed or dying), in-dark, or visible-behind-object. Init creates three
 * swapper components and gives each a condition callback and a material-setup callback.
 * OnWillRenderObject tries them in priority order for the current game camera. Each camera keeps
 * its own blend timer and last-used swapper, so when no condition holds, the last swap is replayed
 * while its timer runs down, fading the outline out. Swaps are restored when nothing swaps or the
 * component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingEntityShaderSwapper : MonoBehaviour
{
    /// <summary>
    /// Seconds for an outline to fully blend in or out; the per-camera timer is clamped to this
    /// range.
    /// </summary>
    private const float kLerpTime = 0.5f;
    private MovingEntity m_movingEntity;
    private bool m_isPlayer;
    private OutlineShaderSwapper m_inDarkShaderSwapper;
    private OutlineShaderSwapper m_visibleBehindObjectShaderSwapper;
    private OutlineShaderSwapper m_interrogateShaderSwapper;
    /// <summary>
    /// Keyed by camera so each game camera blends its outline independently of the others.
    /// </summary>
    private Dictionary<CameraBase, PerCameraData> m_perCameraData;
    /// <summary>
    /// Set by OnWillRenderObject for the camera being rendered, and read by the material callbacks
    /// below for their blend value.
    /// </summary>
    private PerCameraData m_currentPerCameraData;
    /// <summary>
    /// True while replaying the previous swap to fade out; each condition callback then returns
    /// true regardless of game state, so the fade can finish.
    /// </summary>
    private bool m_blendingOut;

    public void Init(MovingEntity movingEntity, Mesh[] meshes, Material[] bodyParts, bool smoothNormals)
    {
        m_movingEntity = movingEntity;
        // Cached because the in-dark outline colour is fixed for the player and taken from the
        // vision cone for everyone else.
        m_isPlayer = m_movingEntity is PlayerControl;

        m_inDarkShaderSwapper = gameObject.AddComponent<OutlineShaderSwapper>();
        m_visibleBehindObjectShaderSwapper = gameObject.AddComponent<OutlineShaderSwapper>();
        m_interrogateShaderSwapper = gameObject.AddComponent<OutlineShaderSwapper>();

        m_perCameraData = new Dictionary<CameraBase, PerCameraData>();

        // In-dark condition: swaps when the entity passes the camera culling-mask check but
        // IsVisible reports false, and sets overdraw from the camera target's cached layer.
        m_inDarkShaderSwapper.Init(meshes, bodyParts, (CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer) =>
        {
            if (m_blendingOut || (m_movingEntity.StandardShaderSwapCheck(camera.GetCamera().cullingMask) && !m_movingEntity.IsVisible()))
            {
                m_inDarkShaderSwapper.overdraw = m_movingEntity.StandardOverdrawCheck(cachedCameraTargetLayer);
                return true;
            }
            return false;
        }, (Material m, int materialIndex) =>
        {
            // The blend value is CosBlend of the per-camera timer fraction; for example, 0.25 s of
            // 0.5 gives 0.5 before easing. Materials the swapper marks outline-only get width
            // zero, and the others get the moving-entity width.
            m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
            m.SetFloat("_Outline", m_inDarkShaderSwapper.IsOutlineOnly(materialIndex) ? 0.0f : RenderOutline.kOutlineWidthMovingEntity);
            m.SetColor("_OutlineColor", m_isPlayer ? RenderOutline.kColourForType[RenderOutline.Type.InDark] : m_movingEntity.GetVisionConeColour());
        }, smoothNormals, this);

        m_visibleBehindObjectShaderSwapper.Init(meshes, bodyParts, (CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer) =>
        {
            // The condition also records the visible-behind state on the entity for this camera
            // before choosing overdraw.
            if (m_blendingOut || m_movingEntity.VisibleBehindObjectShaderSwapper_ShouldSwap(camera, cameraTarget))
            {
                m_movingEntity.SetVisibleBehindObject(camera.GetCamera());
                m_visibleBehindObjectShaderSwapper.overdraw = m_movingEntity.StandardOverdrawCheck(cachedCameraTargetLayer);
                return true;
            }
            return false;
        }, (Material m, int materialIndex) =>
        {
            m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
            m.SetFloat("_Outline", m_visibleBehindObjectShaderSwapper.IsOutlineOnly(materialIndex) ? 0.0f : RenderOutline.kOutlineWidthMovingEntity);
            m.SetColor("_OutlineColor", m_movingEntity.GetVisionConeColour());
        }, smoothNormals, this);

        m_interrogateShaderSwapper.Init(meshes, bodyParts, (CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer) =>
        {
            // Interrogate when the entity is downed, or when its animator's melee interaction
            // value is 5, the enemy-death interaction per the inline note. Both are only checked
            // once the culling-mask check passes.
            bool shouldInterrogate = false;

            if (m_blendingOut)
            {
                shouldInterrogate = true;
            }
            else if (m_movingEntity.StandardShaderSwapCheck(camera.GetCamera().cullingMask))
            {
                if (m_movingEntity.GetHealthComponent().Downed)
                {
                    shouldInterrogate = true;
                }
                else if (Helpers.IsAnimatorInitialised(m_movingEntity.AnimatorComponent) && m_movingEntity.AnimatorComponent.GetInteger(AnimationID.MeleeInteraction) == 5 /*MeleeInteractionUID_EnemyDeath*/)
                {
                    shouldInterrogate = true;
                }
            }

            if (shouldInterrogate)
            {
                m_interrogateShaderSwapper.overdraw = true;   // Always render over any other object i.e. pickups
            }

            return shouldInterrogate;
        }, (Material m, int materialIndex) =>
        {
            m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
            m.SetFloat("_Outline", m_interrogateShaderSwapper.IsOutlineOnly(materialIndex) ? 0.0f : RenderOutline.kOutlineWidthMovingEntity);
            m.SetColor("_OutlineColor", RenderOutline.kColourForType[RenderOutline.Type.Interrogate]);
        }, smoothNormals, this);
    }

    private void OnWillRenderObject()
    {
        bool shaderSwapped = false;

        // Reset on every render so data from a previous camera or frame never reaches the material
        // callbacks.
        m_currentPerCameraData = null;
        m_blendingOut = false;

        if (enabled)
        {
            GameCamera camera = MultiFloorCameraFixups.currentGameCamera;

            // Any camera other than the current game camera skips the swap logic and falls through
            // to Restore.
            if (camera != null && Camera.current == MultiFloorCameraFixups.currentCamera)
            {
                // A camera without a valid player number returns here without calling Restore,
                // leaving the materials as they are.
                if (camera.GetPlayerNumber().IsValid())
                {
                    // Per-camera data is created lazily the first time that camera renders this
                    // object.
                    if (!m_perCameraData.TryGetValue(camera, out m_currentPerCameraData))
                    {
                        m_currentPerCameraData = new PerCameraData();
                        m_perCameraData.Add(camera, m_currentPerCameraData);
                    }

                    if (m_perCameraData != null)
                    {
                        GameObject cameraTarget = camera.GetTarget();

                        if (cameraTarget != null)
                        {
                            // Priority order: interrogate first, then in-dark if the pre-check
                            // passes, then visible-behind only for an entity that is alive and not
                            // being taken down. The first swap that succeeds wins, and its timer
                            // grows by deltaTime toward kLerpTime.
                            if (m_interrogateShaderSwapper.Swap(camera, cameraTarget, camera.GetCachedTargetLayer()))
                            {
                                m_currentPerCameraData.previousShaderSwapper = m_interrogateShaderSwapper;
                                m_currentPerCameraData.IncrementTime();
                                shaderSwapped = true;
                            }
                            else if (m_movingEntity.StandardPreShaderSwapCheck(camera))
                            {
                                if (m_inDarkShaderSwapper.Swap(camera, cameraTarget, camera.GetCachedTargetLayer()))
                                {
                                    m_currentPerCameraData.previousShaderSwapper = m_inDarkShaderSwapper;
                                    m_currentPerCameraData.IncrementTime();
                                    shaderSwapped = true;
                                }
                                else if (m_movingEntity.AliveAndNotBeingTakendown())
                                {
                                    if (m_visibleBehindObjectShaderSwapper.Swap(camera, cameraTarget, camera.GetCachedTargetLayer()))
                                    {
                                        m_currentPerCameraData.previousShaderSwapper = m_visibleBehindObjectShaderSwapper;
                                        m_currentPerCameraData.IncrementTime();
                                        shaderSwapped = true;
                                    }
                                }
                            }
                        }

                        // Fade-out: if nothing swapped but the last swapper still has time left,
                        // it is replayed with m_blendingOut set so its condition passes, and the
                        // timer shrinks. For example, a timer at 0.5 reaches zero after 0.5
                        // seconds of frames.
                        if (!shaderSwapped && m_currentPerCameraData.previousShaderSwapper != null && m_currentPerCameraData.GetTimeLerpVal() > 0.0f)
                        {
                            m_blendingOut = true;

                            if (m_currentPerCameraData.previousShaderSwapper.Swap(camera, cameraTarget, camera.GetCachedTargetLayer()))
                            {
                                m_currentPerCameraData.DecrementTime();
                                shaderSwapped = true;
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }

        // When nothing swapped, swaps are restored and the current camera's data is reset; if no
        // camera data was chosen, only the restore happens.
        if (!shaderSwapped)
        {
            Restore(m_currentPerCameraData);
        }
    }

    private void OnDisable()
    {
        // Disabling restores swaps and drops every per-camera timer, so re-enabling starts with no
        // outline.
        Restore(null);
        m_perCameraData.Clear();
    }

    private void Restore(PerCameraData perCameraData)
    {
        m_interrogateShaderSwapper.Restore();

        if (perCameraData != null)
        {
            perCameraData.Reset();
        }
    }

    /// <summary>
    /// Blend state for one camera: a timer in [0, kLerpTime] and the swapper last used, which is
    /// needed for fading out.
    /// </summary>
    private class PerCameraData
    {
        public PerCameraData()
        {
            Reset();
        }

        public void Reset()
        {
            m_timeSwapped = 0.0f;
            previousShaderSwapper = null;
        }

        public void IncrementTime()
        {
            // Clamping means holding a swap longer than kLerpTime keeps the blend at 1 rather than
            // overshooting.
            m_timeSwapped = Mathf.Clamp(m_timeSwapped + Time.deltaTime, 0.0f, kLerpTime);
        }

        public void DecrementTime()
        {
            m_timeSwapped = Mathf.Clamp(m_timeSwapped - Time.deltaTime, 0.0f, kLerpTime);
        }

        public float GetTimeLerpVal()
        {
            // Fraction from 0 to 1; for example, 0.1 s gives 0.2.
            return m_timeSwapped / kLerpTime;
        }

        public OutlineShaderSwapper previousShaderSwapper { get; set; }

        private float m_timeSwapped;
    }

}
