// Declares the namespace that GameLogic.cs imports; no type of the game lives in it.
namespace SerializationHelpers
{
}
