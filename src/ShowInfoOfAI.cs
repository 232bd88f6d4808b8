/*
 * Shows a debug label on an AI through a TextMesh on a child GameObject, which is placed at the
 * AI's origin. The label holds either the AI's current behaviour and its time on the stack, or its
 * pathfinding disablers, and is tinted by the AI's starting class type. The static GlobalEnabled
 * and GlobalMode setters push their values to each AI in AIManager.all_AI, adding or removing the
 * component through that AI. Init supplies the AI, Start builds the text object, and Update
 * rebuilds the text every frame. OnWillRenderObject turns the text to face the rendering camera,
 * or hides it when that camera's culling mask excludes the AI's layers.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// Prints debug information about an AI's behaviour stack to an in-game 3d text mesh (billboard) just over their head.
/// </summary>
[DisallowMultipleComponent]
public class ShowInfoOfAI : MonoBehaviour
{
    /// <summary>
    /// Selects what Update writes: the current behaviour with its time on the stack, or the list of
    /// pathfinding disablers.
    /// </summary>
    public enum Mode
    {
        BehaviourStack,
        PathfinderDisablers
    }

    /// <summary>
    /// Start applies this to the TextMesh only when it is positive; zero or less keeps the
    /// TextMesh's own default size.
    /// </summary>
    public float CharacterSize = 0.2f;

    /// <summary>
    /// The same builder is reused every frame and emptied by setting Length, so the label is
    /// rebuilt without a new builder.
    /// </summary>
    private StringBuilder m_stringBuilder = new StringBuilder(256);

    /// <summary>
    /// Created in Start, shown and hidden by OnEnable and OnDisable, and destroyed in OnDestroy.
    /// </summary>
    private GameObject textGo;
    private TextMesh tm;
    public Font font;

    private AI m_aiComponent;
    private MeshRenderer m_meshRenderer;

    /// <summary>
    /// Label tints by starting class type; an unmatched or missing type leaves the label white.
    /// </summary>
    private static Color colourT1 = Color.white;
    private static Color colourT2 = Color.cyan;
    private static Color colourT3 = new Color(0.6f, 0.298039216f, 0.0f); // brown
    private static Color colourT4 = Color.magenta;
    private static Color colourT5 = Color.red;


    public Mode m_mode;

    /// <summary>
    /// Shared by all AIs; both setters act only when the new value differs from the stored one.
    /// </summary>
    private static bool m_sEnabled = false;
    private static Mode m_sMode = Mode.BehaviourStack;

    public static bool GlobalEnabled
    {
        get
        {
            return m_sEnabled;
        }
        set
        {
            if( m_sEnabled != value)
            {
                m_sEnabled = value;

                // Enabling adds the component to any AI that lacks one and enables it; disabling
                // removes the component rather than only disabling it.
                foreach (AI ai in AIManager.all_AI)
                {
                    if(value)
                    {
                        if( ai.ShowInfoOfAI == null )
                        {
                            ai.AddShowInfoOfAI();
                        }

                        // Checked again because the add call is not relied on to have attached a
                        // component.
                        if (ai.ShowInfoOfAI != null)
                        {
                            ai.ShowInfoOfAI.enabled = value;
                        }
                    }
                    else if(ai.ShowInfoOfAI != null)
                    {
                        ai.RemoveShowInfoOfAI();
                    }
                }
            }
        }
    }

    public static Mode GlobalMode
    {
        get
        {
            return m_sMode;
        }
        set
        {
            if( m_sMode != value )
            {
                m_sMode = value;

                // Only AIs that already carry the component get the new mode here.
                foreach (AI ai in AIManager.all_AI)
                {
                    if (ai.ShowInfoOfAI != null)
                    {
                        ai.ShowInfoOfAI.m_mode = value;
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Falls back to the first Font that FindObjectsOfTypeAll returns, so at least one font
        // must be loaded for this index to succeed.
        if (font == null)
        {
            // Use the first loaded font
            font = (Font)Resources.FindObjectsOfTypeAll( typeof(Font))[0];
            Debug.LogWarning("No font defined. Found font: " + font);
        }

        if (tm == null)
        {
            // It has zero local offset, so it follows the AI. The renderer uses the font's
            // material so the glyphs draw from that font.
            textGo = new GameObject("3d text");
            textGo.transform.parent = gameObject.transform;
            textGo.transform.localPosition = Vector3.zero;

            m_meshRenderer = textGo.AddComponent<MeshRenderer>();
            m_meshRenderer.material = font.material;

            tm = textGo.AddComponent<TextMesh>();
            tm.font = font;
            tm.anchor = TextAnchor.MiddleCenter;

            if (CharacterSize > 0.0f)
            {
                tm.characterSize = CharacterSize;
            }
        }
    }

    public void Init(AI ai, bool enabledIn, Mode mode)
    {
        m_aiComponent = ai;
        // Setting enabled triggers OnEnable or OnDisable, which show or hide the text object once
        // Start has created it.
        enabled = enabledIn;

        m_mode = mode;
    }

    /// <summary>
    /// Does nothing until Start has built textGo; the same holds for OnDisable.
    /// </summary>
    public void OnEnable()
    {
        if(textGo != null)
        {
            textGo.SetActive(true);
        }
    }

    public void OnDisable()
    {
        if(textGo != null)
        {
            textGo.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        if(textGo != null)
        {
            Destroy(textGo);
            textGo = null;
        }
    }

    // Update is called once per frame
    void Update()
	{
        Color colour = Color.white;
        
        m_stringBuilder.Length = 0;

        if (m_aiComponent != null)
        {
            switch (m_mode)
            {
                case Mode.BehaviourStack:
                    Health healthComponent = m_aiComponent.GetHealthComponent();

                    // A dead AI shows RIP instead of behaviour details.
                    if (healthComponent.Alive())
                    {
                        AIBehaviour currentBehaviour = m_aiComponent.BehaviourStack.CurrentBehaviour();

                        if (currentBehaviour != null)
                        {
                            // TopOfStackTime is read as seconds. For example, 75.25 gives
                            // 01:15.250, 9.5 gives 09.500 with minutes left out, and 3700 gives
                            // 01:40.000 because hours are not shown.
                            System.TimeSpan t = System.TimeSpan.FromSeconds(currentBehaviour.TopOfStackTime);

                            m_stringBuilder.Append(currentBehaviour.behaviourName);
                            m_stringBuilder.Append(" ");

                            // If we've been in this state for a minute then show minutes too
                            if (t.Minutes > 0)
                            {
                                m_stringBuilder.Append(t.Minutes.ToString("00"));
                                m_stringBuilder.Append(":");
                            }

                            // Show seconds and remaining miliseconds
                            m_stringBuilder.Append(t.Seconds.ToString("00"));
                            m_stringBuilder.Append(".");
                            m_stringBuilder.Append(t.Milliseconds.ToString("000"));

                            // The behaviour is identified by its name string before the cast, and
                            // then its own debug text goes on a second line.
                            if (currentBehaviour.behaviourName == "CombatBehaviour")
                            {
                                CombatBehaviour combatBehaviour = (CombatBehaviour)currentBehaviour;
                                m_stringBuilder.AppendLine();
                                m_stringBuilder.Append(combatBehaviour.GetDebugString());
                            }
                        }
                    }
                    else
                    {
                        m_stringBuilder.Append("RIP");
                    }
                    break;

                case Mode.PathfinderDisablers:
                    // Each entry is written as Key:Value, and entries are joined by " | " only
                    // once the builder already holds text, e.g. "A:x | B:y".
                    var pathfindingDisablers = m_aiComponent.PathFindingDisablers();
                    var disablerEnumerator = pathfindingDisablers.GetEnumerator();
                    while(disablerEnumerator.MoveNext())
                    {
                        if(m_stringBuilder.Length != 0)
                        {
                            m_stringBuilder.Append(" | ");
                        }

                        string disablerText = disablerEnumerator.Current.Value;
                        m_stringBuilder.Append(disablerEnumerator.Current.Key.ToString());
                        m_stringBuilder.Append(":");
                        m_stringBuilder.Append(disablerText);
                    }

                    // Appended as one more entry after the disablers, using the same separator
                    // rule.
                    if(m_aiComponent.SpecialStopAnimation())
                    {
                        if(m_stringBuilder.Length != 0)
                        {
                            m_stringBuilder.Append(" | ");
                        }
                        m_stringBuilder.Append("SpecialStopAnimation");
                    }
                    break;
            }

            // The tint is chosen in both modes and uses the class type the AI started with.
            ClassType classType = m_aiComponent.ClassType;

            if (classType != null)
            {
                ClassType.type classToShow = classType.StartingType;

                switch (classToShow)
                {
                    case ClassType.type.type1:
                        colour = colourT1;
                        break;
                    case ClassType.type.type2:
                        colour = colourT2;
                        break;
                    case ClassType.type.type3:
                        colour = colourT3;
                        break;
                    case ClassType.type.type4:
                        colour = colourT4;
                        break;
                    case ClassType.type.type5:
                        colour = colourT5;
                        break;
                    default:
                        break;
                }
            }
        }

        // An empty builder, for example with no current behaviour or no disablers, shows NONE
        // after the GameObject's name.
        tm.text = string.Format("{0} {1}", m_aiComponent.gameObject.name, m_stringBuilder.Length == 0 ? "NONE" : m_stringBuilder.ToString());
        tm.color = colour;
    }
    
    /// <summary>
    /// Looking at a point one unit along the camera's forward, with the camera's up, gives the text
    /// the camera's own orientation, so it reads square-on instead of turning toward the camera's
    /// position.
    /// </summary>
    private void CameraFacingBillboard(Camera camera)
    {
        textGo.transform.LookAt(textGo.transform.position + (camera.transform.rotation * Vector3.forward),
            camera.transform.rotation * Vector3.up);
    }

    private void OnWillRenderObject()
    {
        if (m_meshRenderer != null)
        {
            // Inside OnWillRenderObject, Camera.current is the camera about to render.
            Camera camera = Camera.current;

            // The text renders only when the camera's culling mask shares at least one bit with
            // the cached object and floor layer mask for this AI.
            bool on = (camera.cullingMask & IMultiFloorLayerHelpers.GetCachedObjectAndFloorLayerMask(m_aiComponent)) != 0;

            if(on)
            {
                CameraFacingBillboard(camera);
            }

            m_meshRenderer.enabled = on;
        }
    }
}
