/// <summary>
/// The kind of online game a room is made for.
/// </summary>
public enum NetGameMode
{
	Coop = 0,
	Versus = 1,
}
