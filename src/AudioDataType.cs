/// <summary>
/// Which listener a sound's reach is measured for: the player's ears (Real) or the guards' hearing
/// (AI). _Count sizes the per-type arrays; Default is Real.
/// </summary>
public enum AudioDataType
{
	Real = 0,
	AI = 1,
	_Count = 2,
	Default = Real,
}
