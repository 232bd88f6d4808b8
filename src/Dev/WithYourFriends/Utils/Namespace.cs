// Declares the namespace that SearchOverlord.cs imports; no type of the game lives in it.
namespace Dev.WithYourFriends.Utils
{
}
