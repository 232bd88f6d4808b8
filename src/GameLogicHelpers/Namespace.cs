// Declares the namespace that the GameAnalytics records imports; no type of the game lives in it.
namespace GameLogicHelpers
{
}
