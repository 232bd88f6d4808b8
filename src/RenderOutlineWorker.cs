/*
 * Decides, on each render of its object and for each game camera, whether the outline shader is
 * swapped in, and fades it in and out over kLerpTime. Init creates an OutlineShaderSwapper and
 * gives it two delegates: one decides whether the outline applies for a camera, and the other
 * writes render queue, fade, width and colour into a material. OnWillRenderObject keeps fade data
 * per camera, advances the fade while swaps succeed, and winds it down through forced swaps
 * afterwards. When nothing is swapped, it restores the original materials. A disable request from
 * RenderOutline lets the fade finish before the component disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderOutlineWorker : MonoBehaviour
{
    /// <summary>
    /// Fade length in seconds; accumulated time is clamped to this, so GetTimeLerpVal stays between
    /// 0 and 1.
    /// </summary>
    private const float kLerpTime = 0.5f;

    private RenderOutline m_renderOutline;
    private OutlineShaderSwapper m_standOutShaderSwapper;
    /// <summary>
    /// Fade state is kept per camera, so each player's view fades on its own.
    /// </summary>
    private Dictionary<CameraBase, PerCameraData> m_perCameraData;
    private bool m_disableRequest;
    private PerCameraData m_currentPerCameraData;
    /// <summary>
    /// Set while a fade-out swap is attempted; the first delegate then accepts without running its
    /// other checks.
    /// </summary>
    private bool m_blendingOut;

    public void Init(RenderOutline renderOutline, Mesh[] meshes, Material[] materials, bool smoothNormals, int renderQueueDelta)
    {
        m_renderOutline = renderOutline;

        // Create the sub shader swapper
        m_standOutShaderSwapper = gameObject.AddComponent<OutlineShaderSwapper>();
        m_perCameraData = new Dictionary<CameraBase, PerCameraData>();
        m_standOutShaderSwapper.Init(meshes, materials,
            delegate(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer)
            {
                if (m_blendingOut == true)
                {
                    return true;
                }

                // Only act when we're on and we have to be rendered visible
                if (m_disableRequest == false)
                {
                    GameCamera gameCamera = camera as GameCamera;
                    int layerMask = IMultiFloorLayerHelpers.GetCachedObjectAndFloorLayerMask(m_renderOutline);
                    if (((camera.GetCamera().cullingMask & layerMask) != 0) &&
                        gameCamera != null && m_renderOutline.CameraSpecificCheck(gameCamera) == true)
                    {
                        if (m_renderOutline.runtimeRenderOnlyWhenInSightOfPlayer == false ||
                            m_renderOutline.TimeSinceSensedByPlayer(gameCamera.GetPlayerNumber()) <= 2.0f)
                        {
                            // Overdraw applies only when the object is on the same cached layer as
                            // the camera's target.
                            m_standOutShaderSwapper.overdraw = ((IMultiFloorLayer)m_renderOutline).GetCachedObjectLayer() == cachedCameraTargetLayer ? m_renderOutline.m_overdraw : false;
                            return true;
                        }
                    }
                }
                return false;
            },

            delegate(Material m, int materialIndex)
            {
                // _LerpVal is CosBlend of the current camera's fade fraction; for example, 0.25 s
                // into the 0.5 s fade passes 0.5. Outline-only materials get zero width.
                m.renderQueue = m_standOutShaderSwapper.GetInitialRenderQueue(materialIndex) + renderQueueDelta;
                m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
                m.SetFloat("_Outline", m_standOutShaderSwapper.IsOutlineOnly(materialIndex) ? 0.0f : RenderOutline.kOutlineWidth);
                m.SetColor("_OutlineColor", RenderOutline.kColourForType[m_renderOutline.m_type]);
            }, smoothNormals, this);
    }

    public void SetDisableRequest(bool disable)
    {
        m_disableRequest = disable;
    }

    void OnWillRenderObject()
    {
        bool swapped = false;
        
        // Cleared on every render, so the delegates and Restore never see the previous camera's
        // data.
        m_currentPerCameraData = null;
        m_blendingOut = false;
        if (enabled == true)
        {
            GameCamera gameCamera = MultiFloorCameraFixups.currentGameCamera;
            if (gameCamera != null && Camera.current == MultiFloorCameraFixups.currentCamera)
            {
                if (gameCamera.GetPlayerNumber().IsValid() == true)
                {
                    // Fade data is created the first time each camera renders this object.
                    if (m_perCameraData.TryGetValue(gameCamera, out m_currentPerCameraData) == false)
                    {
                        m_currentPerCameraData = new PerCameraData();
                        m_perCameraData.Add(gameCamera, m_currentPerCameraData);
                    }

                    if (m_perCameraData != null)
                    {
                        GameObject cameraTarget = gameCamera.GetTarget();
                        // A successful swap advances this camera's fade and remembers the swapper
                        // for a later fade-out.
                        if (cameraTarget != null && m_standOutShaderSwapper.Swap(gameCamera, cameraTarget, gameCamera.GetCachedTargetLayer()) == true)
                        {
                            m_currentPerCameraData.previousShaderSwapper = m_standOutShaderSwapper;
                            m_currentPerCameraData.IncrementTime();
                            swapped = true;
                        }
                        // Without a swap but with the fade still above zero, the swap is retried
                        // with m_blendingOut forcing acceptance, and the fade counts down; for
                        // example, from 1.0 with a deltaTime of 0.1 it takes 5 frames to reach 0.
                        if (swapped == false && m_currentPerCameraData.previousShaderSwapper != null &&
                            m_currentPerCameraData.GetTimeLerpVal() > 0.0f)
                        {
                            m_blendingOut = true;
                            if (m_currentPerCameraData.previousShaderSwapper.Swap(gameCamera, cameraTarget, gameCamera.GetCachedTargetLayer())  == true)
                            {
                                m_currentPerCameraData.DecrementTime();
                                swapped = true;
                            }
                            if (swapped == true)
                            {
                                // Every frame we reduce down the time - which is undone by the increment
                                if (m_disableRequest == true && m_currentPerCameraData.GetTimeLerpVal() == 0.0f)
                                {
                                    // Time to die - we've finished disabling!
                                    enabled = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Happens when we're in a bad state
                    return;
                }
            }
        }

        // No outline was drawn on this render, so the original materials go back and this camera's
        // fade resets; the data can be null here, which Restore allows.
        if (swapped == false)
        {
            Restore(m_currentPerCameraData);
        }
    }

    /// <summary>
    /// Restores the materials, forgets every camera and clears any pending request, so a later
    /// enable starts with fresh fades.
    /// </summary>
    void OnDisable()
    {
        Restore(null);
        m_perCameraData.Clear();
        m_disableRequest = false;
    }

    private void Restore(PerCameraData perCameraData)
    {
        m_standOutShaderSwapper.Restore();
        if (perCameraData != null)
        {
            perCameraData.Reset();
        }
    }

    private class PerCameraData
    {
        private float m_timeSwapped;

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
            m_timeSwapped = Mathf.Clamp(m_timeSwapped + Time.deltaTime, 0.0f, kLerpTime);
        }

        public void DecrementTime()
        {
            m_timeSwapped = Mathf.Clamp(m_timeSwapped - Time.deltaTime, 0.0f, kLerpTime);
        }

        public float GetTimeLerpVal()
        {
            return m_timeSwapped / kLerpTime;
        }

        public OutlineShaderSwapper previousShaderSwapper { get; set; }
    }
}
