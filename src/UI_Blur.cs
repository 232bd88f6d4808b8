/*
 * While enabled, turns on the Blur component under each local player's camera and multiplies its
 * iteration count. On disable, it divides the count back. It switches the blurs off and forgets
 * them only if no UI_Blur in the scene still reports that it is blurring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class UI_Blur : MonoBehaviour
{
    /// <summary>
    /// This is read by other instances through isBlurring when they are disabled.
    /// </summary>
    private bool m_isBlurring;
    private List<Blur> m_cameraBlurs = new List<Blur>();
    public int m_blurMultiplier = 1;

    private void OnDisable()
    {
        // The flag is cleared first so this instance doesn't count itself in the scene-wide check
        // below.
        this.m_isBlurring = false;
        foreach (Blur blur3 in this.m_cameraBlurs)
        {
            if (blur3 && (this.m_blurMultiplier != 0))
            {
                // Integer division undoes the multiply from OnEnable: for example, 3 iterations
                // times 2 is 6, and 6 / 2 is 3.
                blur3.iterations /= this.m_blurMultiplier;
            }
        }
        bool flag = true;
        foreach (UI_Blur blur in UnityEngine.Object.FindObjectsOfType<UI_Blur>())
        {
            if (blur.isBlurring)
            {
                flag = false;
                break;
            }
        }
        // If another UI_Blur is still blurring, the blurs stay enabled and the list is kept.
        if (flag)
        {
            foreach (Blur blur2 in this.m_cameraBlurs)
            {
                if (blur2)
                {
                    blur2.enabled = false;
                }
            }
            this.m_cameraBlurs.Clear();
        }
    }

    private void OnEnable()
    {
        this.m_isBlurring = true;
        // The list is rebuilt on each enable, so only blurs found now are tracked and restored.
        this.m_cameraBlurs.Clear();
        UserManager instance = UserManager.Instance;
        if (instance != null)
        {
            using (IEnumerator<UserManager.Player> enumerator = instance.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (enumerator.MoveNext())
                {
                    UserManager.Player current = enumerator.Current;
                    if ((current != null) && (current.CameraGO != null))
                    {
                        Blur componentInChildren = null;
                        componentInChildren = current.CameraGO.GetComponentInChildren<Blur>();
                        if (componentInChildren)
                        {
                            componentInChildren.enabled = true;
                            // The multiplier is applied on every enable and undone in OnDisable.
                            componentInChildren.iterations *= this.m_blurMultiplier;
                            this.m_cameraBlurs.Add(componentInChildren);
                        }
                    }
                }
            }
        }
    }

    public bool isBlurring =>
        this.m_isBlurring;
}
