/// <summary>
/// Supplies the Collider an implementer uses for being tracked.
/// </summary>
public interface ITrackable {
    UnityEngine.Collider GetTrackableCollider ();
}
