/*
 * Makes an image scroll horizontally without end by tiling it with a copy. Awake inserts a new
 * "ScrollingImage" parent that takes over this image's layout, then places this image and the copy
 * side by side inside it, with an optional mask. Each update moves the leading image left by speed
 * times unscaled frame time and places the other image directly after it. When the leading image
 * has scrolled out, the two swap roles.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class UI_ScrollingImage : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Awake reparents this copy and DUOUpdate sets its colour, so it has to be assigned.
	/// </summary>
	public Image m_scrollingCopyImageItem;

	public bool m_showMask = true;

	private RectTransform m_scrollRectTransform;

	private Image m_imageItem;

	/// <summary>
	/// Records which of the two images currently leads on the left.
	/// </summary>
	private ScrollState m_currentScrollState;

	private float m_pixelsPerSecondToMove = 50f;

	public float PixelsPerSecondToMove
	{
		get
		{
			return this.m_pixelsPerSecondToMove;
		}
		set
		{
			this.m_pixelsPerSecondToMove = value;
		}
	}

	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The wrapper copies this image's layout before any reparenting, so it takes the same rect
		// the image had.
		GameObject gameObject = new GameObject("ScrollingImage");
		this.m_scrollRectTransform = gameObject.AddComponent<RectTransform>();
		RectTransform rectTransform = (RectTransform)base.transform;
		this.m_scrollRectTransform.anchoredPosition = rectTransform.anchoredPosition;
		this.m_scrollRectTransform.anchorMin = rectTransform.anchorMin;
		this.m_scrollRectTransform.anchorMax = rectTransform.anchorMax;
		this.m_scrollRectTransform.offsetMin = rectTransform.offsetMin;
		this.m_scrollRectTransform.offsetMax = rectTransform.offsetMax;
		this.m_scrollRectTransform.pivot = rectTransform.pivot;
		this.m_scrollRectTransform.localScale = rectTransform.localScale;
		gameObject.transform.SetParent(base.transform.parent, false);
		// After the move, the image fills the wrapper with zero offsets and unit scale, and the
		// ContentSizeFitter sizes it to its preferred size.
		base.transform.SetParent(gameObject.transform, false);
		rectTransform.localScale = new Vector3(1f, 1f, 1f);
		rectTransform.offsetMin = new Vector2(0f, 0f);
		rectTransform.offsetMax = new Vector2(0f, 0f);
		ContentSizeFitter contentSizeFitter = base.gameObject.AddComponent<ContentSizeFitter>();
		contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		this.m_imageItem = base.GetComponent<Image>();
		this.m_scrollingCopyImageItem.transform.SetParent(gameObject.transform, false);
		RectTransform rectTransform2 = (RectTransform)this.m_scrollingCopyImageItem.transform;
		rectTransform2.localScale = new Vector3(1f, 1f, 1f);
		rectTransform2.offsetMin = new Vector2(0f, 0f);
		rectTransform2.offsetMax = new Vector2(0f, 0f);
		contentSizeFitter = this.m_scrollingCopyImageItem.gameObject.AddComponent<ContentSizeFitter>();
		contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		// The copy starts one image width to the right, so the two tiles touch.
		rectTransform2.anchoredPosition = new Vector2(rectTransform.rect.width, rectTransform2.anchoredPosition.y);
		// Mask needs a Graphic on the same object, hence the Image; hiding the mask graphic clips
		// the children to the wrapper without drawing it.
		if (this.m_showMask)
		{
			gameObject.AddComponent<Image>();
			Mask mask = gameObject.AddComponent<Mask>();
			mask.showMaskGraphic = false;
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		// The copy follows the original's colour, so making the original transparent, as the noise
		// meter does, hides both.
		this.m_scrollingCopyImageItem.color = this.m_imageItem.color;
		RectTransform rectTransform = (RectTransform)base.transform;
		RectTransform rectTransform2 = null;
		RectTransform rectTransform3 = null;
		switch (this.m_currentScrollState)
		{
		case ScrollState.OriginalLeftOrTopMost:
			rectTransform2 = rectTransform;
			rectTransform3 = (RectTransform)this.m_scrollingCopyImageItem.transform;
			break;
		case ScrollState.CopyLeftOrTopMost:
			rectTransform2 = (RectTransform)this.m_scrollingCopyImageItem.transform;
			rectTransform3 = rectTransform;
			break;
		}
		// Half of how much wider the image is than the wrapper: with an image 200 wide and a
		// wrapper 100 wide, num = 50, and the roles swap once the leader's x drops below -200 + 50
		// = -150.
		float num = (rectTransform.rect.width - this.m_scrollRectTransform.rect.width) / 2f;
		if (rectTransform2.anchoredPosition.x < -rectTransform2.rect.width + num)
		{
			switch (this.m_currentScrollState)
			{
			case ScrollState.OriginalLeftOrTopMost:
				this.m_currentScrollState = ScrollState.CopyLeftOrTopMost;
				rectTransform2 = (RectTransform)this.m_scrollingCopyImageItem.transform;
				rectTransform3 = rectTransform;
				break;
			case ScrollState.CopyLeftOrTopMost:
				this.m_currentScrollState = ScrollState.OriginalLeftOrTopMost;
				rectTransform2 = rectTransform;
				rectTransform3 = (RectTransform)this.m_scrollingCopyImageItem.transform;
				break;
			}
		}
		// Unscaled time keeps it scrolling during pause; at 50 px/s and 0.02 s per frame, the
		// leader moves 1 px.
		float num2 = this.m_pixelsPerSecondToMove * Time.unscaledDeltaTime;
		rectTransform2.anchoredPosition = new Vector2(rectTransform2.anchoredPosition.x - num2, rectTransform2.anchoredPosition.y);
		// The trailing image is placed exactly one width after the leader, leaving no gap.
		rectTransform3.anchoredPosition = new Vector2(rectTransform2.anchoredPosition.x + rectTransform2.rect.width, rectTransform2.anchoredPosition.y);
	}

	private enum ScrollState
	{
		OriginalLeftOrTopMost,
		CopyLeftOrTopMost
	}
}
