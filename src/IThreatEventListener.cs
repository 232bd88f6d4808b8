/*
 * One callback through which an implementer receives AIThreatEvent values.
 */
using UnityEngine;

public interface IThreatEventListener {
    void AIThreatEventReceived (AIThreatEvent aithreatEvent);
}
