// The host: does the engine's part for the game's scripts. It builds the scene in code, runs the
// player loop in frames and reads typed commands on standard input (see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        bool monitor = false;
        string monitorAccount = null, monitorPassword = null, monitorTitle = null;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--data": StandInSettings.DataPath = value; i++; break;
                case "--server": StandInSettings.ServerUrl = value.TrimEnd('/'); i++; break;
                case "--seed": StandInSettings.Seed = int.Parse(value); i++; break;
                case "--picture": StandInSettings.PicturePath = Path.GetFullPath(value); i++; break;
                case "--monitor": monitor = true; break;
                case "--monitor-email": monitorAccount = value; i++; break;
                case "--monitor-password": monitorPassword = value; i++; break;
                case "--monitor-title": monitorTitle = value; i++; break;
                default:
                    Console.Error.WriteLine("unknown option {0}", args[i]);
                    return 2;
            }
        }
        StandInSettings.DataPath = Path.GetFullPath(StandInSettings.DataPath);
        Directory.CreateDirectory(StandInSettings.DataPath);

        if (monitor)
        {
            MonitorScene.Build(monitorTitle, monitorAccount, monitorPassword);
        }
        else
        {
            GameScene.Build();
        }
        Run(new HostCommands(Console.Out), Console.In);
        return 0;
    }

    /// <summary>
    /// Runs frames in real time; takes one typed command a frame unless a `wait` is pending. Ends
    /// on `quit`, at the end of the input, or when the game quits.
    /// </summary>
    public static void Run(HostCommands commands, TextReader input)
    {
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        long frame = 0;
        while (!commands.QuitRequested && !Application.QuitRequested)
        {
            string line;
            if (!commands.Busy)
            {
                if (lines.TryTake(out line))
                {
                    commands.Execute(line);
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
            commands.BeforeFrame();
            EngineLoop.Frame(FrameTime);
            frame++;
            int ahead = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        EngineLoop.Quit();
    }
}
