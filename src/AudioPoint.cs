/*
 * A point audio source that can be heard only within its clip's real maximum distance and reports
 * paired occlusion and vertical-range values. The second entry of each pair always uses the
 * inspector values. With realNoYConstraintAndOcclude set, the first entry drops the vertical
 * limits and forces occlusion. On the first play it can send a parameter's deactivate value
 * instead of the normal parameters.
 */
using UnityEngine;
using Fennodex;
using System;
using System.Collections.Generic;

public class AudioPoint : AudioZone
{
   [Tooltip("Special mode for things like grenades where we want the realheard audio to be unconstrained in Y and then be occluded by floors")]
   public bool realNoYConstraintAndOcclude;

   public ChangeAudioParameter m_initialAudioParameter;
   [Range(0, 20)]
   public float m_maxDistanceUp = 2.0f;
   [Range(0, 20)]
   public float m_maxDistanceDown = 1.0f;

   /// <summary>
   /// A single shared one-slot array is overwritten on each initial-play call, so its contents are
   /// valid only until the next such call from any AudioPoint.
   /// </summary>
   static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];
	protected override KeyValuePair<string, AudioParameterValue>[] GetParameters(bool initialPlay)
	{
      //On initial play with a valid ChangeAudioParameter
      //Send it the DEACTIVATE value instead of normal the ACTIVATE value
      if (initialPlay && m_initialAudioParameter != null)
      {
         m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(m_initialAudioParameter.m_ParameterName, m_initialAudioParameter.m_DeactivateValue);
         return m_audioParams;
      }
      else
      {
         return base.GetParameters(initialPlay);
      }
   }

   // --------------------------------------------------------------------------
   // UNITY_FUNCTIONS
   // --------------------------------------------------------------------------
   #region UNITY_FUNCTIONS
   protected override void Awake()
   {
      base.Awake();
      // Set after base.Awake, so this is the type left in place once Awake finishes.
      m_type = Type.AudioPoint;
   }

   public override bool[] GetOccluded()
   {
       return new bool[] {
           realNoYConstraintAndOcclude ? true : m_occluded,
           m_occluded
       };
   }

   public override float[] GetMaxHeardDistanceUp()
   {
       return new float[] {
           realNoYConstraintAndOcclude ? float.MaxValue : m_maxDistanceUp,
           m_maxDistanceUp
       };
   }

   public override float[] GetMaxHeardDistanceDown()
   {
       // Down limits are negated, so a down distance of 1.0 becomes -1.0; the unconstrained case
       // uses float.MinValue as the lowest bound.
       return new float[] {
           realNoYConstraintAndOcclude ? float.MinValue : -m_maxDistanceDown,
           -m_maxDistanceDown
       };
   }

   public override AudioSourceState GetAudioSourceLocation(Vector3 goPosition, out Vector3 position)
   {
      position = transform.position;

      // Compares squared distances: with a max distance of 10, a listener 8 away gives 64 <= 100
      // and the source is On. With no clip data the max is 0, so it is On only at the exact
      // position.
      float maxDistance = (audioClipData != null) ? audioClipData.GetMaxDistance(AudioDataType.Real) : 0;

      return (position - goPosition).sqrMagnitude <= (maxDistance * maxDistance) ? AudioSourceState.On : AudioSourceState.CantBeHeard;
   }

   protected override void OnDrawGizmos()
   {
      Gizmos.DrawIcon(transform.position, "noteicon.png");
   }

   protected void OnDrawGizmosSelected()
   {
      float maxDist = -1;
      float realHeardDist = -1;
      if (maxDist > 0)
      {
         Gizmos.color = new Color(1, 1, 0.5f, 0.1f);
         Gizmos.DrawSphere(transform.position, maxDist);
         Gizmos.DrawWireSphere(transform.position, maxDist);
      }
      if (realHeardDist > 0)
      {
          Gizmos.color = new Color(0.5f, 1.0f, 1.0f, 0.1f);
          Gizmos.DrawSphere(transform.position, realHeardDist);
          Gizmos.DrawWireSphere(transform.position, realHeardDist);
      }

      // Draws a flat 2 by 2 marker at each vertical hearing limit and joins the two with a line.
      Gizmos.color = new Color(1,0.5f,1,0.5f);
      Gizmos.DrawCube(transform.position + (Vector3.up * m_maxDistanceUp), new Vector3(2, 0.001f, 2));
      Gizmos.DrawWireCube(transform.position + (Vector3.up * m_maxDistanceUp), new Vector3(2, 0.001f, 2));

      Gizmos.DrawCube(transform.position + (Vector3.down * m_maxDistanceDown), new Vector3(2, 0.001f, 2));
      Gizmos.DrawWireCube(transform.position + (Vector3.down * m_maxDistanceDown), new Vector3(2, 0.001f, 2));

      Gizmos.DrawLine(transform.position + (Vector3.up * m_maxDistanceUp), transform.position + (Vector3.down * m_maxDistanceDown));
      
   }
   #endregion
}
