using UnityEngine;

/// <summary>
/// This is here to work around a Unity bug that we cannot determine the camera
/// RenderTexture for a camera that is currently rendering. So we cannot work
/// out how to render the text to the right place.

/// Since we know the camera is rendering when we get OnWillRenderObject() we can
/// use that to setup the Renderering to the right place by calling into the
/// NetShowInfoOfPlayer script
/// </summary>
public class NetShowInfoOfPlayerWorker : MonoBehaviour
{
    private NetShowInfoOfPlayer m_netShowInfoOfPlayer;

    /// <summary>
    /// Must run before the first render, because OnWillRenderObject uses the reference without a
    /// null check.
    /// </summary>
    public void Init(NetShowInfoOfPlayer netShowInfoOfPlayer)
    {
        m_netShowInfoOfPlayer = netShowInfoOfPlayer;
    }

    /// <summary>
    /// Unity calls this for each camera about to render this object, while that camera is the
    /// current one.
    /// </summary>
    private void OnWillRenderObject()
    {
        m_netShowInfoOfPlayer.InternalOnWillRenderObject();
    }
}
