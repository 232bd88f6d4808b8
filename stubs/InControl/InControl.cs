// Stand-in for InControl (input): the game only names the namespace (NetDisconnectUI.cs); its input goes through UnityEngine.Input.
namespace InControl
{
	static class Namespace
	{
	}
}
