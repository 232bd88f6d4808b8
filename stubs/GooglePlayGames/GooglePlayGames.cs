// Stand-in for Google Play Games plugin: the game only names the namespace (NetGaeAssetsManager.cs).
namespace GooglePlayGames
{
	static class Namespace
	{
	}
}
