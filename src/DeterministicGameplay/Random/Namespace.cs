// Declares the namespace that Token.cs, ConstrainedMovableObject.cs and RelocatingItem.cs imports; no type of the game lives in it.
namespace DeterministicGameplay.Random
{
}
