using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;

// To facilitate network-synced audio, a TriggerInteractAudio component can be attached to an object.
// When the trigger is activated, TriggerActivated() is expected to be called on each peer.
// The result is an RPC that is sent to all users (one of which is the self user), resulting in the audio
// to play at the same time on all peers.

[RequireComponent(typeof(NetView))]
public class TriggerInteractAudio : global::Photon.PhotonGenericDeterministicUpdateObject
{
    public string m_clipName;
    public bool m_clipHasActivateSound = false;

    private NetView m_netView;
    private AudioManager m_audioManager;
    private AudioLocation m_audioLocation;

    private bool m_activated = false;

    KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

    AudioClipInstance m_audioClipInstance = new AudioClipInstance();

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    private AudioLocation AudioLocation
    {
        get
        {
            if (m_audioLocation == null)
            {
                // Created lazily from the pool at the object's position at first use. Later moves
                // of the object do not update it.
                m_audioLocation = PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -1f, 2f, false, gameObject.transform.position, false, false);
            }
            return m_audioLocation;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_netView = gameObject.GetComponent<NetView>();
    }

    protected override void OnDestroy()
    {
        StopAudioClip();
        base.OnDestroy();
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Clears the activated flag once the clip finishes, so a later hold can play its start
        // sound again.
        if(m_activated && m_audioClipInstance != null && !m_audioManager.IsPlaying(m_audioClipInstance))
        {
            m_activated = false;
        }
    }

    public void TriggerActivated()
    {
        if (m_netView != null)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, gameObject, "TriggerActivated - Sending from this.gameObject = {0}, m_netView.netViewID = {1}", gameObject.name, m_netView.netViewID);
            }

            // Goes to All, so the sender also plays the sound through this same RPC instead of
            // playing it locally.
            m_netView.RPC("RPC_TriggerActivate", NetTargets.All);
        }
        else
        {
            DebugHelpers.LogErrorFormatOnceOnly(this, "TriggerActivated : NetView component missing from {0}", gameObject.name);
        }
    }

    [PunRPC]
    public void RPC_TriggerActivate()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, gameObject, "RPC_TriggerActivate - Received by this.gameObject = {0}, m_netView.netViewID = {1}", gameObject.name, m_netView.netViewID);
        }

        if(m_audioManager == null)
        {
            // TriggerHoldBegun may never have run on remote peers, so the audio manager is looked
            // up here as well.
            m_audioManager = (AudioManager)PersistentScripts.AudioManager;
        }

        if(m_clipHasActivateSound)
        {
            // If the hold sound is still playing, progress is pushed to 1 so it finishes, rather
            // than starting a second copy.
            if(m_audioClipInstance == null || !m_audioManager.IsPlaying(m_audioClipInstance))
            {
                m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetInt(1));
                m_audioManager.Play(m_clipName, AudioManager.Category.SFX, false, AudioLocation, false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
            }
            else
            {
                m_audioManager.SetAudioParameter(m_audioClipInstance, "Progress", new AudioParameterValue().SetFloat(1f));
            }
        }
        else
        {
            // Handling for entities that only play looping SFX while 'Holding'
            switch (m_clipName)
            {
                // These clips only loop while held, so activation stops them instead of playing
                // anything.
                case "Int_Typing":
                case "Int_PlantDevice":
                case "Int_AlarmBox":
                case "Int_DisableGlobalAlarm":
                case "Int_Paper":
                case "Int_Plastic":
                    StopAudioClip();
                    break;

                default:
                    break;
            }
        }

        // Set to true, so the next time HoldTime runs and TriggerHoldBegun call is attempted, we skip playing the SFX.
        // Seemed to be a timing issue between catching up to server and machine locally notifying it began due to pressing the button.
        // Playing the TriggerActivated could happen before the TriggerHoldBegun sfx, because of tardiness when catching up to server time.
        m_activated = true;
    }

    // NOTE: These two particular functions should not be synced to the server, just played locally, to beging
    //       the 'progress bar' of the interactive sound that may syncd on release (i.e. the SFX will play locally, straight away,
    //       but will 'sync' for the other people to hear it).

    public void TriggerHoldBegun()
    {
        // Skipped while the activated flag is set, so a late hold start does not replay the sound
        // after activation.
        if(!m_activated)
        {
            if(m_audioManager == null)
            {
                m_audioManager = (AudioManager)PersistentScripts.AudioManager;
            }
            m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetInt(0));
            m_audioManager.Play(m_clipName, AudioManager.Category.SFX, false, AudioLocation, false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
        }
    }

    public void TriggerHoldCancelled()
    {
        StopAudioClip();
    }

    private void StopAudioClip()
    {
        // The manager is null until a play call has run, so stopping before any sound does
        // nothing.
        if(m_audioManager != null && m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            m_audioManager.Stop(m_audioClipInstance);
        }
    }
}
