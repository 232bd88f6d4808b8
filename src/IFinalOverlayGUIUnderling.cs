/// <summary>
/// One callback through which an implementer draws its overlay GUI.
/// </summary>
public interface IFinalOverlayGUIUnderling {
    void DoSomeOverlayGUI();
}
