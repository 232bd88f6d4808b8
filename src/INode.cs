/// <summary>
/// A path node with an enabled flag and a target position and rotation; GetNextNode takes a
/// direction and returns a possibly new one through its out parameter.
/// </summary>
public interface INode {
    bool NodeEnabled ();
    UnityEngine.Vector3 GetTargetPosition();
    UnityEngine.Quaternion GetTargetRotation();
    INode GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection);
}
