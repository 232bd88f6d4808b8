// Declares the namespace that Gun.cs imports; no type of the game lives in it.
namespace GameDebugging
{
}
