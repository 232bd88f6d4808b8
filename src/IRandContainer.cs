/// <summary>
/// InitialiseRand and DestroyRand form a paired setup and teardown for an implementer's Rand state.
/// </summary>
public interface IRandContainer {
    void InitialiseRand ();
    void DestroyRand ();
}
