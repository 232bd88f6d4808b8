/// <summary>
/// How many players a room takes.
/// </summary>
public enum MaxPlays
{
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4,
}
