using UnityEngine;

public class PlaceableItem : InventoryItem
{
    public enum PlaceDirection
    {
        Down,           // Always drop onto the ground below
        Forward,        // Always drop a short distance in the direction the device is facing
        DownAndForward  // Attempt to drop the item forward first, and if that fails drop it onto the ground below
    };

    /// <summary>
    /// Size of the shared hit buffer; further hits beyond 32 along a placement ray are ignored.
    /// </summary>
    private const int MaxRaycastHits = 32;

    public int          m_initialAmmoCount = 5;     // The number this placeable item starts with.
    public GameObject   m_placedItemPrefab;         // The item physical prefab that is spawned when placed in the world.
    public int          m_ammoCrateAmount = 0;      // The amount of ammo gained from collected an ammo crate in this items Guise...
    public PlaceDirection m_PlaceDirection;

    protected bool      m_disableOnOutOfAmmo = true;// Used to disable and prevent use of this item when it has no re-use count left...

    private int         m_remainingAmmoCount;       // The number of this placeable item left.
    private float       m_tunedBlastRadius = 3f;	//Tuning the explosive radius

    public int remainingAmmo
    {
        get { return m_remainingAmmoCount; }
    }

    protected override void Awake()
    {
        base.Awake();

        m_remainingAmmoCount = m_initialAmmoCount;
    }

    public override void Use()
    {
        base.Use();

        SpawnPlacedItem();
    }

    /// <summary>
    /// The master (or an offline game) allocates the scene view id and tells every client to spawn;
    /// other clients only ask the master, and only for an item they own.
    /// </summary>
    private void SpawnPlacedItem()
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            if (NetView != null)
            {
                int sceneViewId = NetManager.AllocateSceneViewID();

                // The view id is sent as a short, so ids outside the short range would not arrive
                // intact.
                NetView.RPC("RPC_PlaceableItemSpawnItem", NetTargets.All, new object[] { (short)sceneViewId, gameObject.transform.position });
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "RPC_PlaceableItemSpawnItem - Sending this.gameObject = {0}:{1}, sceneViewID={2} spawnPos={3}", this.gameObject.name, this.NetView.netViewID, sceneViewId, this.gameObject.transform.position.ToString());
            }
            else
            {
                Debug.LogFormat(gameObject, "PlaceableItem.RPC_PlaceableItemSpawnItem - NetView component missing or not Owner of {0}", gameObject.name);
            }
        }
        else
        {
            if (!NetManager.isMasterClient)
            {
                if (NetView != null)
                {
                    if (NetView.isMine)
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "SpawnPlacedItem - Client Request Spawn - Sending this.gameObject = {0}:{1} spawnPos={2}", this.gameObject.name, this.NetView.netViewID, this.gameObject.transform.position.ToString());
                        NetView.RPC("RPC_PlaceableItemSpawnItemOnMaster", NetTargets.MasterClient, new object[] { gameObject.transform.position });
                    }
                }
            }
        }
    }

    [PunRPC]
    public void RPC_PlaceableItemSpawnItemOnMaster(Vector3 spawnPos)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "RPC_PlaceableItemSpawnItemOnMaster - Received by this.gameObject = {0}:{1} spawnPos={2}", this.gameObject.name, this.NetView.netViewID, spawnPos.ToString());

        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            if (NetView != null)
            {
                int sceneViewId = NetManager.AllocateSceneViewID();

                NetView.RPC("RPC_PlaceableItemSpawnItem", NetTargets.All, new object[] { (short)sceneViewId, spawnPos });
            }
            else
            {
                Debug.LogFormat(gameObject, "PlaceableItem.RPC_PlaceableItemSpawnItemOnMaster - NetView component missing or not Owner of {0}", gameObject.name);
            }
        }
    }

    /// <summary>
    /// Runs on every client with the same view id so the placed object is networked identically
    /// everywhere.
    /// </summary>
    [PunRPC]
    public void RPC_PlaceableItemSpawnItem(short sceneViewID, Vector3 spawnPos)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "RPC_PlaceableItemSpawnItem - Received by this.gameObject = {0}:{1}, sceneViewID = {2} spawnPos={3}", this.gameObject.name, this.NetView.netViewID, sceneViewID, spawnPos.ToString());

        SpawnPlacedItem((int)sceneViewID, spawnPos);
    }

    /// <summary>
    /// Every client runs this, including the ammo decrement, so each copy of this item counts its
    /// own ammo in step.
    /// </summary>
    public virtual GameObject SpawnPlacedItem(int sceneViewID, Vector3 spawnPos)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "SpawnPlacedItem - {0}:{1}, sceneViewID = {2} m_placedItemPrefab={3} spawnPos={4}", this.gameObject.name, this.NetView.netViewID, sceneViewID, m_placedItemPrefab, spawnPos.ToString());

        GameObject placedItemObject = NetHelpers.Instantiate(sceneViewID, m_placedItemPrefab, spawnPos, Quaternion.identity);
        if (placedItemObject != null)
        {
            Rigidbody itemBody = placedItemObject.GetComponent<Rigidbody>();
            Collider itemCollider = placedItemObject.GetComponent<Collider>();
            PlacedRemoteDevice placedRemoteDevice = placedItemObject.GetComponent<PlacedRemoteDevice>();
            placedItemObject.AddComponent<ItemOutline>().Init(
                this,
                () => RenderOutline.kColourForType[RenderOutline.Type.Armed],
                (CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer) => ItemOutline.ShouldStandOutRet.YesOnSameFloor,
                (GameCamera gameCamera) => true
            );

            // disable unneeded components on placed item
            if (itemBody != null)
            {
                itemBody.isKinematic = true;
            }

            if (itemCollider != null)
            {
                itemCollider.isTrigger = true;
            }

            RaycastHit raycastHit = new RaycastHit();
            Vector3 rayDir = new Vector3();
            float rayLength = 1.0f;

            // Apply item forward rotation to position to drop item right in front of local player that is holding it not in front of all players
            Vector3 forwardRayPosition = new Vector3(spawnPos.x, spawnPos.y + 1f, spawnPos.z) + this.transform.forward / 4.25f;

            if (m_PlaceDirection == PlaceDirection.Down)
            {
                DownRay(out rayDir, out rayLength);

                // Find Place Location...
                raycastHit = FindValidPlaceLocation(rayDir, forwardRayPosition, rayLength);
            }
            else if (m_PlaceDirection == PlaceDirection.Forward)
            {
                ForwardRay(owner, out rayDir, out rayLength);

                // Find Place Location...
                raycastHit = FindValidPlaceLocation(rayDir, forwardRayPosition, rayLength);
            }
            else if (m_PlaceDirection == PlaceDirection.DownAndForward)
            {
                ForwardRay(owner, out rayDir, out rayLength);

                // Find Place Location...
                raycastHit = FindValidPlaceLocation(rayDir, forwardRayPosition, rayLength);

                // Need to try down instead because it is not always valid to place in front of the user...
                if (raycastHit.collider == null)
                {
                    DownRay(out rayDir, out rayLength);

                    // Find Place Location...
                    raycastHit = FindValidPlaceLocation(rayDir, forwardRayPosition, rayLength);
                }
            }

            // If there has been no hit, it was because no valid place could be found...
            // which means we must not reduce the number of mines available to pick up.
            if (raycastHit.collider != null)
            {
                // Adjust the placed item position and rotation to lie flat on whatever it was placed on.
                placedItemObject.transform.rotation = Quaternion.FromToRotation(Vector3.right, raycastHit.normal);
                placedItemObject.transform.position = new Vector3(raycastHit.point.x, raycastHit.point.y, raycastHit.point.z);

                // floor placement - set all placed items to same multi floor used by placing player
                if (placedRemoteDevice != null && placedRemoteDevice.m_floorFilter != null)
                {
                    if (m_ownerFloorFilter != null)
                    {
                        placedRemoteDevice.m_floorFilter.SetFloor(m_ownerFloorFilter, FloorFilter.SetFloorReason.Relocate, true);
                    }
                    else
                    {
                        placedRemoteDevice.m_floorFilter.SetFloor(MultiFloor.LayerToFloorNumber(gameObject.layer), FloorFilter.SetFloorReason.Relocate, true);
                    }
                }
                else
                {
                    Helpers.ChangeLayersRecursively(placedItemObject.transform, gameObject.layer, placedItemObject.layer, true);
                }

                PlacedItem placedItem = placedItemObject.GetComponentInChildren<PlacedItem>();
                if (placedItem != null)
                {
                    placedItem.SetOwner(m_currentOrLastOwnerMovingEntity.gameObject);
                    placedItem.SetSpawner(this);
                    placedItem.SetOwnerItemType(m_itemType);
                }

                // Pre-decrement: with 5 starting ammo, the fifth successful placement reaches zero
                // and drops the item. A count already at zero would go negative and never match.
                if (--m_remainingAmmoCount == 0)
                {
                    if (m_disableOnOutOfAmmo)
                    {
                        DropAndDestroy();
                    }
                }
            }

            AffectFromPointVolume[] affectFromPointVolumeComponents = placedItemObject.GetComponentsInChildren<AffectFromPointVolume>(true);

            if (affectFromPointVolumeComponents != null)
            {
                for (int i = 0; i < affectFromPointVolumeComponents.Length; i++)
                {
                    // Placed volumes get the same tuning set (upgraded or base) as the item that
                    // placed them.
                    affectFromPointVolumeComponents[i].ApplyTuneableItemValues(Upgraded ? m_upgradeValues : m_baseValues);
                }
            }
        }

        if (placedItemObject != null)
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupPlaceableItem, this.gameObject, "SpawnPlacedItem - {0}:{1}, spawnPos={2} placedItemObject={3}", this.gameObject.name, this.NetView.netViewID, spawnPos.ToString(), placedItemObject.transform.position.ToString());
        }

        return placedItemObject;
    }

    #region Item Rays

    /// <summary>
    /// Uses the owner's facing, not this item's, and a short 0.5 reach.
    /// </summary>
    public static void ForwardRay(GameObject castObject, out Vector3 rayDir, out float rayLength)
    {
        rayDir = castObject.transform.forward;
        rayLength = 0.5f;
    }

    private void DownRay(out Vector3 rayDir, out float rayLength)
    {
        rayDir = -Vector3.up;
        rayLength = 3f;
    }

    /// <summary>
    /// Shared by all placeable items, so FindValidPlaceLocation is not reentrant; it is only valid
    /// while the main thread owns it.
    /// </summary>
    private static RaycastHit[] allRaycastHit = new RaycastHit[MaxRaycastHits];

    /// <summary>
    /// Returns the nearest hit on a collider tagged StaticObject within rayLength, or a default hit
    /// with a null collider when none qualifies; hits are not sorted, hence the minimum search.
    /// </summary>
    public static RaycastHit FindValidPlaceLocation(Vector3 rayDir, Vector3 forwardRayPosition, float rayLength)
    {
        RaycastHit raycastHit = new RaycastHit();

        Ray downRay = new Ray(forwardRayPosition, rayDir);
        int numHits = Physics.RaycastNonAlloc(downRay, allRaycastHit, rayLength);

        if (numHits > 0)
        {
            float minDistance = rayLength;

            for (int i = 0; i < numHits; i++)
            {
                RaycastHit curHit = allRaycastHit[i];

                // Make sure the surface we are placing the item on is a static object
                // as moving objects we can't react well to (e.g. doors).
                if (curHit.collider.CompareTag("StaticObject") && curHit.distance < minDistance)
                {
                    raycastHit = curHit;
                    minDistance = raycastHit.distance;
                }
            }
        }

        return raycastHit;
    }

    #endregion

    protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);
        // NOTE: copy new values here as required
        if (tuneableItemsValues.m_explosiveRadius.HasValue)
        {
            m_tunedBlastRadius = tuneableItemsValues.m_explosiveRadius.Value;
        }

        if (tuneableItemsValues.m_ammoCrateAmout.HasValue)
        {
            m_ammoCrateAmount = tuneableItemsValues.m_ammoCrateAmout.Value;
        }
    }

    protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);

        if (tuneableItemsValues != null)
        {
            // NOTE: check for null before overwriting with untuned values
            if (!tuneableItemsValues.m_explosiveRadius.HasValue)
            {
                tuneableItemsValues.m_explosiveRadius = m_tunedBlastRadius;
            }

            if (!tuneableItemsValues.m_ammoCrateAmout.HasValue)
            {
                tuneableItemsValues.m_ammoCrateAmout = m_ammoCrateAmount;
            }
        }
    }
}
