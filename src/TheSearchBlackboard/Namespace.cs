// Declares the namespace that the local search behaviours imports; no type of the game lives in it.
namespace TheSearchBlackboard
{
}
