// Runs the host as a user does: a separate process with its own device folder, driven by typed commands.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

// Host processes run in real time: one test at a time keeps their timing that of a user's device.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class HostProcess
{
    public string DataPath { get; private set; }

    /// <summary>More host options (such as --monitor), after --data and --seed.</summary>
    public string[] Options { get; set; } = new string[0];

    public HostProcess(string dataPath = null)
    {
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Starts the host with its input left open, for a test that types as the game goes (Run types all at once).</summary>
    public Process Start(string server)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (string arg in new[] { "--data", DataPath, "--seed", "7" }.Concat(Options))
        {
            info.ArgumentList.Add(arg);
        }
        if (server != null)
        {
            info.ArgumentList.Add("--server");
            info.ArgumentList.Add(server);
        }
        Process process = Process.Start(info);
        this.errors = process.StandardError.ReadToEndAsync();
        return process;
    }

    /// <summary>Runs the commands (one a line) to their end and returns what the host printed.</summary>
    public string Run(string server, params string[] commands)
    {
        using (Process process = Start(server))
        {
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(180000))
            {
                process.Kill();
            }
            return output;
        }
    }

    private Task<string> errors;

    /// <summary>What the host wrote to standard error (the game's log), once it has ended.</summary>
    public string Errors
    {
        get { return this.errors == null ? null : this.errors.Result; }
    }
}
