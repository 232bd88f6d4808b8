/// <summary>
/// Reports object and floor layer numbers, each available directly and through a cached getter.
/// </summary>
public interface IMultiFloorLayer {
    int GetObjectLayer ();
    int GetFloorLayer();
    int GetCachedObjectLayer ();
    int GetCachedFloorLayer();
}
