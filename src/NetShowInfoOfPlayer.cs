using UnityEngine;

/// <summary>
/// A debug label over a networked object naming its view id and owner. A child object's worker
/// calls back while it renders, when the text is brought up to date.
/// </summary>
public class NetShowInfoOfPlayer : MonoBehaviour
{
	public float CharacterSize = 0.25f;

	private GameObject m_label;
	private NetView m_netView;
	private string m_text = string.Empty;

	private void Start()
	{
		m_netView = GetComponent<NetView>();
		m_label = new GameObject("ShowInfoOfPlayer");
		m_label.transform.parent = transform;
		m_label.transform.localPosition = Vector3.up * 2.0f;
		m_label.transform.localScale = Vector3.one * CharacterSize;
		m_label.AddComponent<NetShowInfoOfPlayerWorker>().Init(this);
	}

	private void OnEnable()
	{
		if (m_label != null)
		{
			m_label.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if (m_label != null)
		{
			m_label.SetActive(false);
		}
	}

	public void InternalOnWillRenderObject()
	{
		if (m_netView != null)
		{
			m_text = string.Format("{0} view {1} owner {2}", gameObject.name, m_netView.netViewID, m_netView.OwnerActorNr);
		}
	}
}
