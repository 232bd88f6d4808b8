// Declares the namespace that Inventory.cs imports; no type of the game lives in it.
namespace ItemHelpers
{
}
