/*
 * One callback receiving a new AIDirector.ThreatLevel together with the target threat level.
 */
using UnityEngine;

public interface IThreatLevelListener {
    void AIThreatLevelChanged (AIDirector.ThreatLevel newThreatLevel, AIDirector.ThreatLevel targetThreatLevel);
}
