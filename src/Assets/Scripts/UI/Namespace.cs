// Declares the namespace that AIDirector.cs imports; no type of the game lives in it.
namespace Assets.Scripts.UI
{
}
