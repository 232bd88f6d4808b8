// Stand-in for Unity Standard Assets Cameras: the game only names the namespace (CullVolume.cs).
namespace UnityStandardAssets.Cameras
{
	static class Namespace
	{
	}
}
