// Declares the namespace that the item select panels import; no type of the game lives in it.
namespace MathsHelpers
{
}
