// Runs the host as a user does: a separate process with its own device folder, driven by typed commands.
using System;
using System.Diagnostics;
using System.IO;

public sealed class HostProcess
{
    public string DataPath { get; private set; }

    public HostProcess(string dataPath = null)
    {
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Runs the commands (one a line) to their end and returns what the host printed.</summary>
    public string Run(string server, params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (string arg in new[] { "--data", DataPath, "--seed", "7" })
        {
            info.ArgumentList.Add(arg);
        }
        if (server != null)
        {
            info.ArgumentList.Add("--server");
            info.ArgumentList.Add(server);
        }
        using (Process process = Process.Start(info))
        {
            var errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(180000))
            {
                process.Kill();
            }
            Errors = errors.Result;
            return output;
        }
    }

    public string Errors { get; private set; }
}
