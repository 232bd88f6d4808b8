namespace Photon
{
	/// <summary>
	/// A generic deterministic update object for networked scripts; it reaches the network through
	/// its NetView component, so it adds nothing to its base.
	/// </summary>
	public abstract class PhotonGenericDeterministicUpdateObject : GenericDeterministicUpdateObject
	{
		protected PhotonGenericDeterministicUpdateObject()
		{
		}
	}
}
