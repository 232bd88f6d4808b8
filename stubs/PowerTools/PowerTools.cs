// Stand-in for PowerTools (sprite animation asset): the game only names the namespace (CombatBehaviour.cs).
namespace PowerTools
{
	static class Namespace
	{
	}
}
