// Declares the namespace that AudioPoint.cs imports; no type of the game lives in it.
namespace Fennodex
{
}
