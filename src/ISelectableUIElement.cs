/// <summary>
/// A UI element that can be queried for enabled and mouse-active state, its 2D centre and extents,
/// and notified on pointer enter and exit.
/// </summary>
public interface ISelectableUIElement {
    bool SelectableUIElementEnabled();
    bool SelectableUIElementMouseActive();
    UnityEngine.Vector2 SelectableUIElementCenterPosition();
    UnityEngine.Vector2 SelectableUIElementExtents();
    void OnSelectableUIElementPointerEnter();
    void OnSelectableUIElementPointerExit();
}
