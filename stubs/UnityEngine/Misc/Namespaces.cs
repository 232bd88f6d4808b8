// Stand-in for the Unity engine: UnityEngine.AI, which the game's files only import.
namespace UnityEngine.AI
{
    public static class NavMesh { }
}
