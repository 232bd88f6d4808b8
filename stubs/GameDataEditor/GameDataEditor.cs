// Stand-in for Game Data Editor (GDE asset): the game only names the namespace (NetDisconnectUI.cs).
namespace GameDataEditor
{
	static class Namespace
	{
	}
}
