// Declares the namespace that NetDisconnectUI.cs imports; no type of the game lives in it.
namespace Player
{
}
