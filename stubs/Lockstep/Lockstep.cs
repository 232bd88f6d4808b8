// Stand-in for Lockstep (networking library): the game only names the namespace (SearchOverlord.cs).
namespace Lockstep
{
	static class Namespace
	{
	}
}
