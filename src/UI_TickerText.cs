/*
 * Keeps a UI Text readable inside a fixed box: Awake wraps the text in a new masked parent that
 * becomes the viewport, and lets the text grow to its preferred size. Each update compares that
 * size to the viewport; overflowing text is first shrunk to a reduced font size and, if it still
 * overflows, either scrolls as an endless loop with a duplicate copy or bounces between its two
 * ends. Text is hidden at alpha 0 while it is being measured after a change. A resize group can
 * make members share the reduced size, and UI_TickerTextSync holds bounce tickers of the same type
 * at their pauses until all have arrived.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class UI_TickerText : GenericDeterministicUpdateObject
{
    /// <summary>
    /// The cycle order is move, pause, move the other way, pause. Each pause ends only after
    /// m_bouncePauseDelay and a go-ahead from UI_TickerTextSync.
    /// </summary>
    enum HorizontalBounceState
    {
        MoveLeft,
        PauseLeft,
        MoveRight,
        PauseRight
    };

    /// <summary>
    /// Says which of the two text objects leads the scroll: the one further left for horizontal, or
    /// further up for vertical. The other text is placed directly after the leader.
    /// </summary>
    enum ScrollState
    {
        OriginalLeftOrTopMost,
        CopyLeftOrTopMost
    };

    /// <summary>
    /// Vertical counterpart of HorizontalBounceState; a new string starts in MoveUp.
    /// </summary>
    enum VerticalBounceState
    {
        MoveUp,
        PauseTop,
        MoveDown,
        PauseBottom
    };

    public enum TickerType
    {
        HorizontalScroll,
        HorizontalBounce,
        VerticalScroll,
        VerticalBounce
    };

    const float m_padding = 0.0f;
    /// <summary>
    /// Scroll and bounce speed in anchored-position units per second of unscaled time, so motion
    /// continues when Time.timeScale is 0. At 60 frames per second this is about 0.83 per frame.
    /// </summary>
    const float m_pixelsPerSecondToMove = 50.0f;
    /// <summary>
    /// Seconds after a new string before overflowing text starts moving, unless m_immediateScroll
    /// is set.
    /// </summary>
    const float m_initialScrollDelay = 3.0f;
    const float m_bouncePauseDelay = 1.0f;
    const int kMinimumFontSize = 17;

    public TickerType m_tickerType = TickerType.HorizontalBounce;
    public bool m_immediateScroll;
    public bool m_centreAlignVerticalMovingText;

    /// <summary>
    /// Second Text with the same string, required for the two scroll types. Awake moves it into the
    /// viewport, and it trails the original so the loop shows no gap.
    /// </summary>
    public Text m_scrollingCopyTextItem;

    /// <summary>
    /// The viewport: the new parent created in Awake, which takes over this object's original
    /// layout and is the size the text is measured against.
    /// </summary>
    RectTransform m_scrollRectTransform;
    /// <summary>
    /// Seconds since the current string appeared or the component was enabled; compared with
    /// m_initialScrollDelay.
    /// </summary>
    float m_displayedTime;
    Text m_textItem;
    /// <summary>
    /// Last string seen on m_textItem; a mismatch marks a text change.
    /// </summary>
    string m_displayedString;
    int m_originalFontSize;
    int m_reducedFontSize;
    public ContentSizeFitter.FitMode m_defaultHorizontalFitMode = ContentSizeFitter.FitMode.PreferredSize;
    public ContentSizeFitter.FitMode m_defaultVerticalFitMode = ContentSizeFitter.FitMode.PreferredSize;
    /// <summary>
    /// Colour saved while the text is hidden at alpha 0, restored once sizing is settled.
    /// </summary>
    Color m_colorToRestoreTo;
    bool m_currentlyUsingHideColour;
    UI_TickerTextResizeGroup m_resizeGroup;
    /// <summary>
    /// Set on a text change when this ticker is in a group. The first update that finds the text
    /// fitting then skips the group check and colour restore, leaving one more update for the other
    /// members to settle.
    /// </summary>
    bool m_waitCheckIfGroupResizeNeeded;

    /// <summary>
    /// Result of the latest size comparison. It keeps the previous string's value until the first
    /// update after a change.
    /// </summary>
    bool m_textFits;
    ScrollState m_currentScrollState;
    HorizontalBounceState m_currentHorizontalBounceState;
    VerticalBounceState m_currentVerticalBounceState;
    /// <summary>
    /// Seconds spent in the current bounce pause, reset on each arrival at an end.
    /// </summary>
    float m_currentPauseTime;

    UI_FadeElementSwapper m_fadeElementSwapper;
    public bool m_showMask = true;

    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    public TickerType Type
    {
        get
        {
            return m_tickerType;
        }
    }

    public bool NeedsToScroll
    {
        get
        {
            return !m_textFits;
        }
    }

    /// <summary>
    /// True while the text is at the reduced size; UI_TickerTextResizeGroup reads this for each
    /// other member.
    /// </summary>
    public bool HasScaledDownText
    {
        get
        {
            return m_textItem != null && m_textItem.fontSize == m_reducedFontSize;
        }
    }

    /// <summary>
    /// Read by UI_TickerTextSync: true once this ticker has sat at either end of its bounce for at
    /// least m_bouncePauseDelay, and false while moving. For scroll types it logs an error and
    /// returns true.
    /// </summary>
    public bool AtEndOfWait
    {
        get
        {
            if (m_tickerType == TickerType.HorizontalBounce)
            {
                return (m_currentHorizontalBounceState == HorizontalBounceState.PauseLeft || m_currentHorizontalBounceState == HorizontalBounceState.PauseRight) && m_currentPauseTime >= m_bouncePauseDelay;
            }
            else if (m_tickerType == TickerType.VerticalBounce)
            {
                return (m_currentVerticalBounceState == VerticalBounceState.PauseBottom || m_currentVerticalBounceState == VerticalBounceState.PauseTop) && m_currentPauseTime >= m_bouncePauseDelay;
            }
            else
            {
                Debug.LogError("Asking TickerText if it is AtEndOfWait when it isn't a bounce type, shouldn't be doing this", this);
                return true;
            }
        }
    }

    /// <summary>
    /// Called by UI_TickerTextResizeGroup.Awake for each listed member.
    /// </summary>
    public void SetResizeGroup(UI_TickerTextResizeGroup resizeGroup)
    {
        m_resizeGroup = resizeGroup;
    }

    /// <summary>
    /// Builds the viewport. A new object copies this RectTransform's anchors, offsets, pivot and
    /// scale, takes its place under the original parent, and adopts this object as its child. The
    /// text object then gets zero offsets, unit scale and a ContentSizeFitter, so its rect follows
    /// the text's preferred size while the viewport keeps the original box.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_fadeElementSwapper = GetComponent<UI_FadeElementSwapper>();

        //Need to move rectTransform to child in order to support scaling. Only worked out in hypersense that for RectTransforms you can't just use transform.position.
        GameObject rectHolderChild = new GameObject("TickerText");
        m_scrollRectTransform = rectHolderChild.AddComponent<RectTransform>();

        //copy everything and put this as the child to this object
        RectTransform item = (RectTransform)transform;
        m_scrollRectTransform.anchoredPosition = item.anchoredPosition;
        m_scrollRectTransform.anchorMin = item.anchorMin;
        m_scrollRectTransform.anchorMax = item.anchorMax;
        m_scrollRectTransform.offsetMin = item.offsetMin;
        m_scrollRectTransform.offsetMax = item.offsetMax;
        m_scrollRectTransform.pivot = item.pivot;
        m_scrollRectTransform.localScale = item.localScale;
        // With worldPositionStays false, the copied local values are kept as they are under the
        // original parent, so the viewport occupies the text's old box.
        rectHolderChild.transform.SetParent(transform.parent, false);
        transform.SetParent(rectHolderChild.transform, false);

        //Reset these so the text is scrollable (ContentSizeFitter will set it to the correct value).
        item.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        item.offsetMin = new Vector2(0, 0);
        item.offsetMax = new Vector2(0, 0);

        //Add an autosizer so the item gets the correct size if font gets changed for localization
        ContentSizeFitter csf = gameObject.AddComponent<ContentSizeFitter>();
        csf.horizontalFit = m_defaultHorizontalFitMode;
        csf.verticalFit = m_defaultVerticalFitMode;

        m_textItem = GetComponent<Text>();
        // Horizontal types keep the text on one line and let it run past the box; vertical types
        // wrap it.
        switch (m_tickerType)
        {
            case TickerType.HorizontalScroll:
            case TickerType.HorizontalBounce:
            {
                if (m_textItem != null)
                {
                    m_textItem.horizontalOverflow = HorizontalWrapMode.Overflow;
                    m_textItem.verticalOverflow = VerticalWrapMode.Overflow;
                }

                break;
            }
            case TickerType.VerticalScroll:
            case TickerType.VerticalBounce:
            {
                // Fixes the preferred width to the viewport's width, so the fitter wraps at the
                // box edge and only the height grows with the text.
                LayoutElement csfMyRectSetsHeight = gameObject.AddComponent<LayoutElement>();
                csfMyRectSetsHeight.preferredWidth = m_scrollRectTransform.rect.width;

                if (m_textItem != null)
                {
                    m_textItem.horizontalOverflow = HorizontalWrapMode.Wrap;
                    m_textItem.verticalOverflow = VerticalWrapMode.Overflow;
                }

                break;
            }
        }

        // Set the font sizes
        if (m_textItem != null)
        {
            m_originalFontSize = m_textItem.fontSize;
            // The reduced size is two thirds of the original, truncated, but at least
            // kMinimumFontSize. For example, 36 gives 24, while 24 gives 16 and is raised to 17.
            m_reducedFontSize = Mathf.Max((int)(m_originalFontSize * 0.6666667f), kMinimumFontSize);
        }

        if (m_tickerType == TickerType.HorizontalScroll || m_tickerType == TickerType.VerticalScroll)
        {
            //Set up the scrolling copy text object
            m_scrollingCopyTextItem.transform.SetParent(rectHolderChild.transform, false);

            // The copy becomes a sibling of the text inside the viewport and gets the same zero
            // offsets, unit scale and fitter.
            RectTransform scrollingCopyTextRect = (RectTransform)m_scrollingCopyTextItem.transform;
            scrollingCopyTextRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            scrollingCopyTextRect.offsetMin = new Vector2(0, 0);
            scrollingCopyTextRect.offsetMax = new Vector2(0, 0);

            csf = m_scrollingCopyTextItem.gameObject.AddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            if (m_tickerType == TickerType.HorizontalScroll)
            {
                // Starts one text width to the right, the slot it fills when trailing.
                scrollingCopyTextRect.anchoredPosition = new Vector2(item.rect.width, scrollingCopyTextRect.anchoredPosition.y);

                m_scrollingCopyTextItem.horizontalOverflow = HorizontalWrapMode.Overflow;
                m_scrollingCopyTextItem.verticalOverflow = VerticalWrapMode.Overflow;
            }
            else
            {
                // Starts one text height below, where the vertical scroll keeps the trailing copy.
                scrollingCopyTextRect.anchoredPosition = new Vector2(scrollingCopyTextRect.anchoredPosition.x, -item.rect.height);

                // We need to set the wrapping property on the scrolling text(The secondary child text object with the same text as the original) 
                // to get add wrapping functionality to the vertical scroller
                LayoutElement csfMyRectSetsHeight = m_scrollingCopyTextItem.gameObject.AddComponent<LayoutElement>();
                csfMyRectSetsHeight.preferredWidth = m_scrollRectTransform.rect.width;

                m_scrollingCopyTextItem.horizontalOverflow = HorizontalWrapMode.Wrap;
                m_scrollingCopyTextItem.verticalOverflow = VerticalWrapMode.Overflow;
                m_scrollingCopyTextItem.alignment = TextAnchor.UpperLeft;
            }

            // Stays hidden until UpdateTickerText finds that the text must scroll.
            m_scrollingCopyTextItem.gameObject.SetActive(false);
        }

        if (m_showMask)
        {
            // A Mask needs a graphic to define its area. The Image is kept but not drawn, so only
            // the clipping remains.
            rectHolderChild.AddComponent<Image>();
            Mask holderMask = rectHolderChild.AddComponent<Mask>();
            holderMask.showMaskGraphic = false;
        }

        // Initial placement by alignment, before any measuring.
        AlignText(item);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Restarting the delay means a re-enabled ticker waits m_initialScrollDelay again before
        // moving.
        m_displayedTime = 0.0f;
        // Registers with UI_TickerTextSync, which scans all active tickers of the same type before
        // releasing a bounce pause.
        UI_TickerTextSync.m_allActive.Add(this);
    }

    protected override void OnDisable()
    {
        m_displayedTime = 0.0f;
        UI_TickerTextSync.m_allActive.Remove(this);

        base.OnDisable();
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        UpdateTickerText();
    }

    /// <summary>
    /// Runs once per update and requires a Text on this object. A changed string resets font sizes,
    /// hides the text and restarts the state machines, without measuring. Later updates measure:
    /// fitting text is aligned and shown, and overflowing text at the original size is shrunk and
    /// remeasured on the next update. Overflowing text at the reduced size is shown and, after the
    /// delay, scrolled or bounced.
    /// </summary>
    public void UpdateTickerText()
    {
        RectTransform myRect = (RectTransform)transform;

        // A change is found by comparing with the last seen string, so assigning the same text
        // again triggers nothing.
        if (m_displayedString != m_textItem.text)
        {
            if (m_scrollingCopyTextItem)
            {
                m_displayedString = m_textItem.text;

                if (m_tickerType == TickerType.HorizontalScroll)
                {
                    //Need a space prefix and suffix 
                    m_scrollingCopyTextItem.text = " " + m_displayedString + " ";
                }
                else
                {
                    // Need to add in newlines so we can wrap the copy text above the mask
                    m_scrollingCopyTextItem.text = "\n\n" + m_displayedString;
                }

                // Both texts return to full size, so each new string is first tried at the
                // original size.
                m_textItem.fontSize = m_scrollingCopyTextItem.fontSize = m_originalFontSize;
            }
            else
            {
                m_displayedString = m_textItem.text;
                m_textItem.fontSize = m_originalFontSize;
            }
            // Hiding here keeps the text at alpha 0 through the size checks that follow, until it
            // is known to fit or to need scrolling at the reduced size.
            GetRestoreColourAndHide();
            m_displayedTime = 0.0f;
            // The bounce starts leftward (horizontal) or upward (vertical), and the original text
            // leads the scroll again.
            m_currentHorizontalBounceState = HorizontalBounceState.MoveLeft;
            m_currentVerticalBounceState = VerticalBounceState.MoveUp;
            m_currentScrollState = ScrollState.OriginalLeftOrTopMost;

            //We have to check whether all our tickertexts will fit in their own space before setting them all to use reduced size
            if (m_resizeGroup != null)
            {
                m_waitCheckIfGroupResizeNeeded = true;
            }
        }
        else
        {
            bool checkCentreAlign = false;
            if (m_tickerType == TickerType.HorizontalScroll || m_tickerType == TickerType.HorizontalBounce)
            {
                // Fits when the content rect is no wider than the viewport. The vertical types
                // compare heights instead, and only they record the result for the centre
                // alignment below.
                m_textFits = myRect.rect.width <= m_scrollRectTransform.rect.width;
            }
            else
            {
                checkCentreAlign = m_textFits = myRect.rect.height <= m_scrollRectTransform.rect.height;
            }

            if (m_textFits)
            {
                if (!m_waitCheckIfGroupResizeNeeded)
                {
                    // In a group, a fitting member still switches to the reduced size when another
                    // member already uses it, so the group shows one size. For example, with two
                    // members at 30, if one overflows and drops to 20, the other follows on its
                    // next update even though 30 would fit.
                    if (m_resizeGroup != null && m_textItem.fontSize == m_originalFontSize && m_resizeGroup.OtherGroupMembersAreResized(this))
                    {
                        m_textItem.fontSize = m_reducedFontSize;
                    }

                    RestoreAndSyncColour();
                    AlignText(myRect);
                }

                // Cleared here, so the group check above is skipped only on the first fitting
                // update after a change.
                m_waitCheckIfGroupResizeNeeded = false;

                if (checkCentreAlign)
                {
                    // Fitting vertical text is centred vertically, and horizontally too when
                    // m_centreAlignVerticalMovingText is set. AlignText above used the previous
                    // alignment, so the new one takes effect on the next update.
                    m_textItem.alignment = m_centreAlignVerticalMovingText ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
                }
                if (m_scrollingCopyTextItem)
                {
                    m_scrollingCopyTextItem.gameObject.SetActive(false);
                }
            }
            else
            {
                // First overflow at the original size: shrink both texts and hide the copy,
                // keeping the text hidden. The next update remeasures at the smaller size.
                if (m_textItem.fontSize == m_originalFontSize)
                {
                    m_textItem.fontSize = m_reducedFontSize;

                    if (m_scrollingCopyTextItem)
                    {
                        m_scrollingCopyTextItem.fontSize = m_reducedFontSize;
                        m_scrollingCopyTextItem.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // The text still overflows at the reduced size, so it must move; vertical
                    // scrolling reads from the top.
                    if (m_tickerType == TickerType.VerticalScroll)
                    {
                        m_textItem.alignment = TextAnchor.UpperLeft;
                    }
                    RestoreAndSyncColour();

                    // The text moves only once more than m_initialScrollDelay seconds have passed
                    // since the change, unless m_immediateScroll is set. Until then it is shown at
                    // its aligned spot.
                    if (m_displayedTime > m_initialScrollDelay || m_immediateScroll)
                    {
                        // Half the excess size. Content 300 wide in a 200 viewport gives overlapX
                        // 50, so positions -50 and 50 bring the text's right and left ends to the
                        // viewport's edges, matching AlignText's right and left cases.
                        float overlapX = (myRect.rect.width - m_scrollRectTransform.rect.width) / 2.0f;
                        float overlapY = (myRect.rect.height - m_scrollRectTransform.rect.height) / 2.0f;
                        switch (m_tickerType)
                        {
                            case TickerType.HorizontalScroll:
                            {
                                // The copy joins the loop. The leader moves left and the other
                                // text is placed exactly one leader width to its right, so the
                                // string repeats without a gap.
                                m_scrollingCopyTextItem.gameObject.SetActive(true);

                                RectTransform mainTransformToPosition = null;
                                RectTransform otherTransformToPosition = null;

                                switch (m_currentScrollState)
                                {
                                    case ScrollState.OriginalLeftOrTopMost:
                                        mainTransformToPosition = myRect;
                                        otherTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                        break;

                                    case ScrollState.CopyLeftOrTopMost:
                                        mainTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                        otherTransformToPosition = myRect;
                                        break;
                                }

                                // Once the leader's x drops below overlapX minus its width, it has
                                // left the viewport to the left. The trailing text then takes the
                                // lead and the old leader is repositioned behind it. For example,
                                // with width 300 and overlapX 50, the swap happens once x is below
                                // -250.
                                if (mainTransformToPosition.anchoredPosition.x < -mainTransformToPosition.rect.width + overlapX)
                                {
                                    switch (m_currentScrollState)
                                    {
                                        case ScrollState.OriginalLeftOrTopMost:
                                            m_currentScrollState = ScrollState.CopyLeftOrTopMost;
                                            mainTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                            otherTransformToPosition = myRect;
                                            break;

                                        case ScrollState.CopyLeftOrTopMost:
                                            m_currentScrollState = ScrollState.OriginalLeftOrTopMost;
                                            mainTransformToPosition = myRect;
                                            otherTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                            break;
                                    }
                                }

                                float translateX = m_pixelsPerSecondToMove * Time.unscaledDeltaTime;

                                mainTransformToPosition.anchoredPosition = new Vector2(mainTransformToPosition.anchoredPosition.x - translateX, mainTransformToPosition.anchoredPosition.y);
                                otherTransformToPosition.anchoredPosition = new Vector2(mainTransformToPosition.anchoredPosition.x + mainTransformToPosition.rect.width, mainTransformToPosition.anchoredPosition.y);

                                break;
                            }
                            case TickerType.HorizontalBounce:
                            {
                                float translateX = m_pixelsPerSecondToMove * Time.unscaledDeltaTime;

                                switch (m_currentHorizontalBounceState)
                                {
                                    case HorizontalBounceState.MoveLeft:
                                    {
                                        // Steps left and clamps at -overlapX. Arriving there
                                        // starts the pause, resets its timer and tells
                                        // UI_TickerTextSync that a ticker has begun waiting.
                                        Vector2 restrictedPosition = new Vector2(myRect.anchoredPosition.x - translateX, myRect.anchoredPosition.y);
                                        float clampedX = -overlapX;
                                        if (restrictedPosition.x <= clampedX)
                                        {
                                            restrictedPosition.Set(clampedX, restrictedPosition.y);
                                            m_currentHorizontalBounceState = HorizontalBounceState.PauseLeft;
                                            UI_TickerTextSync.StartedWaiting();
                                            m_currentPauseTime = 0.0f;
                                        }
                                        myRect.anchoredPosition = restrictedPosition;
                                        break;
                                    }
                                    case HorizontalBounceState.PauseLeft:
                                        m_currentPauseTime += Time.unscaledDeltaTime;
                                        // Leaves the pause only after more than m_bouncePauseDelay
                                        // and once ReadyToMove agrees. ReadyToMove refuses while
                                        // any active ticker of the same type that needs scrolling
                                        // has not yet waited out its own pause, so they all set
                                        // off together.
                                        if (m_currentPauseTime > m_bouncePauseDelay && UI_TickerTextSync.ReadyToMove(m_tickerType))
                                        {
                                            m_currentHorizontalBounceState = HorizontalBounceState.MoveRight;
                                        }
                                        break;
                                    case HorizontalBounceState.MoveRight:
                                    {
                                        // Mirror of MoveLeft, clamped at +overlapX.
                                        Vector2 restrictedPosition = new Vector2(myRect.anchoredPosition.x + translateX, myRect.anchoredPosition.y);
                                        float clampedX = overlapX;
                                        if (restrictedPosition.x >= clampedX)
                                        {
                                            restrictedPosition.Set(clampedX, restrictedPosition.y);
                                            m_currentHorizontalBounceState = HorizontalBounceState.PauseRight;
                                            UI_TickerTextSync.StartedWaiting();
                                            m_currentPauseTime = 0.0f;
                                        }
                                        myRect.anchoredPosition = restrictedPosition;
                                        break;
                                    }
                                    case HorizontalBounceState.PauseRight:
                                        m_currentPauseTime += Time.unscaledDeltaTime;
                                        if (m_currentPauseTime > m_bouncePauseDelay && UI_TickerTextSync.ReadyToMove(m_tickerType))
                                        {
                                            m_currentHorizontalBounceState = HorizontalBounceState.MoveLeft;
                                        }
                                        break;
                                }
                                break;
                            }
                            case TickerType.VerticalScroll:
                            {
                                // Same looping as the horizontal scroll, turned upward: the leader
                                // rises and the other text sits one leader height below it.
                                m_scrollingCopyTextItem.gameObject.SetActive(true);

                                RectTransform mainTransformToPosition = null;
                                RectTransform otherTransformToPosition = null;

                                switch (m_currentScrollState)
                                {
                                    case ScrollState.OriginalLeftOrTopMost:
                                        mainTransformToPosition = myRect;
                                        otherTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                        break;

                                    case ScrollState.CopyLeftOrTopMost:
                                        mainTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                        otherTransformToPosition = myRect;
                                        break;
                                }

                                // The leader has risen past the top once its y exceeds its height
                                // minus overlapY; the texts then swap roles as in the horizontal
                                // case.
                                if (mainTransformToPosition.anchoredPosition.y > mainTransformToPosition.rect.height - overlapY)
                                {
                                    switch (m_currentScrollState)
                                    {
                                        case ScrollState.OriginalLeftOrTopMost:
                                            m_currentScrollState = ScrollState.CopyLeftOrTopMost;
                                            mainTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                            otherTransformToPosition = myRect;
                                            break;

                                        case ScrollState.CopyLeftOrTopMost:
                                            m_currentScrollState = ScrollState.OriginalLeftOrTopMost;
                                            mainTransformToPosition = myRect;
                                            otherTransformToPosition = (RectTransform)m_scrollingCopyTextItem.transform;
                                            break;
                                    }
                                }

                                float translateY = m_pixelsPerSecondToMove * Time.unscaledDeltaTime;
                                mainTransformToPosition.anchoredPosition = new Vector2(mainTransformToPosition.anchoredPosition.x, mainTransformToPosition.anchoredPosition.y + translateY);
                                otherTransformToPosition.anchoredPosition = new Vector2(mainTransformToPosition.anchoredPosition.x, mainTransformToPosition.anchoredPosition.y - mainTransformToPosition.rect.height);
                                break;
                            }
                            case TickerType.VerticalBounce:
                            {
                                // Same cycle as the horizontal bounce, between -overlapY and
                                // +overlapY; a new string begins with MoveUp.
                                float translateY = m_pixelsPerSecondToMove * Time.unscaledDeltaTime;

                                switch (m_currentVerticalBounceState)
                                {
                                    case VerticalBounceState.MoveDown:
                                    {
                                        Vector2 restrictedPosition = new Vector2(myRect.anchoredPosition.x, myRect.anchoredPosition.y - translateY);
                                        float clampedY = -overlapY;
                                        if (restrictedPosition.y <= clampedY)
                                        {
                                            restrictedPosition.Set(restrictedPosition.x, clampedY);
                                            m_currentVerticalBounceState = VerticalBounceState.PauseBottom;
                                            UI_TickerTextSync.StartedWaiting();
                                            m_currentPauseTime = 0.0f;
                                        }
                                        myRect.anchoredPosition = restrictedPosition;
                                        break;
                                    }
                                    case VerticalBounceState.PauseBottom:
                                        m_currentPauseTime += Time.unscaledDeltaTime;
                                        if (m_currentPauseTime > m_bouncePauseDelay && UI_TickerTextSync.ReadyToMove(m_tickerType))
                                        {
                                            m_currentVerticalBounceState = VerticalBounceState.MoveUp;
                                        }
                                        break;
                                    case VerticalBounceState.MoveUp:
                                    {
                                        Vector2 restrictedPosition = new Vector2(myRect.anchoredPosition.x, myRect.anchoredPosition.y + translateY);
                                        float clampedY = overlapY;
                                        if (restrictedPosition.y >= clampedY)
                                        {
                                            restrictedPosition.Set(restrictedPosition.x, clampedY);
                                            m_currentVerticalBounceState = VerticalBounceState.PauseTop;
                                            UI_TickerTextSync.StartedWaiting();
                                            m_currentPauseTime = 0.0f;
                                        }
                                        myRect.anchoredPosition = restrictedPosition;
                                        break;
                                    }
                                    case VerticalBounceState.PauseTop:
                                        m_currentPauseTime += Time.unscaledDeltaTime;
                                        if (m_currentPauseTime > m_bouncePauseDelay && UI_TickerTextSync.ReadyToMove(m_tickerType))
                                        {
                                            m_currentVerticalBounceState = VerticalBounceState.MoveDown;
                                        }
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // During the initial delay, the text sits at its aligned position with the
                        // copy hidden.
                        AlignText(myRect);
                        if (m_scrollingCopyTextItem)
                        {
                            m_scrollingCopyTextItem.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        // Counted on every call, including the one that detected a change and reset the count.
        m_displayedTime += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Saves the colour and sets alpha 0 on both texts. The m_currentlyUsingHideColour guard means
    /// a second change while hidden keeps the saved colour rather than overwriting it with the
    /// transparent one. Nothing happens when a UI_FadeElementSwapper is on the object.
    /// </summary>
    void GetRestoreColourAndHide()
    {
        //Because the fade element swapper also uses the alpha, half the points of this funciton wont be neccesary
        if (m_currentlyUsingHideColour == false && m_fadeElementSwapper == null)
        {
            m_colorToRestoreTo = m_textItem.color;
            m_textItem.color = new Color(m_colorToRestoreTo.r, m_colorToRestoreTo.g, m_colorToRestoreTo.b, 0.0f);

            if (m_scrollingCopyTextItem)
            {
                m_scrollingCopyTextItem.color = m_textItem.color;
            }

            m_currentlyUsingHideColour = true;
        }
    }

    /// <summary>
    /// Undoes GetRestoreColourAndHide. When nothing is hidden, it instead copies the main text's
    /// colour to the copy whenever they differ, so both texts stay matched if the main colour
    /// changes.
    /// </summary>
    void RestoreAndSyncColour()
    {
        if (m_currentlyUsingHideColour == true && m_fadeElementSwapper == null)
        {
            m_textItem.color = m_colorToRestoreTo;

            if (m_scrollingCopyTextItem)
            {
                m_scrollingCopyTextItem.color = m_colorToRestoreTo;
            }

            m_currentlyUsingHideColour = false;
        }
        else if (m_scrollingCopyTextItem && m_scrollingCopyTextItem.color != m_textItem.color)
        {
            m_scrollingCopyTextItem.color = m_textItem.color;
        }
    }

    /// <summary>
    /// Places the content inside the viewport so its edges meet the viewport edges named by the
    /// alignment, using half the size difference on each axis. For example, 120-wide text in a 200
    /// viewport gets x -40 for left, 0 for centre and 40 for right. Every TextAnchor value has a
    /// case.
    /// </summary>
    void AlignText(RectTransform myRectTransform)
    {
        switch (m_textItem.alignment)
        {
            case TextAnchor.UpperLeft:
                myRectTransform.anchoredPosition = new Vector2(-(m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, (m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
            case TextAnchor.MiddleLeft:
                myRectTransform.anchoredPosition = new Vector2(-(m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, 0.0f);
                break;
            case TextAnchor.LowerLeft:
                myRectTransform.anchoredPosition = new Vector2(-(m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, -(m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
            case TextAnchor.LowerCenter:
                myRectTransform.anchoredPosition = new Vector2(0.0f, -(m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
            case TextAnchor.MiddleCenter:
                myRectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                break;
            case TextAnchor.UpperCenter:
                myRectTransform.anchoredPosition = new Vector2(0.0f, (m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
            case TextAnchor.LowerRight:
                myRectTransform.anchoredPosition = new Vector2((m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, -(m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
            case TextAnchor.MiddleRight:
                myRectTransform.anchoredPosition = new Vector2((m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, 0.0f);
                break;
            case TextAnchor.UpperRight:
                myRectTransform.anchoredPosition = new Vector2((m_scrollRectTransform.rect.width - myRectTransform.rect.width) / 2.0f, (m_scrollRectTransform.rect.height - myRectTransform.rect.height) / 2.0f);
                break;
        }
    }
}
