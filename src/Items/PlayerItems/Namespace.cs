// Declares the namespace that Door.cs imports; no type of the game lives in it.
namespace Items.PlayerItems
{
}
