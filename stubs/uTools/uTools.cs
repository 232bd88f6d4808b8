// Stand-in for uTools (tween asset): the game only names the namespace (Grenade.cs).
namespace uTools
{
	static class Namespace
	{
	}
}
