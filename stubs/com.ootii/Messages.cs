// Stand-in for ootii Message Dispatcher (com.ootii.Messages): the game only names the namespace (NetGaeAssetsManager.cs).
namespace com.ootii.Messages
{
	static class Namespace
	{
	}
}
