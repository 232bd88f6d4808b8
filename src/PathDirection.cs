/// <summary>
/// Direction of travel along a route of nodes.
/// </summary>
public enum PathDirection
{
	None,
	Forwards,
	Backwards
}
