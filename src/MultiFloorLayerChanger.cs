/*
 * Base for components that move part of a hierarchy onto another layer and later back. Each
 * enabled instance sits in the static m_all array, and on disable it puts its own GameObject back
 * on the layer it had when enabled. Subclasses implement SwitchLayer and RestoreLayer.
 * InternalChangeLayers walks the hierarchy once with Helpers.ChangeLayersRecursively, recording
 * the touched objects in a caller-owned list; later calls just re-layer that list, while
 * InternalChangeLayersBack reverts it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using ExtensionMethods;

//Work out whether objects are within a floor change trigger and change their layer accordingly so they don't get drawn by the wrong camera
public abstract class MultiFloorLayerChanger : MonoBehaviour
{
    //Debugging purposes only 
    public bool m_debugMe = false;
    /// <summary>
    /// Once true, InternalChangeLayers relies on the recorded list; resetFixedHierarchy clears it
    /// to force a fresh walk.
    /// </summary>
    bool m_doneInitialChangeLayers = false; //see comment in InternalChangeLayers()

    public static MultiFloorLayerChanger[] m_all = new MultiFloorLayerChanger[0];

    private int m_correctLayer = -1;
    /// <summary>
    /// Shared by all instances; 0 stands for not yet looked up.
    /// </summary>
    static int m_ignoreRaycastLayer = 0;
    GameObject[] m_scratchPad = null;

    abstract public void SwitchLayer(Camera camera, CameraBase cameraBase);
    abstract public void RestoreLayer();

    public virtual void Init(int maxLayerSwaps)
    {
        m_scratchPad = new GameObject[maxLayerSwaps];
    }

    //Used in the editor to make sure the hierarchy is as expected
    internal void resetFixedHierarchy()
    {
        m_doneInitialChangeLayers = false;
    }

    /// <summary>
    /// The caller keeps changedList and changedCount between calls, since they are the cache. On
    /// cached calls trans, oldLayer and useStopLayer are ignored, and every recorded object gets
    /// layer.
    /// </summary>
    protected void InternalChangeLayers(Transform trans, int layer, int oldLayer, GameObject[] changedList, int changedListSize, ref int changedCount, bool useStopLayer = true)
    {
        //The hierarchy is only walked once, after that the objects found
        //the first time are switched directly
        if(m_doneInitialChangeLayers)
        {
            for(int i = 0; i < changedCount; ++i)
                changedList[i].layer = layer;

            return;
        }        

        // Reset so the walk fills the list from index 0.
        changedCount = 0;
        Helpers.ChangeLayersRecursively(trans, layer, oldLayer, changedList, changedListSize, ref changedCount, useStopLayer);

        m_doneInitialChangeLayers = true;

        if (m_debugMe)
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.InternalChangeLayers, this, "MultiFloorLayerChanger.InternalChangeLayers - {0} initial changedCount = {1}", gameObject.name, changedCount);
    }

    protected void InternalChangeLayersBack(int oldLayer, GameObject[] changedList, int changedCount)
    {
        for(int i = 0; i < changedCount; ++i)
        {
            changedList[i].layer = oldLayer;
        }
    }

    /// <summary>
    /// Rows run to the longer count. With counts 3 and 5, rows 3 and 4 show "null" on the initial
    /// side, while null slots within a count show "??NULL??".
    /// </summary>
    void ReportChangedHierarchy(int initialCount, GameObject[] initialList, int changedCount, GameObject[] changedList)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(512);
        builder.AppendLine("CRITICAL ERROR: You made me a promise and you do THIS? The hierarchy has changed even though you said it would not [click me]");
        
        builder.AppendFormat("initialCount = {0}, changedCount = {1}, initialCount == changedCount is {2}", initialCount, changedCount, initialCount == changedCount);
        builder.AppendLine("");

        int biggest = initialCount > changedCount ? initialCount : changedCount;
        for(int i = 0; i < biggest; ++i)
        {
            string initial = i < initialCount ? ( initialList[i] == null ? "??NULL??" : initialList[i].GetPath('|', false) ) : "null";
            string changed = i < changedCount ? ( changedList[i] == null ? "??NULL??" : changedList[i].GetPath('|', false) ) : "null";
            builder.AppendFormat("initialList[{0}] = {1}, changedList[{0}] = {2}, initialList[{0}] == changedList[{0}] is {3}", i, initial, changed, string.Compare(initial,changed) == 0);
            builder.AppendLine("");
        }

        Debug.LogError(builder.ToString(), this);
    }

    public int ignoreRaycastLayer
    {
        get { return m_ignoreRaycastLayer; }
    }

    protected virtual void OnEnable()
    {
        Helpers.AddToArray(ref m_all, this);

        if (m_ignoreRaycastLayer == 0)
        {
            m_ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
        }

        //needed for restoration of the layer in OnDisable
        m_correctLayer = gameObject.layer;       
    }

    /// <summary>
    /// Uses the layer stored by OnEnable, undoing any change left on this GameObject.
    /// </summary>
    protected virtual void OnDisable()
    {
        Helpers.RemoveFromArrayQuick(ref m_all, this);
        gameObject.layer = m_correctLayer;
    }

    protected virtual void Awake()
    {
    }
}
