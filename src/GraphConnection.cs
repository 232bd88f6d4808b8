/// <summary>
/// One weighted edge of the zone-point graph.
/// </summary>
public struct GraphConnection
{
	public int m_destination;
	public float m_weight;
}
