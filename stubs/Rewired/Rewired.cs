// Stand-in for Rewired (input): the game only names the namespace (AIManager.cs); its input goes through UnityEngine.Input.
namespace Rewired
{
	static class Namespace
	{
	}
}
