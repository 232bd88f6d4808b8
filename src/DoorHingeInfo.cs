/*
 * Holds a door's forward and backward swing limits, both 150 by default.
 */
using UnityEngine;

public class DoorHingeInfo : MonoBehaviour
{
  public float m_ForwardSwingCap = 150;
  public float m_BackwardsSwingCap = 150;
}
