/// <summary>
/// Connections are added from integer node indices, then Execute returns an int array; end defaults
/// to -1.
/// </summary>
public interface IGraphSearch {
    void AddConnection (int from, GraphConnection connection);
    int[] Execute (int start, int end = -1);
}
