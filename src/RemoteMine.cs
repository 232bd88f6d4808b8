/*
 * Runs a two-state remote mine. In the Place state Use calls base.Use and switches to Detonate. In
 * the Detonate state Use starts the placed item's own Detonate coroutine, plays the trigger sound,
 * forgets the placed item and switches back to Place. Remote copies follow through two RPCs
 * carrying the net view id. On the local or unnetworked instance, DUOUpdate starts PipControl on a
 * CoroutineHoster. PipControl shows a picture-on-picture view of the mine, closes it two seconds
 * after BeenDetonated (or at once if DestroyPIP is set), then clears both flags. SpawnPlacedItem
 * also passes the spawned collider to ElevatorCarriage.
 */
using System.Collections;
using UnityEngine;

public class RemoteMine : PlaceableItem
{
    /// <summary>
    /// Set by SpawnPlacedItem and cleared as soon as a detonation starts, so one placed mine is
    /// detonated only once.
    /// </summary>
    private PlacedItem m_lastPlacedItem;
    private RemoteUseState m_currentState;
    public GameObject m_DetonatorObject;
    /// <summary>
    /// Static, so these sprites are shared by all mines and loaded once by the first Start.
    /// </summary>
    private static Sprite m_selectedDetonatorSprite;
    private static Sprite m_unselectedDetonatorSprite;
    /// <summary>
    /// Non-null while PipControl is hosted. DUOUpdate checks it for null so that a second view
    /// coroutine is never started.
    /// </summary>
    private CoroutineHoster m_coroutineHoster;
    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Set when the owner is lost or the item is disabled before detonation. PipControl then closes
    /// the view without its delay.
    /// </summary>
    private bool m_destroyPIP = false;
    public bool DestroyPIP
    {
        get { return m_destroyPIP; }
    }

    /// <summary>
    /// Set on detonation. It is both PipControl's normal end signal and OnDisable's test.
    /// </summary>
    private bool m_beenDetonated = false;
    public bool BeenDetonated
    {
        get { return m_beenDetonated; }
    }
    protected override void Start()
    {
        base.Start();
        // Cleared here. Use and the detonate RPC call DropAndDestroy once ammo reaches zero after
        // a detonation.
        m_disableOnOutOfAmmo = false;

        if (m_selectedDetonatorSprite == null)
        {
            m_selectedDetonatorSprite = Resources.Load<Sprite>("Items/Remote_Detonator_HUD_On");
        }

        if (m_unselectedDetonatorSprite == null)
        {
            m_unselectedDetonatorSprite = Resources.Load<Sprite>("Items/Remote_Detonator_HUD_Off");
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Place uses hold and Detonate uses press. The value is reapplied on every update, so a
        // state change from Use or an RPC takes effect on the next update.
        switch (m_currentState)
        {
            case RemoteUseState.Place:
                use_Type = Interaction_Type.hold;
                break;
            case RemoteUseState.Detonate:
                use_Type = Interaction_Type.press;
                break;
        }

        // Only the local or unnetworked instance opens the view.
        if (NetView == null || NetView.isMine)
        {
            if (m_coroutineHoster == null && m_currentState == RemoteUseState.Detonate && owner != null)
            {
                m_coroutineHoster = CoroutineHoster.Create("RemoteMine", true, true);
                if (m_coroutineHoster != null)
                {
                    m_coroutineHoster.Run(PipControl(this));
                }
            }
        }
        // Losing the owner makes PipControl remove the view immediately.
        if (owner == null)
        {
            m_destroyPIP = true;
        }
    }

    public override void Use()
    {

        switch (m_currentState)
        {
            case RemoteUseState.Place:
                {
                    base.Use();

                    // Set the state to detonate 
                    m_currentState = RemoteUseState.Detonate;
                    // Only the owning networked instance broadcasts. Other copies switch state in
                    // RPC_RemoteMinePlace.
                    if (NetView != null && NetView.isMine)
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RemoteMine:use: Place Remote Mine {0}: m_netView = {1}",
                            gameObject.name, NetView.netViewID);
                        NetView.RPC("RPC_RemoteMinePlace", NetTargets.Others, (short)NetView.netViewID);
                    }
                    break;
                }
            case RemoteUseState.Detonate:
                {
                    if (m_currentOrLastOwnerMovingEntity != null && m_currentOrLastOwnerMovingEntity.Inventory != null)
                    {

                        // There is no wait guard here. Clearing m_lastPlacedItem below is enough
                        // to stop a repeat press.
                        if (m_lastPlacedItem != null)
                        {
                            if (NetView != null && NetView.isMine)
                            {
                                DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RemoteMine:use: Detonate Remote Mine {0}: m_netView = {1}",
                                    gameObject.name, NetView.netViewID);
                                NetView.RPC("RPC_RemoteMineDetonate", NetTargets.Others, (short)NetView.netViewID);
                            }
                            // Runs on the placed item, so the detonation continues even if
                            // DropAndDestroy below removes this item.
                            m_lastPlacedItem.StartCoroutine(m_lastPlacedItem.Detonate());
                            PlayDetonateSound();
                            m_beenDetonated = true;
                            m_currentState = RemoteUseState.Place;
                            // Forgetting the mine means a second press does nothing until another
                            // is placed.
                            m_lastPlacedItem = null;

                            if (remainingAmmo == 0)
                            {
                                DropAndDestroy();
                            }

                            // Usage is counted only on local detonations, not in the RPC path.
                            if (m_playerStats != null)
                            {
                                m_playerStats.ItemUsed(m_itemType);
                            }
                        }

                    }
                    else
                    {
                        Debug.LogError("Trying to start coroutine on an item with a null owner inventory", gameObject);
                    }
                    break;
                }
        }
    }

    public override GameObject SpawnPlacedItem(int sceneViewID, Vector3 spawnPos)
    {
        GameObject go = base.SpawnPlacedItem(sceneViewID, spawnPos);
        if (go != null)
        {
            m_lastPlacedItem = go.GetComponentInChildren<PlacedItem>();
            // Unlike the placed item lookup, this reads a collider on the spawned root only, not
            // on its children.
            Collider myCollider = go.GetComponent<Collider>();
            if(myCollider != null)
            {
                // Passes the collider to ElevatorCarriage, but only when the spawned root has one.
                ElevatorCarriage.HandleItemSpawnedInCarriages(myCollider);
            }
        }
        return go;
    }

    public override Sprite GetSprite(bool selected)
    {
        switch (m_currentState)
        {
            case RemoteUseState.Place:
                return base.GetSprite(selected);
            case RemoteUseState.Detonate:
                // In Detonate the HUD shows the detonator sprites. Otherwise it shows the base
                // item sprite.
                return selected ? m_selectedDetonatorSprite : m_unselectedDetonatorSprite;
        }
        return base.GetSprite(selected);
    }

    public void RemovePictureOnPicture(GameObject pipObject)
    {
        if (pipObject != null)
        {
            Destroy(pipObject);
        }
    }


    /// <summary>
    /// Acts only on the local or unnetworked instance and only when no view exists yet.
    /// </summary>
    public void CreatePictureOnPicture(ref GameObject pipObject)
    {
        if (NetView == null || NetView.isMine)
        {
            if (pipObject == null)
            {
                if (m_currentState == RemoteUseState.Detonate && m_lastPlacedItem != null)
                {
                    // Frames the parent of the placed item's object, so that object must have a
                    // parent here.
                    pipObject = CameraShow.Create(m_lastPlacedItem.gameObject.transform.parent.gameObject, new Collider[0], new float[1], float.PositiveInfinity, 2.0f,
                        CameraShow.CameraPullType.Disallow, LocalisationID.PIPREASON_REMOTEMINE, CameraShow.CameraShowPriority.Remote);
                }
                else
                {
                    // With nothing to show, the hoster is stopped and dropped and both flags are
                    // cleared.
                    ResetRemoteMinePIPValues();
                }
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Disabling before detonation closes the view at once. After detonation the view finishes
        // its hold.
        if (!m_beenDetonated)
        {
            m_destroyPIP = true;
        }
    }

    /// <summary>
    /// Only the detonate action can be used in a vent.
    /// </summary>
    public override bool CanUseInVent()
    {
        return m_currentState == RemoteUseState.Detonate;
    }

    private IEnumerator PipControl(RemoteMine remoteMine)
    {
        GameObject m_pipObject = null;
        CreatePictureOnPicture(ref m_pipObject);
        // Ends on detonation rather than on a distraction timer, because the mine's effect is
        // started by Detonate.
        while (!remoteMine.BeenDetonated && !remoteMine.DestroyPIP)
        {
            yield return null;
        }
        // A detonation keeps the view two seconds longer. A forced end removes it straight away.
        if (!remoteMine.DestroyPIP)
        {
            yield return new WaitForSeconds(2.0f);
        }
        RemovePictureOnPicture(m_pipObject);
        // The reset drops the hoster, so DUOUpdate can start a new view after the next placement.
        remoteMine.ResetRemoteMinePIPValues();
    }

    public void ResetRemoteMinePIPValues()
    {
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
            m_coroutineHoster = null;
        }

        m_beenDetonated = false;
        m_destroyPIP = false;
    }

    /// <summary>
    /// Plays the trigger sound at the owner. Both the local and the RPC detonation call it.
    /// </summary>
    private void PlayDetonateSound()
    {
        audioManager.Play("Wpn_TriggerRemote", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(owner));
    }

    [PunRPC]
    public void RPC_RemoteMinePlace(short mineNetViewId)
    {
        // The id is only logged. The state switches to Detonate whatever id arrives.
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteMinePlace m_netView = {0} mineNetViewId = {1}",
            NetView.netViewID, mineNetViewId);

        m_currentState = RemoteUseState.Detonate;
    }

    [PunRPC]
    public void RPC_RemoteMineDetonate(short mineNetViewId)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteMineDetonate m_netView = {0} mineNetViewId = {1}",
            NetView.netViewID, mineNetViewId);
        // Acts only when the sender's id matches this copy and a mine is known, and it does not
        // count usage.
        if (NetView.netViewID == mineNetViewId && m_lastPlacedItem != null)
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteMineDetonate : Trigger Remotemine: {0}  m_netView = {1} mineNetViewId = {2}", gameObject.name, NetView.netViewID, mineNetViewId);

            m_lastPlacedItem.StartCoroutine(m_lastPlacedItem.Detonate());
            m_beenDetonated = true;
            m_currentState = RemoteUseState.Place;
            m_lastPlacedItem = null;
            PlayDetonateSound();

            if (remainingAmmo == 0)
            {
                DropAndDestroy();
            }
        }
    }

    /// <summary>
    /// Defines the two states that switch Use between placing and detonating.
    /// </summary>
    private enum RemoteUseState
    {
        Place,
        Detonate
    }
}
