using UnityEngine;
using UnityEngine.UI;

public class UI_WaitThenClearText : MonoBehaviour {

	public float delay = 0f;
	
	private Text m_textItem = null;

	// Use this for initialization
	void Start () {
	
		m_textItem = GetComponent<Text>();
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Zero or negative delay never clears; clearing happens only once.
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			if ( delay <= 0f) m_textItem.text = string.Empty;
		}	
	}
}
