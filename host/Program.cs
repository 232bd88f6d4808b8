// The start: does the Unity player's part for this game (creates the first scene's Bootstrap, runs frames).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = -1;
        string data = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
        // Only a flag with a value after it is read, so a flag in last place is ignored; int.Parse
        // throws if the --frames value is not a number.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--frames") frames = int.Parse(args[++i]);
            else if (args[i] == "--data") data = args[++i];
        }
        EngineLoop.SetDataFolder(data);
        new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) EngineLoop.FeedInput(l); }) { IsBackground = true }.Start();

        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        Stopwatch clock = Stopwatch.StartNew();
        for (int n = 0; frames < 0 || n < frames; n++)
        {
            EngineLoop.RunFrame();
            if (EngineLoop.QuitRequested) break;
            // The wait is measured from the start rather than per frame, so a slow frame is made
            // up; e.g. FrameTime 0.02 makes frame 4 end at 100 ms.
            int wait = (int)((n + 1) * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
        Console.Out.Flush();
        return 0;
    }
}
