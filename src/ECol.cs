/// <summary>
/// A colour channel's index in the info projector's colour arrays (combined with EColour).
/// </summary>
public enum ECol
{
	R = 0,
	G = 1,
	B = 2,
	A = 3,
}
