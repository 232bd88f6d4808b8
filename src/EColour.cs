/// <summary>
/// Which health colour of the info projector, as an offset of four channels; OR-ed with an ECol
/// channel, so the values use bits above ECol's.
/// </summary>
public enum EColour
{
	Full = 0,
	Flash = 4,
	Lost = 8,
}
