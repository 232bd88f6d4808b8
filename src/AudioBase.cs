/*
 * Abstract base for audio emitters that opts out of all three deterministic update callbacks and
 * leaves volume, pitch, occlusion and vertical hearing limits to subclasses. It resolves the
 * AudioManager from PersistentScripts and then the clip data named by m_clipName, caching both on
 * the first successful lookup.
 */
using UnityEngine;

public abstract class AudioBase : GenericDeterministicUpdateObject
{
   // --------------------------------------------------------------------------
   // PUBLIC / PROTECTED
   // --------------------------------------------------------------------------
   #region PUBLIC/PROTECTED
    public override bool DoFixedUpdate                     { get { return false; } }
    public override bool DoLateUpdate                      { get { return false; } }
    public override bool DoUpdate                          { get { return false; } }


   public string m_clipName;

   public bool m_loop;
   public bool m_trackPosition;
   public bool m_preferGameCameraListener = false;

   public AudioClipInstance AudioClipInstance
   {
      get
      {
         return m_audioClip;
      }
   }

   public abstract float VolumeMultiplier();
   public abstract float PitchMultiplier();
   public abstract bool[] GetOccluded();
   public abstract float[] GetMaxHeardDistanceUp();
   public abstract float[] GetMaxHeardDistanceDown();
   #endregion

   // --------------------------------------------------------------------------
   // PRIVATE
   // --------------------------------------------------------------------------
   #region PRIVATE
   protected AudioManager m_audioManager;
   IClip m_audioClipData;

   protected AudioClipInstance m_audioClip = new AudioClipInstance();

   public AudioManager audioManager
   {
      get
      {
         // Cached on the first non-null lookup; a null result is looked up again on the next
         // access.
         if (m_audioManager == null)
         {
            m_audioManager = (AudioManager)PersistentScripts.AudioManager;
         }

         return m_audioManager;
      }
   }

   protected IClip audioClipData
   {
      get
      {
         // Stays null, and is looked up again on each access, until a manager exists. Once cached,
         // a later change to m_clipName does not refresh it.
         if (m_audioClipData == null)
         {
            AudioManager audioManager = this.audioManager;
            if (audioManager != null)
            {
               m_audioClipData = audioManager.GetClip(m_clipName);
            }
         }

         return m_audioClipData;
      }
   }
   #endregion
}
