// Stand-in for A* Pathfinding's bundled JsonFx: the game only names the namespace (NetGaeSocialManager.cs, NetGaePlayerLevelManager.cs).
namespace Pathfinding.Serialization.JsonFx
{
	static class Namespace
	{
	}
}
