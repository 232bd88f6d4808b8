/// <summary>
/// One callback through which an implementer draws its part of the GUI.
/// </summary>
public interface IOnGUIUnderling {
    void DoSomeGUI();
}
