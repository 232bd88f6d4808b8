/*
 * Plays and updates pooled sound voices for FMOD events, FMOD snapshots and Unity audio. Awake
 * builds a fixed pool of MaxAudioSources slots, each holding one source of each backend. It then
 * loads clip definitions from a base64-encoded JSON resource into named IClip objects. Play takes
 * a free slot from m_activeList, binds the source that matches the clip type, places the sound
 * against the registered listeners, sets volume, pitch and parameters, and starts it. Callers keep
 * an AudioClipInstance, which names the slot by array index plus unique id. DUOUpdate walks
 * m_updateList each frame to handle pausing, finished sounds, position, smoothed volume and the
 * threat delegate, and a few round-robin cleanup passes stop finished sounds that are outside that
 * list.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;


/// <summary>
/// This class is responsible for the playing and updating of 2D and 3D sounds. It drives ISource, which all audio sources derive from.
/// The types of sound supported are Unity audio and FMOD audio (events and snapshots).
/// *Clips* are instances of IClip which have their data from a IClipData = they are basically a 'bank' of sounds
/// they have a 'name' as a string such as 'BTN_GENERAL_UI_CLICK'. These correspond to designer defined 
/// audio events which determine the data in each FMOD bank. These data files are serialised into one json file.
/// 
/// *sources* are instances of ISouce which play the clips. Updating calls are cached if values have not changed.
/// 
/// *Locations* are 3D positions that are either 'in world' or not. Unity 2D sound is 'NotInWorld', whereas 3D is 'InWorld'. 
/// Locations have the positional information for a sound, which they communicate as well as thier 'type'
/// 
/// *Audio listeneners* are managed by the audio manager. They can be played over the PIP screen.
/// They determine how loud a sound is via AudioLocation. 
/// 
/// *Environment* is used to to make sounds sound 'occluded', reducing the volume of sound that is out of line of sight of listeners.
/// </summary>

public class AudioManager : GenericDeterministicUpdateObject
{
	// Public types --------------------------------------------------------------------------------
	public class AudioSourceData
	{
		/// <summary>
		/// The source in use for this slot, chosen by SetAudioSource from the three owned sources;
		/// it is null while the slot is free.
		/// </summary>
		public ISource m_source;
		/// <summary>
		/// Compared against AudioClipInstance.UniqueId in GetInstanceData, so a handle to a slot
		/// that has since been reused for another sound no longer resolves.
		/// </summary>
		public long m_uniqueId;
		public Category m_category;
		public AudioLocation m_location;
		public IClip m_clip;
		public object m_metadata;
		public float m_volumeMultiplier;
		public bool m_playWhenPaused;
		/// <summary>
		/// Smoothed occlusion scaler: DUOUpdate moves it 10% toward the freshly computed value each
		/// frame.
		/// </summary>
		public float m_environmentScaler;
		/// <summary>
		/// Bit EXTRA_FLAGS_DONE_DELEGATE_FIRST_UPDATE is set once the threat delegate has fired for
		/// this sound. Play overwrites the whole field with the caller's extraFlags.
		/// </summary>
		public int m_extraFlags;
		/// <summary>
		/// The m_cached* fields hold the last values pushed to the source, so DUOUpdate can skip
		/// Pause, SetPosition and SetVolume calls when nothing changed.
		/// </summary>
		public bool m_cachedPaused;
        public Vector3 m_cachedPosition;
        public float m_cachedVolume;
        public float m_cachedPIPValue;

		private UnityAudioSource m_unityAudioSource;
		private FMODAudioSource m_fmodAudioSource;
		private FMODSnapshotSource m_fmodSnapshotSource;

		/// <summary>
		/// Slots are built once in Awake and keep all three backend sources for their lifetime;
		/// only m_source switches between them.
		/// </summary>
		public AudioSourceData( 
			UnityAudioSource unityAudioSource, 
			FMODAudioSource fmodAudioSource,
			FMODSnapshotSource fmodSnapshotSource )
		{
			m_unityAudioSource = unityAudioSource;
			m_fmodAudioSource = fmodAudioSource;
			m_fmodSnapshotSource = fmodSnapshotSource;
		}

		/// <summary>
		/// Picks the source by the clip's runtime type. A clip of any other type leaves m_source
		/// unchanged, which is null for a slot that has been released.
		/// </summary>
		public void SetAudioSource( IClip clip )
		{
			if( clip is UnityAudioClip )
			{
				m_source = m_unityAudioSource;
			}
			else if( clip is FMODAudioClip )
			{
				m_source = m_fmodAudioSource;
			}
			else if ( clip is FMODSnapshotClip )
			{
				m_source = m_fmodSnapshotSource;
			}
		}

		/// <summary>
		/// Clearing the clip detaches the source from the sound. The location is disposed only if
		/// it reports auto-dispose; otherwise whoever created it keeps ownership.
		/// </summary>
		public void Release()
		{
			if( m_source != null )
			{
				m_source.SetClip( null );
				m_source = null;
			}

			if( m_location != null )
			{
				if( m_location.ShouldAutoDispose() )
				{
					m_location.Dispose();
				}

				m_location = null;
			}
			
			m_clip = null;
			m_metadata = null;
		}
	}
	
	/// <summary>
	/// Values index m_userVolume and m_gamePhaseVolume, and NUM gives the length of those arrays.
	/// </summary>
	public enum Category
	{
		Music,
		SFX,
		VO,
		UI,
		Snapshot,
		NUM
	};

	public delegate void AudioSourceDelegate( AudioSourceData audioSourceData );
	/// <summary>
	/// Besides locating the listener, this delegate is the identity that RemoveAudioListener
	/// matches on.
	/// </summary>
	public delegate bool AudioListenerLocationTestPos( Vector3 testPos, out Vector3 pos );
	public enum AudioListenerType { Game, PIP };
	
	/// <summary>
	/// Lets the serializer build the concrete clip data class named by each entry's integer "type"
	/// field, since the dictionary values are declared as IClipData.
	/// </summary>
	public class IAudioClipDataConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return objectType == typeof(IClipData);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject outer = JObject.Load( reader );

			// The whole object is loaded first, so the full token can be re-read as the chosen
			// concrete type with the same serializer.
			IClipData.Type type = ( IClipData.Type ) outer["type"].Value<int> ();
			switch( type )
			{
			case IClipData.Type.Unity:
				return outer.ToObject< UnityAudioClipData >( serializer );

			case IClipData.Type.FMOD:
				return outer.ToObject< FMODAudioClipData >( serializer );

			case IClipData.Type.FMODSnapshot:
                return outer.ToObject<FMODSnapshotClipData>(serializer);
            }

			// Any type value not listed yields a null dictionary value.
			return null;
		}

		/// <summary>
		/// Read-only converter: with CanWrite false the serializer does not route writes through
		/// WriteJson.
		/// </summary>
		public override bool CanWrite
		{
			get { return false; }
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}

	// Private types -------------------------------------------------------------------------------
	private enum StopRet
	{
		/// <summary>
		/// Failure means the slot was not in the active part of m_activeList. The other two values
		/// tell a loop over m_updateList whether an entry was removed, so it can step its index
		/// back.
		/// </summary>
		Failure = 0,
		StoppedWasUpdaing = 1,
		StoppedWasNotUpdating = 2
	}
	
	public delegate bool AudioListenerLocation( out Vector3 pos );

	public class AudioListenerData
	{
		/// <summary>
		/// A PIP listener makes Play and DUOUpdate pass the HUD's PIP blend value to the source;
		/// any other type passes 0.
		/// </summary>
		public AudioListenerType m_type;
		public AudioListenerLocation m_getLocation;
		public AudioListenerLocationTestPos m_getLocationTestPos;

		public AudioListenerData( 
			AudioListenerType type, 
			AudioListenerLocation getLocation,
			AudioListenerLocationTestPos getLocationTestPos )
		{
			m_type = type;
			m_getLocation = getLocation;
			m_getLocationTestPos = getLocationTestPos;
		}
	}

	// Public functions ----------------------------------------------------------------------------
	public override bool DoFixedUpdate
	{
		// Of the three update hooks, only DUOUpdate runs for this object.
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
	/// <summary>
	/// These three counters are reset at the start of each DUOUpdate, and only sources whose volume
	/// is above 0 that frame are counted.
	/// </summary>
	public int numAudible2D { get; set; }
	public int numAudible3DOccluded { get; set; }
	public int numAudible3DNotOccluded { get; set; }

	/// <summary>
	/// Count of occupied slots, which is the size of the leading active part of m_activeList.
	/// </summary>
	public int NumActive()
	{
		return m_numAudioSources;
	}
	/// <summary>
	/// Count of slots that DUOUpdate processes each frame, always at most NumActive.
	/// </summary>
	public int NumUpdating()
	{
		return m_updateNum;
	}
	
	// Private functions ---------------------------------------------------------------------------	
	private static string AudioResourcesPath()
	{
		// Folder relative to a Resources directory, in the form Resources.Load expects.
		return "Audio";
	}
	
	private static string AudioFullPath()
	{
		// For example, this gives "<Application.dataPath>/Resources/Audio".
		return string.Format( "{0}/Resources/{1}", Application.dataPath, AudioResourcesPath() );
	}

	/// <summary>
	/// For example, ("Audio", "AudioClips", false) gives "Audio/AudioClips", the extension-less
	/// path Resources.Load takes; true would give "Audio/AudioClips.json".
	/// </summary>
	private static string AudioFilenameWithPath( string path, string name, bool addExtension )
	{
		if( addExtension )
		{
			return string.Format( "{0}/{1}.json", path, name );
		}
		else
		{
			return string.Format( "{0}/{1}", path, name );
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Play refuses to start sounds until the pool and clips below are ready.
		m_initialised = false;

	    m_audioListener = new GameObject("AudioListener");
	    // The single engine listener sits at a fixed point; GetSoundSpacePosition places every
	    // sound relative to this object rather than at its world position.
	    m_audioListener.transform.position = new Vector3(0.0f, 100.0f, 0.0f); // Move the listener far from the game onthe y axis
        m_audioListener.transform.rotation = Quaternion.identity;
        // Both a Unity AudioListener and an FMOD StudioListener are added, so both backends hear
        // from the same point.
        m_audioListener.AddComponent<AudioListener>();
        m_audioListener.AddComponent<StudioListener>();
        // Kept across scene loads, together with the sounds positioned against it.
        DontDestroyOnLoad(m_audioListener);
			
		for( int n = 0;
			n < MaxAudioSources; ++n )
		{
			// m_activeList starts as 0..MaxAudioSources-1. Its first m_numAudioSources entries are
			// occupied slot indices and the rest are free ones; Stop swaps freed slots back into
			// the free part.
			m_activeList[n] = n;

			UnityAudioSource unityAudioSource = new UnityAudioSource();
			FMODAudioSource fmodAudioSource = new FMODAudioSource();
			FMODSnapshotSource fmodSnapshotSource = new FMODSnapshotSource();
			
			m_audioSources[n] = new AudioSourceData( 
				unityAudioSource, 
				fmodAudioSource,
				fmodSnapshotSource );
		}

		// If loading throws, the error is logged inside and m_audioClipData stays the empty
		// dictionary, so LoadClips then creates no clips.
		LoadAudioClipData( out m_audioClipData );
		LoadClips();
		
		m_initialised = true;
	}
	
	/// <summary>
	/// Static so the clip table can be read without a manager instance. It returns false after any
	/// exception.
	/// </summary>
	public static bool LoadAudioClipData( out Dictionary< string, IClipData > dataOut )
	{
		bool success = true;
		// This empty dictionary is what the caller gets if anything below throws; on success it is
		// replaced by the deserialized one.
		dataOut = new Dictionary< string, IClipData >( StringComparer.Ordinal );

		try
		{
			// A missing asset makes the 'as' cast yield null, and reading json.text then throws
			// into the catch below.
			TextAsset json = Resources.Load( AudioFilenameWithPath( AudioResourcesPath(), "AudioClips", false ) ) as TextAsset;
        
            // The asset text is base64. The decoded bytes are read as ASCII to recover the JSON
            // text.
            byte[] data = System.Convert.FromBase64String(json.text);
            string originalJson = System.Text.ASCIIEncoding.ASCII.GetString(data);
			using( StringReader stringReader = new StringReader( originalJson ) )
			{				
				JsonSerializer jsonSerializer = new JsonSerializer();
				jsonSerializer.Converters.Add( new IAudioClipDataConverter() );
				
				dataOut = ( Dictionary< string, IClipData > ) jsonSerializer.Deserialize( stringReader, typeof( Dictionary< string, IClipData > ) );
			}
		}
		catch( Exception e )
		{
			Debug.LogError( string.Format( "Failed to load audio\n{0}", e.ToString() ) );
			success = false;
		}		
		
		return success;
	}
	
	/// <summary>
	/// Rebuilds m_clips from m_audioClipData and must run after LoadAudioClipData has filled it.
	/// </summary>
	private void LoadClips()
	{
		m_clips = new Dictionary< string, IClip >( StringComparer.Ordinal );
		
		using( Dictionary< string, IClipData >.Enumerator itr = m_audioClipData.GetEnumerator() )
		{
			while( itr.MoveNext() )
			{
				bool doNotAdd = false;
				
				itr.Current.Value.ValidateData();
				
				IClip clip = null;
				switch( itr.Current.Value.type )
				{
				case IClipData.Type.Unity:
					{
						// Unity clips are skipped here; doNotAdd keeps the generic "Failed to add
						// clip" error from repeating this warning.
						Debug.LogWarning( "Trying to load Unity audio clip when Unity audio functionality is disabled: " + itr.Current.Value.clipName );
						doNotAdd = true;
					}
					break;
				
				case IClipData.Type.FMOD:
					{
						// FMOD event paths are the clip name with the "event:/" prefix.
						FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance( "event:/" + itr.Current.Value.clipName );
						
						if( eventInstance != null )
						{
							FMODAudioClipData fmodAudioClipData = itr.Current.Value as FMODAudioClipData;
							FMODAudioClip fmodAudioClip = new FMODAudioClip( eventInstance, fmodAudioClipData.maxConcurrent );
							clip = fmodAudioClip;

							// The clip receives the instance through its constructor, and the
							// local handle is released straight after.
							eventInstance.release();
							eventInstance = null;
						}
						else
						{
							Debug.LogError( "Failed to load audio clip " + itr.Current.Value.clipName );
							doNotAdd = true;
						}
					}
					break;
				case IClipData.Type.FMODSnapshot:
					{
						// Snapshots use the "snapshot:/" prefix but are otherwise built the same
						// way as events.
						FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance( "snapshot:/" + itr.Current.Value.clipName );
						
						if( eventInstance != null )
						{
							FMODSnapshotClipData fmodSnapshotClipData = itr.Current.Value as FMODSnapshotClipData;
							FMODSnapshotClip fmodSnapshotClip = new FMODSnapshotClip( eventInstance, fmodSnapshotClipData.maxConcurrent );
							clip = fmodSnapshotClip;

							eventInstance.release();
							eventInstance = null;
						}
						else
						{
							Debug.LogError( "Failed to load snapshot clip " + itr.Current.Value.clipName );
							doNotAdd = true;
						}
					}
					break;
				}
				
				if( clip != null )
				{
					if( clip is AudioClipBase )
					{
						// Clips built on AudioClipBase get their distance and threat settings from
						// the data; the cast assumes that data implements IAudioClipData.
						IAudioClipData data = ( itr.Current.Value as IAudioClipData );
						
						( clip as AudioClipBase ).Init( itr.Current.Key, 
							data.minDistance,
							data.maxDistance,
							data.maxDistanceLowThreat,
							data.threat,
							data.investigateSource,
							data.maxInvestigators,
							data.hearFirstFrameOnly );
					}
					else if( clip is FMODSnapshotClip )
					{
						( clip as FMODSnapshotClip ).Init( itr.Current.Key );
					}

					// Keys come straight from a dictionary, so Add never meets a duplicate here.
					m_clips.Add( itr.Current.Key, clip );
				}
				else if( !doNotAdd )
				{
					// Reached only when no case produced a clip and none logged its own message,
					// for example an unlisted type value.
					Debug.LogError( "Failed to add clip " + itr.Current.Key );
				}
			}
		}
	}
	
	/// <summary>
	/// The occluded flag chooses the array. Both arrays are passed to AudioLocation.Update, which
	/// picks the listener for each sound.
	/// </summary>
	public void AddAudioListener( 
		AudioListenerType type,
		AudioListenerLocation getLocation, 
		AudioListenerLocationTestPos getLocationTestPos, 
		bool occluded )
	{
		if( occluded )
		{
			Helpers.AddToArray( ref m_gameAudioListenersOccluded, new AudioListenerData( type, getLocation, getLocationTestPos ) );
		}
		else
		{
			Helpers.AddToArray( ref m_gameAudioListenersNotOccluded, new AudioListenerData( type, getLocation, getLocationTestPos ) );
		}
	}
	
	/// <summary>
	/// Matches on the test-position delegate using delegate equality and removes only the first
	/// match, checking the occluded array first. The last entry is moved into the gap, so order is
	/// not kept: removing A from [A, B, C] leaves [C, B].
	/// </summary>
	public bool RemoveAudioListener( AudioListenerLocationTestPos l )
	{
		for( int n = 0;
			n < m_gameAudioListenersOccluded.Length;
			++n )
		{
			if( m_gameAudioListenersOccluded[n].m_getLocationTestPos == l )
			{
				int last = m_gameAudioListenersOccluded.Length - 1;
				
				m_gameAudioListenersOccluded[n] = m_gameAudioListenersOccluded[last];
				
				Array.Resize( ref m_gameAudioListenersOccluded, last );
				
				return true;
			}
		}
		
		for( int n = 0;
			n < m_gameAudioListenersNotOccluded.Length;
			++n )
		{
			if( m_gameAudioListenersNotOccluded[n].m_getLocationTestPos == l )
			{
				int last = m_gameAudioListenersNotOccluded.Length - 1;
				
				m_gameAudioListenersNotOccluded[n] = m_gameAudioListenersNotOccluded[last];
				
				Array.Resize( ref m_gameAudioListenersNotOccluded, last );
				
				return true;
			}
		}
		
		return false;
	}
		
	public void AddActiveAudioSourceDelegate( AudioSourceDelegate d )
	{
		// Multicast: each delegate added is invoked once per firing, and removal uses delegate
		// equality.
		m_activeAudioSourceDelegate += d;
	}
	
	public void RemoveActiveAudioSourceDelegate( AudioSourceDelegate d )
	{
		m_activeAudioSourceDelegate -= d;
	}

    //do the updates
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        numAudible2D = 0;
        numAudible3DOccluded = 0;
        numAudible3DNotOccluded = 0;

        // A time scale of exactly 0 counts as paused for every sound that is not flagged to play
        // when paused.
        bool ts0 = Time.timeScale == 0.0f;

        // Entries can be removed during this loop; after each removal n is decremented so the same
        // position is visited again.
        for (int n = 0; n < m_updateNum; ++n)
        {
            int activeSourceArrayIndex = m_updateList[n];
            AudioSourceData updateData = m_audioSources[activeSourceArrayIndex];
            if (updateData == null)
            {
                UnityEngine.Debug.LogError("Audio source has been unloaded without being stopped. This is bad and needs to be fixed");
                continue;
            }

            ISource source = updateData.m_source;

            //if time scale is zero and the sound does not play when paused, pause it
            if (!updateData.m_playWhenPaused && ts0)
            {
                // Pause is sent once and recorded. The continue then skips everything else while
                // paused, including finished-sound detection.
                if (!updateData.m_cachedPaused)
                {
                    source.Pause();
                    updateData.m_cachedPaused = true;
                }
                continue;
            }

            //restart previously paused.
            if (updateData.m_cachedPaused)
            {
                // Resumes a sound paused earlier, on the first frame it is processed again.
                source.UnPause();
                updateData.m_cachedPaused = false;
            }

            //stop the sound if stopped
            if (source.IsStopped())
            {
                // The index steps back only if Stop actually removed an entry from m_updateList.
                if (Stop(source, activeSourceArrayIndex, false) == StopRet.StoppedWasUpdaing)
                {
                    --n;
                }

                continue;
            }

            //update location
            bool occluded = false;
            float positionalScaler = 1.0f;

            AudioListenerData chosenInWorldListener;
            AudioLocation.State state = UpdateAudioLocation(updateData.m_location, updateData.m_clip, updateData.m_volumeMultiplier, out chosenInWorldListener);
            // The PIP blend is used only when the listener chosen for this sound is a PIP
            // listener.
            float pipValue = (chosenInWorldListener != null && chosenInWorldListener.m_type == AudioListenerType.PIP) ? UserManager.Instance.HUDGlobal.PipBlendValue : 0.0f;

            switch (state)
            {
                case AudioLocation.State.OK_NotOccluded:
                case AudioLocation.State.OK_Occluded:
                    {
                        Vector3 soundSpacePosition = GetSoundSpacePosition(updateData.m_location);
                        // 0.0025 is a squared distance, so the position is pushed only after the
                        // sound-space point moves more than 0.05 units.
                        if ((soundSpacePosition - updateData.m_cachedPosition).sqrMagnitude > 0.0025f)
                        {
                            updateData.m_cachedPosition = soundSpacePosition;
                            source.SetPosition(updateData.m_cachedPosition);
                        }

                        occluded = (state == AudioLocation.State.OK_Occluded);
                    }
                    break;
                case AudioLocation.State.Mute_OutOfRange:
                case AudioLocation.State.Mute_NoSound:
                    // Muted sounds stay in the list and keep running here, so they can become
                    // audible again as their location changes.
                    positionalScaler = 0.0f;
                    break;
                // Delete, also returned when the listener object is gone, stops the sound and
                // frees its slot.
                case AudioLocation.State.Delete:
                    if (Stop(source, activeSourceArrayIndex, false) == StopRet.StoppedWasUpdaing)
                    {
                        --n;
                    }
                    continue;
            }


            //update volume
            float clipVolume = positionalScaler * updateData.m_clip.GetVolume() * updateData.m_volumeMultiplier;
            float environmentScaler = 1.0f;
            if (occluded && clipVolume > 0.0f)
            {
                // The occlusion query runs only for occluded sounds that have any volume;
                // otherwise the target scaler stays 1.
                environmentScaler = updateData.m_clip.CalculateScalerForEnvironment(updateData.m_location, AudioDataType.Real, AudioClipBase.m_debugDrawOcclusionPlayer);
            }

            float lerpVal = 0.1f; // smooths environmentScaler so it doesn't jump between 0 and 1
            // The per-category user and game-phase volumes multiply into the target, for example
            // 0.5 * 0.8 * 1.0 = 0.4.
            float updatedClipVolume = clipVolume * m_userVolume[(int)updateData.m_category] * m_gamePhaseVolume[(int)updateData.m_category];
            float updatedEnvironmentScale = (environmentScaler * lerpVal) + (updateData.m_environmentScaler * (1 - lerpVal));

            // Per-frame exponential smoothing toward the target, which includes the raw
            // environmentScaler. With target 0.8, scaler 0.5 and cached 0.2: 0.8*0.5*0.1 + 0.2*0.9
            // = 0.22. Being per frame, the fade speed depends on frame rate.
            float volume = (updatedClipVolume * environmentScaler * lerpVal) + (updateData.m_cachedVolume * (1 - lerpVal));

            // Changes under 0.001 are not sent. When any one value changes, all three are pushed
            // together and re-cached.
            if (Mathf.Abs(volume - updateData.m_cachedVolume) > 0.001f || Mathf.Abs(updatedEnvironmentScale - updateData.m_environmentScaler) > 0.001f || Mathf.Abs(pipValue - updateData.m_cachedPIPValue) > 0.001f)
            {
                updateData.m_cachedVolume = volume;
                updateData.m_environmentScaler = updatedEnvironmentScale;
                updateData.m_cachedPIPValue = pipValue;
                source.SetVolume(updateData.m_cachedVolume, updateData.m_environmentScaler, updateData.m_cachedPIPValue);
            }

            //threat detection
            IAudioSource audioSource = updateData.m_source as IAudioSource;
            // A positive threat level keeps the sound in play for the delegate even while it is
            // inaudible.
            bool tpe = audioSource != null && audioSource.GetThreatLevel(null) > 0.0f;

            //update source
            if (volume > 0.0f)
            {
                source.Update();

                // Each audible sound is counted once: 2D, occluded 3D or unoccluded 3D.
                if (updateData.m_location.GetLocationType(AudioDataType.Real) == AudioLocation.LocationType.NotInWorld)
                {
                    ++numAudible2D;
                }
                else if (occluded)
                {
                    ++numAudible3DOccluded;
                }
                else
                {
                    ++numAudible3DNotOccluded;
                }
            }
            else if (state == AudioLocation.State.Mute_NoSound && !tpe)
            {
                // After we've updated volume and parameters
                if (RemoveFromUpdateList(activeSourceArrayIndex))
                {
                    // The slot stays active and the sound keeps playing silently, but it leaves
                    // the update list. SetVolumeMultiplier or SetThreatLevel can add it back, and
                    // CleanupPass still stops it once finished. The continue also skips the threat
                    // delegate this frame.
                    --n;
                    continue;
                }
            }

            //fire the threat event if needed
            if (tpe && m_activeAudioSourceDelegate != null)
            {
                // Fires every frame for a threatening sound unless its source asks to be heard on
                // the first frame only; then the flag bit limits it to one firing.
                if (audioSource == null || !audioSource.GetShouldHearFirstFrameOnly() || (updateData.m_extraFlags & EXTRA_FLAGS_DONE_DELEGATE_FIRST_UPDATE) != EXTRA_FLAGS_DONE_DELEGATE_FIRST_UPDATE)
                {
                    m_activeAudioSourceDelegate(updateData);
                    updateData.m_extraFlags |= EXTRA_FLAGS_DONE_DELEGATE_FIRST_UPDATE;
                }
            }
        }

        //do some clean up that may not have been done because performance
        for (int n = 0; n < 16; ++n)
        {
            if (CleanupPass())
            {
                break;
            }
        }
    }

    /// <summary>
    /// Round-robin check of one active slot. The counter is taken modulo the active count: with 5
    /// active and a counter of 7, position 2 is checked. It returns true only when a slot was
    /// freed.
    /// </summary>
    private bool CleanupPass()
    {
        //check one active sound per pass to see if it should be stopped
        if (m_numAudioSources > 0)
        {
            int activeCheckerIndex = m_cleanUpCheckerIndex++ % m_numAudioSources;
            int activeSourceArrayIndexChecker = m_activeList[activeCheckerIndex];
            AudioSourceData checkerData = m_audioSources[activeSourceArrayIndexChecker];
            ISource source = checkerData.m_source;

            // Finished sounds, a missing listener object, and locations that ask to be deleted all
            // free the slot.
            if (source.IsStopped() || m_audioListener == null || m_audioListener.transform == null || checkerData.m_location.ShouldDelete())
            {
                return (Stop(source, activeSourceArrayIndexChecker, false) != StopRet.Failure);
            }
        }

        return false;
    }

    /// <summary>
    /// 2D sounds sit on the listener. 3D sounds are placed along the listener's forward axis at the
    /// location's listener distance, so only distance reaches the engine. With the listener at
    /// (0,100,0), forward (0,0,1) and distance 12, the result is (0,100,12).
    /// </summary>
    private Vector3 GetSoundSpacePosition(AudioLocation location)
    {
        return location.GetLocationType(AudioDataType.Real) == AudioLocation.LocationType.NotInWorld ?
            m_audioListener.transform.position :
            m_audioListener.transform.position + (m_audioListener.transform.forward * location.GetListenerDistance());
    }

    private AudioLocation.State UpdateAudioLocation(AudioLocation location, IClip clip, float volumeMultiplier, out AudioListenerData chosenInWorldListener)
	{
		// Without the listener object, every sound reports Delete, which both callers treat as
		// stop.
		if( m_audioListener != null && m_audioListener.transform != null )
		{
			return location.Update( m_gameAudioListenersOccluded, m_gameAudioListenersNotOccluded, clip, volumeMultiplier, out chosenInWorldListener );
		}

		chosenInWorldListener = null;
		return AudioLocation.State.Delete;
	}
	
	/// <summary>
	/// Exact, case-sensitive name lookup; returns null for an unknown name.
	/// </summary>
	public IClip GetClip( string name )
	{
		IClip outClip;
		if( m_clips.TryGetValue( name, out outClip ) )
		{
			return outClip;
		}
		
		return null;
	}
	
	public void SetUniqueAudioClipInstance( AudioClipInstance audioClipInstance )
	{
		// The id comes from the same counter Play uses, so no slot ever carries it, and
		// GetInstanceData never resolves this handle to a playing sound.
		audioClipInstance.Set( 0, m_nextUniqueId++, string.Empty );
	}

    public void Play(
        string clipName,
        Category categroy,
        bool loop,
        AudioLocation location,
        bool playWhenPaused = false,
        AudioClipInstance audioClipInstance = null,
        object metadata = null,
        float volumeMultiplier = 1.0f,
        float pitchMultiplier = 1.0f,
        KeyValuePair<string, AudioParameterValue>[] defaultParams = null,
        int extraFlags = 0
        )
	{
		try
		{
			if( m_initialised )
			{
				IClip clip = GetClip( clipName );
				if( clip == null )
				{
					// Unknown names fall back to the clip named "Fallback". Each distinct message
					// is logged only once.
					SuppressedWarning( "Failed to find clip so using fallback: " + clipName, true );
					clip = GetClip( "Fallback" );
				}
				
				if( clip != null )
				{
					// When the pool is full, cleanup passes run until one frees a slot or every
					// position has been checked once.
					if( m_numAudioSources >= MaxAudioSources )
					{
						for( int n = 0;
								n < MaxAudioSources;
								++n )
						{
							if( CleanupPass() )
							{
								break;
							}
						}
					}

					if( m_numAudioSources < MaxAudioSources )
					{
						// Takes the first free slot in m_activeList and moves the boundary past
						// it; the new unique id makes older handles to this slot stale.
						int arrayIndex = m_activeList[m_numAudioSources++];
						long uniqueId = m_nextUniqueId++;
						
						AudioSourceData sourceData = m_audioSources[arrayIndex];
						sourceData.SetAudioSource( clip );
						sourceData.m_uniqueId = uniqueId;
                        sourceData.m_location = location;
                        sourceData.m_clip = clip;
                        sourceData.m_category = categroy;
                        sourceData.m_metadata = metadata;
                        // Negative multipliers are clamped to 0.
                        sourceData.m_volumeMultiplier = Mathf.Max( 0.0f, volumeMultiplier );
                        sourceData.m_playWhenPaused = playWhenPaused;
                        sourceData.m_extraFlags = extraFlags;

						ISource source = sourceData.m_source;


						// If the source cannot take the clip, the slot is freed again at once.
						if( source.SetClip( clip ) )
                        {
							source.SetLooping(loop);
							// 3D for every location type except NotInWorld.
							source.Set3D(location.GetLocationType(AudioDataType.Real) != AudioLocation.LocationType.NotInWorld);

							bool result = true;
							bool occluded = false;
							float positionalScaler = 1.0f;
							
							AudioListenerData chosenInWorldListener;
							AudioLocation.State state = UpdateAudioLocation(location, clip, sourceData.m_volumeMultiplier, out chosenInWorldListener);
							sourceData.m_cachedPIPValue = chosenInWorldListener != null && chosenInWorldListener.m_type == AudioListenerType.PIP ? UserManager.Instance.HUDGlobal.PipBlendValue : 0.0f;
							switch( state )
							{
							case AudioLocation.State.OK_NotOccluded:
							case AudioLocation.State.OK_Occluded:
								// Audible and out-of-range sounds join the update list. A sound
								// with no sound joins only if its source has a positive threat
								// level; otherwise it plays untracked until CleanupPass finds it
								// finished.
								m_updateList[m_updateNum++] = arrayIndex;
								occluded = ( state == AudioLocation.State.OK_Occluded );
								break;
							case AudioLocation.State.Mute_OutOfRange:
								m_updateList[m_updateNum++] = arrayIndex;
								positionalScaler = 0.0f;
								break;
							case AudioLocation.State.Mute_NoSound:
								IAudioSource source2 = source as IAudioSource;
                                bool testOnWithoutHearing = source2 != null && source2.GetThreatLevel( null ) > 0.0f;
								if( testOnWithoutHearing )
								{
									m_updateList[m_updateNum++] = arrayIndex;
								}
								positionalScaler = 0.0f;
								break;
							case AudioLocation.State.Delete:
								// A Delete result frees the slot instead of playing.
								result = false;
								break;
							}

							if( result )
							{
								sourceData.m_cachedPosition = GetSoundSpacePosition( location );
								source.SetPosition( sourceData.m_cachedPosition );
						
								float clipVolume = positionalScaler * clip.GetVolume() * sourceData.m_volumeMultiplier;
								
								sourceData.m_environmentScaler = 1.0f;
								if( occluded && clipVolume > 0.0f )
								{
									sourceData.m_environmentScaler = clip.CalculateScalerForEnvironment( 
										location,
										AudioDataType.Real,
										AudioClipBase.m_debugDrawOcclusionPlayer );
								}
								
								// The first volume is set directly, without smoothing, and later
								// smoothing in DUOUpdate starts from it.
								sourceData.m_cachedVolume = clipVolume * sourceData.m_environmentScaler * m_userVolume[( int ) sourceData.m_category] * m_gamePhaseVolume[( int ) sourceData.m_category];
								source.SetVolume( sourceData.m_cachedVolume, sourceData.m_environmentScaler, sourceData.m_cachedPIPValue);
								source.SetPitch( pitchMultiplier );
								source.SetActive( true );

								// Cache and set
								if( defaultParams != null )
								{
									for( int n = 0; n < defaultParams.Length; ++ n )
									{
										KeyValuePair<string, AudioParameterValue> pair = defaultParams[n];
										// Each default parameter is cached first; any name that
										// fails to cache is skipped.
										if( CacheAudioParameter( source, pair.Key ) )
										{
											SetAudioParameter( source, pair.Key, pair.Value );
										}
									}
								}

								source.Play();

				                // A sound started while time is stopped begins paused, unless it
				                // plays when paused.
				                if (!sourceData.m_playWhenPaused && Time.timeScale == 0.0f)
				                {
				                    source.Pause();
				                    sourceData.m_cachedPaused = true;
				                }
                                else
                                {
                                    source.UnPause();
                                    sourceData.m_cachedPaused = false;
                                }

								if( audioClipInstance != null )
								{
									// A handle that still points at another playing sound stops
									// that sound before being pointed at the new slot.
									if( Stop( audioClipInstance, false ) )
									{
										Debug.LogWarning( "Stopped a sound as the audio clip instance passed to AudioManager.Play was for a playing sound" );
									}
									
									audioClipInstance.Set( arrayIndex, uniqueId, clipName );
								}
								return; // Success
							}
							else
							{
                                // Failure paths fall through to the handle check after the try, so
                                // the caller's handle never keeps pointing at a stale sound.
                                Stop(source, arrayIndex, false);
							}
						}
						else
						{
							Stop( source, arrayIndex, false );
							Debug.LogWarning( "Failed to initialise audio source from clip. Clip will not play: " + clipName );
						}
	            	}
	            	else
		            {
		                Debug.LogWarning( "Run out of audio sources. Clip will not play: " + clipName  );
		            }
	        	}
	        	else
	        	{
					SuppressedWarning( "No fallback clip found, no audio will play", true );
	        	}
	    	}
	    	else
	    	{
	        	Debug.LogWarning( "Not initialised yet. Clip will not play: " + clipName );
	    	}
		}
		catch( Exception e )
		{
			// Exceptions are logged with the call's arguments and not rethrown, so Play never
			// throws to its caller.
			Debug.LogErrorFormat( "AudioManager.Play - Exception caught: {0}, clipName = {1}, categroy = {2}, loop = {3}, playWhenPaused = {4}, metadata = {5}, volumeMultiplier = {6}", 
				e.Message, 
				clipName, 
				categroy.ToString(), 
				loop.ToString(), 
				playWhenPaused.ToString(), 
				metadata != null ? metadata.ToString() : "NULL", 
				volumeMultiplier );
			Debug.LogException( e, this );
		}
		
		// Runs only when Play did not return early. Stopping through the handle also invalidates
		// it.
		if( audioClipInstance != null && Stop( audioClipInstance, false ) )
		{
			Debug.LogWarning( "Stopped a sound as the audio clip instance passed to AudioManager.Play was for a playing sound" );
		}
	}

	/// <summary>
	/// Keyed on the exact message text: each distinct string is logged once for the manager's
	/// lifetime, and the set keeps every message.
	/// </summary>
	private void SuppressedWarning( string str, bool error )
	{
		if( !m_warningsGiven.Contains( str ) )
		{
			if( error )
			{
				Debug.LogError( str );
			}
			else
			{
				Debug.LogWarning( str );
			}

			m_warningsGiven.Add( str );
		}
	}
	
	/// <summary>
	/// Only the location is changed. The source sees the new position on the next DUOUpdate, and
	/// only if the slot is in the update list.
	/// </summary>
	public bool UpdatePosition( AudioClipInstance inst, Vector3 position )
	{
		AudioSourceData data = GetInstanceData( inst );
			
		if( data != null )
		{
			data.m_location.Set( position );

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Negative values become 0. A rise above 0 puts a slot that left the update list back into it;
	/// lowering never removes a slot.
	/// </summary>
	public bool SetVolumeMultiplier( AudioClipInstance inst, float volumeMultiplier )
	{
		AudioSourceData data = GetInstanceData( inst );
			
		if( data != null )
		{
			volumeMultiplier = Mathf.Max( 0.0f, volumeMultiplier );
			if( volumeMultiplier != data.m_volumeMultiplier )
			{
				if( volumeMultiplier > 0.0f && !IsInUpdateList( inst.ArrayIndex ) )
				{
					m_updateList[m_updateNum++] = inst.ArrayIndex;
				}

				data.m_volumeMultiplier = volumeMultiplier;
			}
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True while the slot is active and still carries the handle's id. A stale handle is
	/// invalidated as a side effect.
	/// </summary>
	public bool IsPlaying( AudioClipInstance inst )
	{
		return ( GetInstanceData( inst ) != null );
	}
	
	/// <summary>
	/// A handle is stale once its slot's source is inactive or the slot holds a different unique
	/// id; it is then marked invalid.
	/// </summary>
	private AudioSourceData GetInstanceData( AudioClipInstance inst )
	{
		if( inst != null && inst.Valid )
		{
			AudioSourceData source = m_audioSources[inst.ArrayIndex];

			if( source != null &&
				source.m_source != null &&
				source.m_source.GetActive() && 
				source.m_uniqueId == inst.UniqueId )
			{
				return source;
			}
			else
			{
				inst.SetInvalid();
			}
		}

		return null;
	}
	
	/// <summary>
	/// Returns true only when a slot was actually freed. The handle is invalidated even if stopping
	/// fails.
	/// </summary>
	public bool Stop( AudioClipInstance inst, bool allowFade = false )
	{
		bool result = false;
		
		AudioSourceData data = GetInstanceData( inst );
		if( data != null )
		{
			// set the inst as invalid regardless of if we are successful in stopping
			result = ( Stop( data.m_source, inst.ArrayIndex, allowFade ) != StopRet.Failure );
			inst.SetInvalid();
		}
		
		return result;
	}
	
	private StopRet Stop( ISource source, int arrayIndex, bool allowFade )
	{
		// Stop is sent only to a valid source, but the source is always marked inactive.
		if (source.IsValid())
		{
			source.Stop(allowFade);
		}

		source.SetActive(false);
		
		int activeListIndex = -1;
		// Linear search of the active part of m_activeList for this slot.
		for( int n = 0;
			n < m_numAudioSources;
			++n )
        {
			if( m_activeList[n] == arrayIndex )
            {
				activeListIndex = n;
				break;
            }
        }
	    
		if( activeListIndex >= 0 )
        {
			int newNum = --m_numAudioSources;
				
			int temp = m_activeList[activeListIndex];
			
			m_audioSources[temp].Release();
			
			// Swaps the freed slot to the first free position. For active [4, 9, 2] with 3 in use,
			// stopping 9 leaves [4, 2, 9] with 2 in use.
			m_activeList[activeListIndex] = m_activeList[newNum];
			m_activeList[newNum] = temp;
		
			// The result tells loops over m_updateList whether to step back their index.
			return RemoveFromUpdateList( arrayIndex ) ? StopRet.StoppedWasUpdaing : StopRet.StoppedWasNotUpdating;
        }
 
		return StopRet.Failure;
	}
	
	private int GetUpdateListIndex( int arrayIndex )
	{
		// Linear search over the first m_updateNum entries; returns -1 when the slot is not
		// present.
		for( int n = 0;
			n < m_updateNum;
			++n )
		{
			if( m_updateList[n] == arrayIndex )
			{
				return n;
			}
		}
		
		return -1;
	}
	
	private bool IsInUpdateList( int arrayIndex )
	{
		return ( GetUpdateListIndex( arrayIndex ) != -1 );
	}
	
	private bool RemoveFromUpdateList( int arrayIndex )
	{
		int index = GetUpdateListIndex( arrayIndex );
		// The count drops only when the helper reports the removal succeeded.
		if( index != -1 && Helpers.RemoveFromArrayMaintainOrderDontResize( ref m_updateList, index, m_updateNum ) )
		{
			--m_updateNum;
			return true;
		}

		return false;
	}
	
	public bool CacheAudioParameter( AudioClipInstance inst, string name )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null )
		{
			return CacheAudioParameter( data.m_source, name );
		}
		
		return false;
	}

	public bool CacheAudioParameter( ISource source, string name )
	{
		// Invalid sources report false and cache nothing.
		if( source.IsValid() )
		{
			return source.CacheParameter( name );
		}

		return false;
	}

	public float GetAudioParameter( AudioClipInstance inst, string name )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null )
		{
			return GetAudioParameter( data.m_source, name );
		}

		// 0 is returned for a stale handle or an invalid source, which cannot be told apart from a
		// real parameter value of 0.
		return 0.0f;
	}

	public float GetAudioParameter( ISource source, string name )
	{
		if( source.IsValid() )
		{
			return source.GetParameter( name );
		}

		return 0.0f;
	}

	public void SetAudioParameter( AudioClipInstance inst, string name, AudioParameterValue value )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null )
		{
			SetAudioParameter( data.m_source, name, value );
		}
	}
	
	public void SetAudioParameter( ISource source, string name, AudioParameterValue value )
	{
		if( source.IsValid() )
		{
			source.SetParameter( name, value );
		}
	}

	public void SetThreatLevel( AudioClipInstance inst, float value )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null && data.m_source.IsValid() )
		{
			// Only AudioSourceBase sources carry threat data; other sources ignore this call.
			AudioSourceBase temp = data.m_source as AudioSourceBase;
			if( temp != null )
			{
				temp.SetThreatLevel( null, value );

				// A positive threat puts a silent, untracked slot back into the update list so
				// DUOUpdate can fire the threat delegate for it.
				if( value > 0.0f && !IsInUpdateList( inst.ArrayIndex ) )
				{
					m_updateList[m_updateNum++] = inst.ArrayIndex;
				}
			}
		}
	}
	
	public void SetShouldInvestigateSource( AudioClipInstance inst, bool value )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null && data.m_source.IsValid() )
		{
			AudioSourceBase temp = data.m_source as AudioSourceBase;
			if( temp != null )
			{
				temp.SetShouldInvestigateSource( value );
			}
		}
	}

	public void SetMaxInvestigators( AudioClipInstance inst, int value )
	{
		AudioSourceData data = GetInstanceData( inst );
		if( data != null && data.m_source.IsValid() )
		{
			AudioSourceBase temp = data.m_source as AudioSourceBase;
			if( temp != null )
			{
				temp.SetMaxInvestigators( value );
			}
		}
	}

	public void SetGamePhaseVolume( Category category, float volume )
	{
		// Clamped to 0..1 and applied from the next volume update.
		m_gamePhaseVolume[(int) category] = Mathf.Clamp( volume, 0.0f, 1.0f );
	}
	
	public void SetGamePhaseVolume( float musicVolume, float sfxVolume, float voVolume, float uiVolume )
	{
		SetGamePhaseVolume( Category.Music, musicVolume );
		SetGamePhaseVolume( Category.SFX, sfxVolume );
		SetGamePhaseVolume( Category.VO, voVolume );
		SetGamePhaseVolume( Category.UI, uiVolume );
		// Snapshots are always kept at full game-phase volume.
		SetGamePhaseVolume( Category.Snapshot, 1.0f );
	}

	public void SetUserVolume( Category category, float volume )
	{
		m_userVolume[(int) category] = Mathf.Clamp( volume, 0.0f, 1.0f );
	}
	
	public void SetUserVolume( float musicVolume, float sfxVolume, float voVolume, float uiVolume )
	{
		SetUserVolume( Category.Music, musicVolume );
		SetUserVolume( Category.SFX, sfxVolume );
		SetUserVolume( Category.VO, voVolume );
		SetUserVolume( Category.UI, uiVolume );
		// Snapshots are always kept at full user volume.
		SetUserVolume( Category.Snapshot, 1.0f );
	}

	public float GetUserVolume( Category category )
	{
	    return m_userVolume[(int)category];
	}
		
	// Private fields and constants ----------------------------------------------------------------
	private const int EXTRA_FLAGS_DONE_DELEGATE_FIRST_UPDATE = 1;
	/// <summary>
	/// Sizes the slot pool, m_activeList and m_updateList.
	/// </summary>
	public const int MaxAudioSources = 256;
	
	private Dictionary< string, IClipData > m_audioClipData;
	private Dictionary< string, IClip > m_clips;

	private int m_numAudioSources;
	/// <summary>
	/// A permutation of slot indices: occupied slots come first, free slots after them.
	/// </summary>
	private int[] m_activeList = new int[MaxAudioSources];

	private int m_updateNum;
	/// <summary>
	/// The first m_updateNum entries are slot indices processed by DUOUpdate, each of which is also
	/// occupied.
	/// </summary>
	private int[] m_updateList = new int[MaxAudioSources];
	
	private AudioSourceData[] m_audioSources = new AudioSourceData[MaxAudioSources];

	private GameObject m_audioListener;

	/// <summary>
	/// Per-category game-phase multipliers, set through SetGamePhaseVolume and multiplied into
	/// every source's volume.
	/// </summary>
	[Range(0.0f, 1.0f)]
	private float[] m_gamePhaseVolume = new float[(int) Category.NUM] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
	/// <summary>
	/// Per-category user multipliers, set through SetUserVolume, combined the same way.
	/// </summary>
	[Range(0.0f, 1.0f)]
	private float[] m_userVolume = new float[(int) Category.NUM] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };

	/// <summary>
	/// Registered listeners, split by whether occlusion applies, and passed to
	/// AudioLocation.Update.
	/// </summary>
	public AudioListenerData[] m_gameAudioListenersOccluded = new AudioListenerData[0];
	public AudioListenerData[] m_gameAudioListenersNotOccluded = new AudioListenerData[0];
	
	private AudioSourceDelegate m_activeAudioSourceDelegate;
	
	/// <summary>
	/// Only ever incremented; CleanupPass reduces it modulo the active count.
	/// </summary>
	private int m_cleanUpCheckerIndex; 
	
	/// <summary>
	/// Shared by Play and SetUniqueAudioClipInstance, so no two handles get the same id.
	/// </summary>
	private long m_nextUniqueId;
	
	/// <summary>
	/// Messages already logged by SuppressedWarning.
	/// </summary>
	private HashSet< string > m_warningsGiven = new HashSet< string >();

	/// <summary>
	/// False until Awake has built the pool and loaded clips.
	/// </summary>
	private bool m_initialised;
}
