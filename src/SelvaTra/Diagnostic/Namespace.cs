// Declares the namespace that NetConnectAndJoinRoom.cs imports; no type of the game lives in it.
namespace SelvaTra.Diagnostic
{
}
