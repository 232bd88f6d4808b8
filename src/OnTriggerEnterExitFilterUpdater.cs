/*
 * Runs a coroutine that survives scene loads, waits for each physics step to finish and then calls
 * OnTriggerEnterExitFilterBase.Process, so Process runs after that step's trigger callbacks;
 * OnDestroy stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class OnTriggerEnterExitFilterUpdater : MonoBehaviour {
    private CoroutineHoster m_coroutineHoster;

    private void Awake() {
        DontDestroyOnLoad(gameObject);

        m_coroutineHoster = CoroutineHoster.Create("OnTriggerEnterExitFilter", false, true);
        if (m_coroutineHoster != null) {
            m_coroutineHoster.Run(LateFixedUpdate());
        }
    }

    private void OnDestroy() {
        if (m_coroutineHoster != null) {
            m_coroutineHoster.Stop();
            m_coroutineHoster = null;
        }
    }

    private IEnumerator LateFixedUpdate() {
        while (true) {
            yield return new WaitForFixedUpdate();
            OnTriggerEnterExitFilterBase.Process();
        }
    }
}
