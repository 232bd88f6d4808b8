/*
 * Layer changer for an elevator's visuals that keeps up to four players inside. When a game camera
 * that is local or targets one of them renders it, the object's hierarchy moves to a limbo layer.
 * SwitchLayer records its swaps in m_layerSwaps and RestoreLayer reverses them. A static list of
 * enabled renderers lets RemovePlayerInside purge a player from every renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ElevatorRenderer : MultiFloorLayerChanger
{
    /// <summary>
    /// Caps how many swaps are recorded; the same value goes to the base Init.
    /// </summary>
    private const int kMaxLayerSwaps = 10;
    private int m_numPlayersInside = 0;
    /// <summary>
    /// Holds four players; AddPlayerInside writes without a bounds check, so callers must clear
    /// before adding more.
    /// </summary>
    private PlayerControl[] m_playersInside = new PlayerControl[4];
    private GameObject[] m_layerSwaps = new GameObject[kMaxLayerSwaps];
    private int m_originalLayer = 0;
    private int m_limboLayer = 0;
    private int m_numLayerSwaps = 0;
    private static List<ElevatorRenderer> m_allElevatorRenderer = new List<ElevatorRenderer>();

    protected override void OnEnable()
    {
        base.OnEnable();
        ClearPlayersInside();
        m_allElevatorRenderer.Add(this);
    }

    protected override void OnDisable()
    {
        ClearPlayersInside();
        m_allElevatorRenderer.Remove(this);
        base.OnDisable();
    }

    public override void Init(int limboLayer)
    {
        // The base receives kMaxLayerSwaps rather than limboLayer, and the limbo layer is kept
        // here.
        base.Init(kMaxLayerSwaps);
        m_originalLayer = gameObject.layer;
        m_limboLayer = limboLayer;
    }

    /// <summary>
    /// Compacts each list in place: [A, B, A] with count 3, minus A, becomes [B] with count 1.
    /// Slots past the count are ignored.
    /// </summary>
    public static void RemovePlayerInside(PlayerControl playerControl)
    {
        foreach( var elevatorRenderer in m_allElevatorRenderer )
        {
            int j = 0;
            for(int i = 0; i < elevatorRenderer.m_numPlayersInside; i++)
            {
                if(elevatorRenderer.m_playersInside[i] != playerControl)
                {
                    elevatorRenderer.m_playersInside[j++] = elevatorRenderer.m_playersInside[i];
                }
            }
            elevatorRenderer.m_numPlayersInside = j;
        }
    }

    public void ClearPlayersInside()
    {
        m_numPlayersInside = 0;
    }

    public void AddPlayerInside(PlayerControl playerControl)
    {
        m_playersInside[m_numPlayersInside++] = playerControl;
    }

    public void CopyPlayers(ElevatorRenderer other)
    {
        m_numPlayersInside = other.m_numPlayersInside;
        // Only the first m_numPlayersInside entries are copied, and later slots keep their old
        // values.
        Array.Copy(other.m_playersInside, m_playersInside, m_numPlayersInside);
    }

    public override void SwitchLayer(Camera camera, CameraBase cameraBase)
    {
        if(m_numPlayersInside > 0)
        {
            GameCamera gameCamera = cameraBase as GameCamera;
            if(gameCamera != null)
            {
                // A camera without a valid player number is treated as the local view: it always
                // swaps and also gets the limbo layer in its culling mask so it still draws the
                // object.
                bool isLocalPlayer = !gameCamera.GetPlayerNumber().IsValid();

                if (isLocalPlayer || Array.FindIndex(m_playersInside, 0, m_numPlayersInside, p => p != null && p.gameObject == gameCamera.GetTarget()) >= 0)
                {
                    // The layer is read again before every swap so RestoreLayer returns to the
                    // current one.
                    m_originalLayer = gameObject.layer;
                    InternalChangeLayers(gameObject.transform, m_limboLayer, m_originalLayer, m_layerSwaps, kMaxLayerSwaps, ref m_numLayerSwaps, true);

                    if (isLocalPlayer)
                    {
                        // The & 31 keeps the shift inside the 32 bits of the mask.
                        cameraBase.GetCamera().cullingMask |= 1 << (m_limboLayer & 31);
                    }
                }
            }
        }
    }

    public override void RestoreLayer()
    {
        InternalChangeLayersBack(m_originalLayer, m_layerSwaps, m_numLayerSwaps);
    }
}
