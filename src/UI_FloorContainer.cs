/*
 * Holds one floor's selectable items and fades its CanvasGroup toward a target alpha.
 * SetFloorEnabled activates the object and sets the target, and Update turns the object off once
 * it has faded out.
 */
using UnityEngine;

public class UI_FloorContainer : MonoBehaviour
{
	public int m_floorID;
	public float m_alphaTarget;
	public GameObject m_firstSelectedItem = null;
	public UI_FloorItemBase[] m_floorItems = null;
	private CanvasGroup m_group = null;
	
	public void Start()
	{
		m_group = GetComponent<CanvasGroup>();
	}
	
	public void ProcessItems()
	{
		// Includes inactive children; if no default item was set, the first one found becomes the
		// default.
		m_floorItems = GetComponentsInChildren<UI_FloorItemBase>(true);
		if(m_firstSelectedItem == null)
		{
			Debug.LogWarning("Floor " + this.name + " does not have a default toDestroy. The first one has been selected");
			if(m_floorItems.Length > 0)
			{
				m_firstSelectedItem = m_floorItems[0].gameObject;
			}
		}
	}
	
	public void SetFloorEnabled(bool en)
	{
		this.gameObject.SetActive(true);
		m_alphaTarget = en? 1.0f : 0.0f;
	}
	
	public GameObject GetFirstSelectableItem()
	{
		return m_firstSelectedItem;
	}
	
	public void Update()
	{
		// At 2 alpha per second a full fade takes half a second. Below 2/255 with a zero target
		// the object deactivates itself, which also stops Update.
		m_group.alpha = Mathf.MoveTowards(m_group.alpha, m_alphaTarget, 2.0f * Time.deltaTime);
		
		if(m_group.alpha < 2.0f/255.0f && m_alphaTarget == 0.0f)
		{
			this.gameObject.SetActive(false);
		}
	}
}
