/*
 * Runs a two-state placeable item that places a distraction and later triggers it remotely. In the
 * Place state Use calls base.Use and switches to Detonate. In the Detonate state Use activates the
 * placed item's Distraction, waits its distraction time, then destroys the placed object and
 * switches back to Place. Remote copies follow the state through two RPCs that carry the net view
 * id. On the local or unnetworked instance, DUOUpdate starts PipControl on a CoroutineHoster.
 * PipControl shows a picture-on-picture view of the placed item and removes it when
 * DistractionOver or DestroyPIP is set, then resets the shared flags.
 */
using System.Collections;
using UnityEngine;

public class RemoteDistraction : PlaceableItem
{
    /// <summary>
    /// Set by SpawnPlacedItem. DetonateAfterDelay clears it only if it still points at the item
    /// that coroutine destroyed.
    /// </summary>
    private PlacedItem m_lastPlacedItem;
    /// <summary>
    /// Clip name taken from tuneable values. While it is null, SpawnPlacedItem leaves the
    /// Distraction's own clip name unchanged.
    /// </summary>
    private string m_distractionSound;
    /// <summary>
    /// Starts as Place, the first enum member, so the first Use on a fresh item places.
    /// </summary>
    private RemoteUseState m_currentState;
    /// <summary>
    /// Set when DetonateAfterDelay starts and cleared after its wait, when the placed object is
    /// destroyed. While it is set, Use ignores detonate presses.
    /// </summary>
    private bool m_waitingToDetonate;
    public GameObject m_DetonatorObject;
    /// <summary>
    /// Static, so both sprites are shared by all instances and loaded once by whichever Start runs
    /// first.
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
    /// Set when the owner is lost or the item is disabled before detonation. PipControl then
    /// removes the view without its two-second hold.
    /// </summary>
    private bool m_destroyPIP = false;
    public bool DestroyPIP
    {
        get { return m_destroyPIP; }
    }

    /// <summary>
    /// Set by DetonateAfterDelay once its wait ends. This is the signal that ends PipControl the
    /// normal way.
    /// </summary>
    private bool m_distractionOver = false;
    public bool DistractionOver
    {
        get { return m_distractionOver; }
    }

    /// <summary>
    /// Set by a local or RPC detonation. OnDisable reads it so that disabling the item after
    /// detonation does not cut the view short.
    /// </summary>
    private bool m_beenDetonated = false;
    public bool BeenDetonated
    {
        get { return m_beenDetonated; }
    }
    protected override void Start()
    {
        base.Start();
        // Cleared here. Running out of ammo is handled instead in Use and in the detonate RPC,
        // which call DropAndDestroy after the detonation has started.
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
        // state change made by Use or an RPC takes effect on the next update.
        switch (m_currentState)
        {
            case RemoteUseState.Place:
                use_Type = Interaction_Type.hold;
                break;
            case RemoteUseState.Detonate:
                use_Type = Interaction_Type.press;
                break;
        }

        // Only the local or unnetworked instance opens the view. Remote copies change state but
        // never create one.
        if (NetView == null || NetView.isMine)
        {
            // Requiring an owner stops an ownerless item from starting a view that the check below
            // would flag for removal straight away.
            if (m_coroutineHoster == null && m_currentState == RemoteUseState.Detonate && owner != null)
            {
                m_coroutineHoster = CoroutineHoster.Create("RemoteDistraction", true, true);
                if (m_coroutineHoster != null)
                {
                    m_coroutineHoster.Run(PipControl(this));
                }
            }            
        }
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

                    // Only the owning networked instance broadcasts. Others reach Detonate through
                    // RPC_RemoteDistractionPlace. Offline (NetView null) no RPC is sent.
                    if (NetView != null && NetView.isMine)
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RemoteMine:use: Place Remote Mine {0}: m_netView = {1}",
                            gameObject.name, NetView.netViewID);
                        NetView.RPC("RPC_RemoteDistractionPlace", NetTargets.Others, (short)NetView.netViewID);
                    }
                    break;
                }
            case RemoteUseState.Detonate:
                {
                    // Without an owner that has an inventory, nothing is detonated and an error is
                    // logged.
                    if (m_currentOrLastOwnerMovingEntity != null && m_currentOrLastOwnerMovingEntity.Inventory != null)
                    {

                        // Ignores the press if nothing has been placed or an earlier detonation is
                        // still inside its wait.
                        if (m_lastPlacedItem != null && !m_waitingToDetonate)
                        {
                            if (NetView != null && NetView.isMine)
                            {
                                DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RemoteDistraction:use: Detonate Remote Distraction {0}: m_netView = {1}",
                                gameObject.name, NetView.netViewID);
                                NetView.RPC("RPC_RemoteDistractionDetonate", NetTargets.Others, (short)NetView.netViewID);
                            }
                            
                            // The coroutine runs on the placed item, not on this item. It
                            // therefore keeps running through DropAndDestroy below, and it stops
                            // only if the placed object itself goes away.
                            m_lastPlacedItem.StartCoroutine(DetonateAfterDelay());
                            m_beenDetonated = true;
                            // Returning to Place lets the next Use place again.
                            m_currentState = RemoteUseState.Place;

                            // With no ammo left nothing more can be placed, so the item is dropped
                            // once its last placed item is detonated.
                            if (remainingAmmo == 0)
                            {
                                DropAndDestroy();
                            }

                            // Usage is counted only on local detonations. The RPC path never calls
                            // ItemUsed.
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
            // GetComponentInChildren also checks the root object itself before its children.
            m_lastPlacedItem = go.GetComponentInChildren<PlacedItem>();
            if (m_distractionSound != null)
            {
                // Searches from the root and includes inactive objects, because the Distraction
                // stays inactive until DetonateAfterDelay activates it.
                Distraction[] distraction = go.transform.root.gameObject.GetComponentsInChildren<Distraction>(true);
                // Only the first Distraction found gets the tuned clip. DetonateAfterDelay uses
                // the same first match.
                if (distraction.Length > 0)
                {
                    Distraction dist1 = distraction[0];
                    if (dist1 != null)
                    {
                        dist1.m_clipName = m_distractionSound;
                    }
                }
            }
        }
        return go;
    }



    IEnumerator DetonateAfterDelay()
    {
        audioManager.Play("Wpn_TriggerRemote", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(owner));
        m_waitingToDetonate = true;
        // The wait is one second when no Distraction is found. Otherwise it is replaced below.
        float waitTime = 1.0f;
        // Local copy, so the object destroyed after the wait is the one that was detonated, even
        // if m_lastPlacedItem changes during the wait.
        PlacedItem placedItem = m_lastPlacedItem;
        if (m_lastPlacedItem != null)
        {
            Distraction[] placedRemoteDistraction = m_lastPlacedItem.transform.root.gameObject.GetComponentsInChildren<Distraction>(true);
            if (placedRemoteDistraction.Length > 0)
            {
                Distraction distraction = placedRemoteDistraction[0];
                if (distraction != null)
                {
                    // With no target set, the distraction uses its own object and turns off object
                    // rotation.
                    if (distraction.m_distractionTargetObject == null)
                    {
                        distraction.m_distractionTargetObject = distraction.gameObject;
                        distraction.UseDistractionObjectRotate = false;
                    }

                    distraction.gameObject.SetActive(true);

                    // The wait follows the distraction's own time. For example, m_distractionTime
                    // 5 gives a 5-second wait, after which PipControl holds the view 2 more
                    // seconds.
                    waitTime = distraction.m_distractionTime;
                }
            }
        }

        yield return new WaitForSeconds(waitTime);
        // Set even if the placed item has already gone, so PipControl can still finish.
        m_distractionOver = true;
        if (placedItem != null)
        {
            m_waitingToDetonate = false;
            Destroy(placedItem.transform.root.gameObject);
            // Cleared only if no newer placed item has replaced the one just destroyed.
            if (m_lastPlacedItem == placedItem)
            {
                m_lastPlacedItem = null;
            }
        }


    }

    /// <summary>
    /// In Detonate the HUD shows the detonator sprites. Otherwise it shows the base item sprite.
    /// </summary>
    public override Sprite GetSprite(bool selected)
    {
        switch (m_currentState)
        {
            case RemoteUseState.Place:
                return base.GetSprite(selected);
            case RemoteUseState.Detonate:
                return selected ? m_selectedDetonatorSprite : m_unselectedDetonatorSprite;
        }
        // Covers any state value outside the two cases above.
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
                        CameraShow.CameraPullType.Disallow, LocalisationID.PIPREASON_REMOTEDISTRACT, CameraShow.CameraShowPriority.Remote);
                }
                else
                {
                    // With nothing to show, the hoster is stopped and dropped and the flags are
                    // cleared.
                    ResetRemoteDistractionPIPValues();
                }
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Disabling before detonation forces the view to close immediately. After detonation the
        // view finishes its normal hold.
        if (!m_beenDetonated)
        {
            m_destroyPIP = true;
        }
    }

    /// <summary>
    /// Only the detonate action can be used in a vent. Placing cannot.
    /// </summary>
    public override bool CanUseInVent()
    {
        return m_currentState == RemoteUseState.Detonate;
    }

    protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);

        // A null tuned sound keeps the current clip name.
        if (tuneableItemsValues.m_distractionSound != null)
        {
            m_distractionSound = tuneableItemsValues.m_distractionSound;
        }
    }

    protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);
        if (tuneableItemsValues != null)
        {
            // Only fills a missing sound, so a value already in the tuneable set is never
            // overwritten.
            if (tuneableItemsValues.m_distractionSound == null)
            {
                tuneableItemsValues.m_distractionSound = m_distractionSound;
            }
        }
    }

    /// <summary>
    /// The argument is always this at the one call site, so the flags read here are this item's
    /// own.
    /// </summary>
    private IEnumerator PipControl(RemoteDistraction remoteDistraction)
    {
        GameObject m_pipObject = null;
        CreatePictureOnPicture(ref m_pipObject);
        // Polls once per frame until the distraction ends or removal is forced.
        while (!remoteDistraction.DistractionOver && !remoteDistraction.DestroyPIP)
        {
            yield return null;
        }
        // A normal end keeps the view for two more seconds. A forced end removes it at once.
        if (!remoteDistraction.DestroyPIP)
        {
            yield return new WaitForSeconds(2.0f);
        }
        RemovePictureOnPicture(m_pipObject);
        // The reset drops the hoster, so DUOUpdate can start a new view after the next placement.
        remoteDistraction.ResetRemoteDistractionPIPValues();
    }

    public void ResetRemoteDistractionPIPValues()
    {
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
            m_coroutineHoster = null;
        }
        
        m_destroyPIP = false;
        m_distractionOver = false;
        m_beenDetonated = false;
    }

    /// <summary>
    /// Use reports usage itself through ItemUsed when a local detonation starts.
    /// </summary>
    protected override bool CanTrackItemUse()
    {
        return false;
    }

    [PunRPC]
    public void RPC_RemoteDistractionPlace(short mineNetViewId)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteDistractionPlace m_netView = {0} mineNetViewId = {1}",
        NetView.netViewID, mineNetViewId);

        m_currentState = RemoteUseState.Detonate;
    }

    [PunRPC]
    public void RPC_RemoteDistractionDetonate(short mineNetViewId)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteDistractionDetonate m_netView = {0} mineNetViewId = {1}",
        NetView.netViewID, mineNetViewId);
        // Acts only when the sender's id matches this copy and a placed item is known. Unlike Use,
        // it does not check m_waitingToDetonate and does not count usage.
        if (NetView.netViewID == mineNetViewId && m_lastPlacedItem != null)
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "RPC_RemoteDistractionDetonate : Trigger Remotedistraction: {0}  m_netView = {1} mineNetViewId = {2}", 
                gameObject.name, NetView.netViewID, mineNetViewId);

            m_lastPlacedItem.StartCoroutine(DetonateAfterDelay());
            m_beenDetonated = true;
            m_currentState = RemoteUseState.Place;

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
