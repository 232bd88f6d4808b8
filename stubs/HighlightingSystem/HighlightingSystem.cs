// Stand-in for HighlightingSystem (outline rendering): the game only names the namespace (SearchMap.cs).
namespace HighlightingSystem
{
	static class Namespace
	{
	}
}
