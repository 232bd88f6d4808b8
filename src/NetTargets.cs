/// <summary>
/// Who receives an RPC: the game's copy of Photon's PhotonTargets, with the same numbers
/// (NetView.RPC casts it).
/// </summary>
public enum NetTargets
{
	All = (int)PhotonTargets.All,
	Others = (int)PhotonTargets.Others,
	MasterClient = (int)PhotonTargets.MasterClient,
	AllBuffered = (int)PhotonTargets.AllBuffered,
	OthersBuffered = (int)PhotonTargets.OthersBuffered,
	AllViaServer = (int)PhotonTargets.AllViaServer,
	AllBufferedViaServer = (int)PhotonTargets.AllBufferedViaServer,
}
