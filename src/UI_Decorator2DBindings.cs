using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class UI_Decorator2DBindings : MonoBehaviour
{
	public RectTransform m_positioningTransform;
	public Text m_textDescription;
    public Text m_textLongDescription;
    public Text m_collectedCountText;
    public Text m_price;

    [FormerlySerializedAs("m_activatedButton")]
    public GameObject m_interactiveIndicator;

    public GameObject m_highlightedButton;
    public GameObject m_newIndicator;
	public Image m_alwaysOnScreenIndicator;
	public Image m_highlightOnScreenIndicator;
	public Image m_highlightIcon;

	public Canvas m_onCanvas;
	public Canvas m_offCanvas;

	public Image InteractiveIndicatorImage { get; private set; }
	public Sprite m_originalSprite { get; private set; }
	// TextComponents
	private List<Text> m_textComponents = new List<Text>();
	public ReadOnlyCollection<Text> TextComponents
	{
		// This returns a read-only view over the live list, so callers see the cached components
		// without being able to change them.
		get { return m_textComponents.AsReadOnly(); }
	}
	// ImageComponents
	private List<Image> m_imageComponents = new List<Image>();
	public ReadOnlyCollection<Image> ImageComponents
	{
		get { return m_imageComponents.AsReadOnly(); }
	}

	public void Awake ()
	{
		// Cache all the components out of alpha so we can control fading
		m_textComponents = new List<Text>(gameObject.GetComponentsInChildren<Text>());
		m_imageComponents = new List<Image>(gameObject.GetComponentsInChildren<Image>());
		if(m_alwaysOnScreenIndicator != null)
		{
			// The on-screen indicators and highlight icon are excluded so that alpha fades never
			// hide them. Their visibility is driven by enabling them instead.
			m_imageComponents.Remove(m_alwaysOnScreenIndicator);
		}
		if(m_highlightOnScreenIndicator != null)
		{
			m_imageComponents.Remove(m_highlightOnScreenIndicator);
		}
		if(m_highlightIcon != null)
		{
			m_imageComponents.Remove(m_highlightIcon);
		}

		InteractiveIndicatorImage = (m_interactiveIndicator) ? m_interactiveIndicator.GetComponent<Image>() : null;
		if (m_originalSprite == null && InteractiveIndicatorImage != null)
			m_originalSprite = InteractiveIndicatorImage.sprite;

		m_textComponents.TrimExcess();
		m_imageComponents.TrimExcess();

        // Ensure all controlled components are now at zero alpha
        foreach (var text in m_textComponents)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0.0f);
        }

        foreach (var image in m_imageComponents)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0.0f);
        }

        // Ensure Price is deactivated if in safehouse level
        if (Helpers.IsInSafeHouse() && m_price != null)
        {
            m_price.gameObject.SetActive(false);
        }
    }

    public void Start()
    {
		if(m_onCanvas != null)
		{
			// Required because cache them in Awake so need to override it to get it through in Start
			m_onCanvas.overrideSorting = true;
		}

		if(m_offCanvas != null)
		{
			// Required because cache them in Awake so need to override it to get it through in Start
			m_offCanvas.overrideSorting = true;
		}
	}
}
