/*
 * Each update, the mouse's movement is treated as a segment from last frame's position to the
 * current one and tested against a box around each registered element that is non-null, enabled
 * and mouse-active. Every enter or exit crossing is written into a reusable pool of hit records.
 * The hits are then sorted by ascending alpha and delivered as pointer-enter or pointer-exit calls
 * in that order. The intersection callback tags each hit with m_currentElement, so that field is
 * set before each box test and cleared afterwards. A per-element flag lets an element that becomes
 * active while already under the pointer get an enter even though no crossing happened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectableUIElementManager : EarlyOrderedUpdateObject
{
    private int m_numHits;
    private Vector3 m_previousMousePosition;
    private LanranixMath.NewIntersection m_newIntersectionDelegate;
    private ISelectableUIElement[] m_registered = new ISelectableUIElement[0];
    private bool[] m_initialUpdate = new bool[0];
    /// <summary>
    /// The pool starts with 64 slots, which Awake fills. NewIntersection indexes it directly by
    /// m_numHits, so Add keeps the capacity ahead of the number of registered elements.
    /// </summary>
    private IntersectionData[] m_hits = new IntersectionData[0x40];
    /// <summary>
    /// This is the element whose box is being tested. NewIntersection reads it to tag each hit.
    /// </summary>
    private ISelectableUIElement m_currentElement;
    private static IntersectionComparer m_intersectionComparer = new IntersectionComparer();
    public static SelectableUIElementManager Instance = null;

    public void Add(ISelectableUIElement elem)
    {
        Helpers.AddToArray<ISelectableUIElement>(ref this.m_registered, elem);
        // The flag starts set, so an element's first active frame can produce an enter if the
        // pointer is already inside it.
        Helpers.AddToArray<bool>(ref this.m_initialUpdate, true);
        // The pool grows by 64 when it holds fewer than two slots per element. For example, 33
        // elements need 66, which is more than 64, so the pool grows to 128. The new slots get
        // fresh objects because Array.Resize leaves them null.
        int length = this.m_hits.Length;
        if (length < (this.m_registered.Length * 2))
        {
            Array.Resize<IntersectionData>(ref this.m_hits, length + 0x40);
            for (int i = length; i < this.m_hits.Length; i++)
            {
                this.m_hits[i] = new IntersectionData();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        // This fills the initial 64 slots. Add's resize only fills slots it adds later.
        for (int i = 0; i < this.m_hits.Length; i++)
        {
            this.m_hits[i] = new IntersectionData();
        }
        // The delegate is created once and reused for every box test and synthetic enter.
        this.m_newIntersectionDelegate = new LanranixMath.NewIntersection(this.NewIntersection);
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        if (Input.mousePresent)
        {
            Vector2 vector = Input.mousePosition;
            Vector3 endPos = new Vector3(vector.x, vector.y, 0f);
            Debug.DrawLine(this.m_previousMousePosition, endPos, Color.green);
            // Only the count is reset each frame. Old records are overwritten, not cleared.
            this.m_numHits = 0;
            for (int i = 0; i < this.m_registered.Length; i++)
            {
                ISelectableUIElement element = this.m_registered[i];
                if ((element != null) && element.SelectableUIElementEnabled() && element.SelectableUIElementMouseActive())
                {
                    Vector2 vector3 = element.SelectableUIElementCenterPosition();
                    Vector2 vector4 = element.SelectableUIElementExtents();
                    Vector3 point = new Vector3(vector3.x, vector3.y, 0f);
                    // The extents are halved in x and y, with a depth of 1 in z, because both
                    // mouse points lie at z = 0.
                    Vector3 vector6 = new Vector3(vector4.x / 2f, vector4.y / 2f, 1f);
                    DebugHelpers.DebugDrawCuboid(point, vector6, Color.white, 0f);
                    this.m_currentElement = element;
                    // The count before the test shows whether this element added any crossing.
                    int numHits = this.m_numHits;
                    Matrix4x4 objectToWorld = Matrix4x4.TRS(point, Quaternion.identity, Vector3.one);
                    LanranixMath.RayIntersectsCuboid(this.m_previousMousePosition, endPos, objectToWorld, vector6, this.m_newIntersectionDelegate);
                    // If the element produced no crossing, was inactive or newly added last frame,
                    // and now contains the pointer, a synthetic enter with alpha 0 is recorded.
                    // Alpha 0 sorts it before any real crossing.
                    if ((this.m_numHits == numHits) && (this.m_initialUpdate[i] && LanranixMath.PointInCuboid(endPos, objectToWorld, vector6)))
                    {
                        this.m_newIntersectionDelegate(new LanranixMath.Intersection { 
                            m_position = endPos,
                            m_alpha = 0f,
                            m_type = LanranixMath.IntersectionType.Enter
                        });
                    }
                    this.m_initialUpdate[i] = false;
                }
                else
                {
                    // A null, disabled or mouse-inactive element re-arms its flag, so its next
                    // active frame checks containment again.
                    this.m_initialUpdate[i] = true;
                }
            }
            this.m_currentElement = null;
            // Only the first m_numHits records are sorted. Equal alphas compare as 0, and
            // Array.Sort is not stable, so the order among ties is not fixed.
            Array.Sort<IntersectionData>(this.m_hits, 0, this.m_numHits, m_intersectionComparer);
            for (int j = 0; j < this.m_numHits; j++)
            {
                // Remove may have cleared the element on a record.
                if (this.m_hits[j].m_element != null)
                {
                    if (this.m_hits[j].m_enter)
                    {
                        this.m_hits[j].m_element.OnSelectableUIElementPointerEnter();
                    }
                    else
                    {
                        this.m_hits[j].m_element.OnSelectableUIElementPointerExit();
                    }
                }
            }
            // The current position becomes the start of next frame's segment. With no mouse
            // present, it keeps its last value.
            this.m_previousMousePosition = endPos;
        }
    }

    public override bool DoFixedUpdate =>
        false;

    public override bool DoLateUpdate =>
        false;

    /// <summary>
    /// Only the regular update runs; updateOrderIndex 2 places it in the early update order.
    /// </summary>
    public override bool DoUpdate =>
        true;

    /// <summary>
    /// This is called by RayIntersectsCuboid and directly for the synthetic enter. Each call uses
    /// up the next pool slot.
    /// </summary>
    private void NewIntersection(LanranixMath.Intersection intersection)
    {
        this.m_hits[this.m_numHits++].Set(this.m_currentElement, intersection.m_type == LanranixMath.IntersectionType.Enter, intersection.m_alpha);
    }

    protected override void OnDestroy()
    {
        Instance = null;
        base.OnDestroy();
    }

    public void Remove(ISelectableUIElement elem)
    {
        // Element references are cleared in every pool slot, including stale ones past the current
        // count.
        for (int i = 0; i < this.m_hits.Length; i++)
        {
            if (this.m_hits[i].m_element == elem)
            {
                this.m_hits[i].m_element = null;
            }
        }
        // An unregistered element is ignored. Removing while keeping order keeps m_registered and
        // m_initialUpdate aligned by index.
        int index = Array.IndexOf<ISelectableUIElement>(this.m_registered, elem);
        if (index >= 0)
        {
            Helpers.RemoveFromArrayMaintainOrder<ISelectableUIElement>(ref this.m_registered, index);
            Helpers.RemoveFromArrayMaintainOrder<bool>(ref this.m_initialUpdate, index);
        }
    }

    public override uint updateOrderIndex =>
        2;

    private class IntersectionComparer : IComparer<SelectableUIElementManager.IntersectionData>
    {
        /// <summary>
        /// Records are ordered by ascending alpha, and equal alphas return 0.
        /// </summary>
        public int Compare(SelectableUIElementManager.IntersectionData first, SelectableUIElementManager.IntersectionData second)
        {
            if (first.m_alpha < second.m_alpha)
            {
                return -1;
            }
            return ((first.m_alpha > second.m_alpha) ? 1 : 0);
        }
    }

    private class IntersectionData
    {
        public ISelectableUIElement m_element;
        public bool m_enter;
        public float m_alpha;
        public IntersectionData()
        {
        }

        public void Set(ISelectableUIElement element, bool enter, float alpha)
        {
            this.m_element = element;
            this.m_enter = enter;
            this.m_alpha = alpha;
        }
    }
}
