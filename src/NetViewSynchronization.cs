/// <summary>
/// The game's copy of Photon's ViewSynchronization, with the same numbers (NetView casts it).
/// </summary>
public enum NetViewSynchronization
{
	Off = (int)ViewSynchronization.Off,
	ReliableDeltaCompressed = (int)ViewSynchronization.ReliableDeltaCompressed,
	Unreliable = (int)ViewSynchronization.Unreliable,
	UnreliableOnChange = (int)ViewSynchronization.UnreliableOnChange,
}
