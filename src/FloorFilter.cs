/*
 * Tracks the floor an entity is on and which floors it can see. Applying a floor moves the
 * object's hierarchy to that floor's layer, stores the visible floors, and passes the same floor
 * to inventory items and an AI's body bag. For player-controlled objects, Awake adds disabled
 * RenderToTexture and Blender components. DoGraphics uses them to fade a set of floor layers in or
 * out as an overlay, and EndGraphics applies the deferred floor when the blend ends or when the
 * next SetFloor starts. An ElevatorIn request turns the following request into ElevatorOut. The
 * RPC decodes a bitmask and routes back through FloorVolume.SetFloor.
 */
using UnityEngine;

public class FloorFilter : MonoBehaviour
{
    [SerializeField]
    private int m_currentFloorNumber = 1;   

    private Inventory m_inventory;
    private PlayerControl m_playerControl;
    private AI m_ai;
    /// <summary>
    /// Index i is floor i + 1. It is replaced by copying in InternalSetFloor.
    /// </summary>
    private bool[] m_visibleFloors = new bool[MultiFloor.m_floorCount];
    private RenderToTexture m_renderToTexture;
    private Blender m_blender;
    /// <summary>
    /// The target is copied here by DoGraphics so that EndGraphics can apply it once the blend
    /// finishes.
    /// </summary>
    private bool[] m_targetVisibleFloors = new bool[MultiFloor.m_floorCount];
    private int m_targetFloorNumber;
    private bool m_targetSafeLayerChange;

    public int CurrentFloorNumber { get { return m_currentFloorNumber; } }

    private static float kLayerBlendTime = 0.5f;
    private static float kLiftBlendTime = 0.5f;
    /// <summary>
    /// Defaults to Relocate, the first enum value, until the first SetFloor records a reason.
    /// </summary>
    private SetFloorReason m_lastReason;

    private void Awake()
    {
        m_inventory = GetComponent<Inventory>();
        m_playerControl = MovingEntity.GetPlayer(gameObject, true);
        m_ai = MovingEntity.GetAI(gameObject, true);

        if (m_playerControl != null)
        {
            m_renderToTexture = gameObject.AddComponent<RenderToTexture>();
            m_renderToTexture.m_enableFlareLayer = true;
            m_renderToTexture.m_clearToTransparent = true;
            m_renderToTexture.m_textureSize = 1024;
            m_renderToTexture.m_overlayShader = Shader.Find("Hidden/BlendModesOverlay");
            m_renderToTexture.m_overlayBlendMode = UnityStandardAssets.ImageEffects.ScreenOverlay.OverlayBlendMode.AlphaBlend;
            m_renderToTexture.enabled = false;

            m_blender = gameObject.AddComponent<Blender>();
            m_blender.m_blendType = Blender.BlendType.Cosine;
            m_blender.m_blendEnd = EndGraphics;
            // Each blend step writes the blended value straight into the overlay's intensity.
            m_blender.m_setBlendVal = val =>
            {
                m_renderToTexture.m_overlayIntensity = val;
            };
            m_blender.enabled = false;
        }

        // Relocate has no graphics case, so the initial floor is applied at once in this call.
        SetFloor(m_currentFloorNumber, SetFloorReason.Relocate, true);
    }

    private void DoGraphics(LayerMask layerMask, bool blendIn, float blendTime, int floorNumber, bool[] visibleFloors, bool safeLayerChange, GameObject target)
    {
        m_renderToTexture.m_layers = layerMask;
        // When blendIn is true the overlay goes from 0 to 1 and the layers fade in. When it is
        // false it goes from 1 to 0 and they fade out.
        m_renderToTexture.m_overlayIntensity = blendIn ? 0f : 1f;

        m_blender.m_blendFrom = blendIn ? 0f : 1f;
        m_blender.m_blendTo = blendIn ? 1f : 0f;
        m_blender.m_blendTime = blendTime;

        m_targetFloorNumber = floorNumber;
        System.Array.Copy(visibleFloors, m_targetVisibleFloors, MultiFloor.m_floorCount);
        m_targetSafeLayerChange = safeLayerChange;

        m_renderToTexture.Reset(target);
        m_blender.Reset();

        m_renderToTexture.enabled = true;
        m_blender.enabled = true;
    }

    private void EndGraphics()
    {
        // Only acts while a blend is running. Non-player filters have no RenderToTexture, so they
        // never reach this body.
        if (m_renderToTexture != null && m_renderToTexture.enabled)
        {
            m_blender.enabled = false;
            m_renderToTexture.DisableRequest();

            // Applies the floor that DoGraphics stored. After ElevatorIn the floor was already
            // applied in SetFloor, so this repeats it.
            InternalSetFloor(m_targetFloorNumber, m_targetVisibleFloors, m_targetSafeLayerChange);

            // SetFloor calls this before it updates m_lastReason, so this check sees the reason of
            // the previous request.
            if (m_lastReason != SetFloorReason.ElevatorIn) // for second half of ignoring the player inside the ElevatorRenderer's m_playersInside list.
            {
                if (m_playerControl != null)
                {
                    ElevatorRenderer.RemovePlayerInside(m_playerControl);
                }
            }
        }
    }

    public enum SetFloorReason
    {
        Relocate,
        Teleport,
        ElevatorIn,
        ElevatorOut,
        FloorVolume
    };

    public void SetFloor(int floorNumber, SetFloorReason reason, bool[] visibleFloors, bool safeLayerChange)
    {
        bool setFloorNow = true;

        //kill off current graphics
        EndGraphics();

        if (m_playerControl != null)
        {
            //"Ignore player inside elevator" part 1.
            if (m_lastReason == SetFloorReason.ElevatorIn)
            {
                // Whatever follows ElevatorIn is treated as leaving the elevator, whatever reason
                // the caller passed.
                reason = SetFloorReason.ElevatorOut;
            }

            switch (reason)
            {
                case SetFloorReason.Relocate:
                    {
                    }
                    break;
                case SetFloorReason.Teleport:
                    {
                    }
                    break;
                case SetFloorReason.ElevatorIn:
                    {
                        int currentVisibleLayers = 0;

                        for (int i = 0; i < MultiFloor.m_floorCount; ++i)
                        {
                            if (m_visibleFloors[i])
                            {
                                currentVisibleLayers |= 1 << (MultiFloor.FloorNumberToLayer(i + 1) & 31);
                            }
                        }

                        // The floor is still applied now, because setFloorNow stays true. The
                        // floors visible before the change are drawn into the overlay and faded
                        // out over kLiftBlendTime.
                        DoGraphics(currentVisibleLayers, false, kLiftBlendTime, floorNumber, visibleFloors, safeLayerChange, m_playerControl.gameObject);
                    }
                    break;
                case SetFloorReason.ElevatorOut:
                    {
                        // The floor is deferred until EndGraphics, while the newly visible floors
                        // fade in.
                        setFloorNow = false;
                        int newVisibleLayers = 0;
                        for (int i = 0; i < MultiFloor.m_floorCount; ++i)
                        {
                            if (visibleFloors[i])
                            {
                                newVisibleLayers |= 1 << (MultiFloor.FloorNumberToLayer(i + 1) & 31);
                            }
                        }

                        DoGraphics(newVisibleLayers, true, kLiftBlendTime, floorNumber, visibleFloors, safeLayerChange, m_playerControl.gameObject);
                    }
                    break;
                case SetFloorReason.FloorVolume:
                    {
                        int[] toTurnOn = new int[MultiFloor.m_floorCount];
                        int[] toTurnOff = new int[MultiFloor.m_floorCount];

                        int numTurnOn = 0;
                        int numTurnOff = 0;
                        for (int i = 0; i < MultiFloor.m_floorCount; ++i)
                        {
                            // Compares old and new visible floors. Example: {1,2} to {1,2,3} adds
                            // index 2 to toTurnOn, while {1,2,3} to {1} adds indices 1 and 2 to
                            // toTurnOff.
                            if (m_visibleFloors[i] && !visibleFloors[i])
                            {
                                toTurnOff[numTurnOff++] = i;
                            }
                            else if (!m_visibleFloors[i] && visibleFloors[i])
                            {
                                toTurnOn[numTurnOn++] = i;
                            }
                        }

                        // With no difference, nothing is blended and the floor is applied at once
                        // below.
                        if (numTurnOn > 0 || numTurnOff > 0)
                        {
                            if (numTurnOn > 0)
                            {
                                if (numTurnOff > 0) 
                                {
                                    Debug.LogWarning("BUG TO ALEX: Turning layers on and off at the same time. We are blending in the new layer(s) but the ones turning off will pop");
                                }
                                
                                // Only floors that turn on are blended in, and the floor waits for
                                // EndGraphics. Floors turning off in the same request disappear at
                                // once.
                                setFloorNow = false;

                                int newVisibleLayers = 0;
                                for (int i = 0; i < numTurnOn; i++)
                                {
                                    newVisibleLayers |= 1 << (MultiFloor.FloorNumberToLayer(toTurnOn[i] + 1) & 31);
                                }

                                DoGraphics(newVisibleLayers, true, kLayerBlendTime, floorNumber, visibleFloors, safeLayerChange, m_playerControl.gameObject);
                            }
                            else
                            {
                                // If floors only turn off, the floor is applied immediately and
                                // just those floors' layers fade out in the overlay.
                                int currentVisibleLayers = 0;
                                for (int i = 0; i < numTurnOff; i++)
                                {
                                    currentVisibleLayers |= 1 << (MultiFloor.FloorNumberToLayer(toTurnOff[i] + 1) & 31);
                                }

                                DoGraphics(currentVisibleLayers, false, kLayerBlendTime, floorNumber, visibleFloors, safeLayerChange, m_playerControl.gameObject);
                            }
                        }
                    }
                    break;
            }
        }

        if (setFloorNow)
        {
            InternalSetFloor(floorNumber, visibleFloors, safeLayerChange);
        }

        // Stores the possibly rewritten reason, which the next SetFloor and EndGraphics both
        // check.
        m_lastReason = reason; //"Ignore player inside elevator" part 2.
    }

    private void InternalSetFloor(int floorNumber, bool[] visibleFloors, bool safeLayerChange)
    {
        m_currentFloorNumber = floorNumber;
        int newLayer = GetCurrentFloorLayer();

        // The safe variant passes the root's current layer as the old layer. The other variant
        // relayers regardless of each child's layer.
        if (safeLayerChange)
        {
            Helpers.ChangeLayersRecursively(this.gameObject.transform, newLayer, gameObject.layer, true);
        }
        else
        {
            Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(this.gameObject.transform, newLayer, true);
        }

        // On a length mismatch the previous visible floors are kept and an error is logged.
        if (visibleFloors.Length == MultiFloor.m_floorCount)
        {
            System.Array.Copy(visibleFloors, m_visibleFloors, MultiFloor.m_floorCount);
        }
        else
        {
            Debug.LogError("Floor Filter given incorrect length visible floors array.", this);
        }

        if (m_inventory)
        {
            SetCurrentFloorToItems(m_inventory.GetAllKindsOfEverything(true, false), safeLayerChange, visibleFloors);
        }

        if (m_ai != null)
        {
            if (m_ai.BodyBag != null)
            {
                SetCurrentFloorToItem(m_ai.BodyBag, safeLayerChange, visibleFloors);
            }
        }
    }

    public void SetFloor(FloorFilter other, SetFloorReason reason, bool safeLayerChange = true)
    {
        // Uses the other filter's current floor and visible floors. The array is copied in
        // InternalSetFloor, so the two filters do not share it.
        SetFloor(other.m_currentFloorNumber, reason, other.m_visibleFloors, safeLayerChange);
    }

    public void SetFloor(int floor, SetFloorReason reason, bool safeLayerChange = true)
    {
        bool normalVisibleFloorsMode = true;
        bool[] visibleFloors = new bool[MultiFloor.m_floorCount];
        for (int i = 0; i < MultiFloor.m_floorCount; i++)
        {
            if (normalVisibleFloorsMode)
            {
                // Makes every floor from 1 up to and including floor visible. Example: floor 3
                // gives {true,true,true,false,false,false,false,false}.
                visibleFloors[i] = (i <= (floor - 1));
            }
            else
            {
                visibleFloors[i] = (i == (floor - 1));
            }
        }

        SetFloor(floor, reason, visibleFloors, safeLayerChange);
    }

    public int GetCurrentFloorLayer()
    {
        return MultiFloor.FloorNumberToLayer(m_currentFloorNumber);
    }

    public bool[] GetVisibleFloors()
    {
        // Returns the internal array itself, so changes made by a caller alter this filter's
        // state.
        return m_visibleFloors;
    }

    void SetCurrentFloorToItems(System.Collections.Generic.IEnumerable<Item> items, bool safeLayerChange, bool[] visibleFloors)
    {
        foreach (Item item in items)
        {
            if (item != null)
            {
                SetCurrentFloorToItem(item, safeLayerChange, visibleFloors);
            }
        }
    }

    void SetCurrentFloorToItem(Item item, bool safeLayerChange, bool[] visibleFloors)
    {
        if (item.m_FloorFilter != null)
        {
            // Relocate has no graphics case, so the item changes floor within this call, unless
            // its own last reason was ElevatorIn.
            item.m_FloorFilter.SetFloor(m_currentFloorNumber, SetFloorReason.Relocate, visibleFloors, safeLayerChange);
        }
        else
        {
            Debug.Log("Item without a floor filter!!", item.gameObject);
        }
    }

    [PunRPC]
    public void RPC_FloorFilterSetFloor(int floor, byte reasonAsByte, int visibleFloorsAsInt)
    {
        bool[] visibleFloors = new bool[MultiFloor.m_floorCount];
        for (int i = 0; i < MultiFloor.m_floorCount; ++i)
        {
            // Bit i set means floor i + 1 is visible. Example: 5 (binary 101) makes floors 1 and 3
            // visible.
            visibleFloors[i] = (visibleFloorsAsInt & (1 << i)) == (1 << i);
        }

        // Passing false applies the floor locally instead of sending the RPC again.
        FloorVolume.SetFloor(gameObject, floor, (SetFloorReason)reasonAsByte, visibleFloors, false);
    }

    
}
