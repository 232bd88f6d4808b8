/// <summary>
/// Values of the animator's TurningIndicator.
/// </summary>
public enum RotateDirection
{
	None,
	Turn180
}
