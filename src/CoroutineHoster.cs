/*
 * Runs coroutines on components added to one shared GameObject marked DontDestroyOnLoad, so they
 * survive scene loads. Create adds a host, Run starts the routine on that host, and Stop destroys
 * the host. A static count of live hosts lets the last OnDestroy delete the shared object, and the
 * next Create then builds a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineHoster : MonoBehaviour, ILevelState
{
    private static int m_instanceCount = 0;
    public string m_name;
    private bool m_killAtLevelEnd;
    private Coroutine m_coroutine;
    private static GameObject m_gameObject;

    public static CoroutineHoster Create(string name, bool killAtLevelEnd = true, bool silentFail = false)
    {
        // While the level is unloading, no host is made and the caller gets null.
        if (LevelData.levelLoadState == LevelData.LevelLoadState.Unloading) {
            if (!silentFail) {
                Debug.LogError("Trying to start a coroutine while unloading. This will not work");
            }
            return null;
        }
        if (m_gameObject == null) {
            m_gameObject = new GameObject("CoroutineHoster");
            UnityEngine.Object.DontDestroyOnLoad(m_gameObject);
        }
        CoroutineHoster component = m_gameObject.AddComponent<CoroutineHoster>();
        component.m_name = name;
        component.m_killAtLevelEnd = killAtLevelEnd;
        return component;
    }

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        // Hosts made with killAtLevelEnd set to false keep running across level unloads until Stop
        // is called.
        if ((state == LevelData.LevelLoadState.Unloading) && this.m_killAtLevelEnd) {
            this.Stop();
        }
    }

    public void Run(IEnumerator routine)
    {
        this.m_coroutine = base.StartCoroutine(routine);
    }

    public void Stop()
    {
        UnityEngine.Object.Destroy(this);
    }

    private void Awake()
    {
        m_instanceCount++;
    }

    private void OnDestroy()
    {
        if (m_coroutine != null) {
            base.StopCoroutine(m_coroutine);
        }
        m_instanceCount--;
        if (m_instanceCount == 0) {
            UnityEngine.Object.Destroy(m_gameObject);
            m_gameObject = null;
        }
    }
}
