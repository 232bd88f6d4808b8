using System.Runtime.CompilerServices;

// Tests boot the game on this machine: the game server address points at a closed loopback port unless a test
// starts the game server stand-in.
static class TestSettings
{
    public const string NoServer = "http://127.0.0.1:9";

    [ModuleInitializer]
    internal static void PointAtThisMachine()
    {
        Bootstrap.CmdLineOptions.ServerAddress = NoServer;
    }
}
