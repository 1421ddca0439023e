// The stand-in server, started in the test process on a free port with its own data folder.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;

public sealed class ServerFixture : IDisposable
{
    public WebApplication App { get; private set; }
    public string Url { get; private set; }
    public string DataPath { get; private set; }

    public ServerFixture()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "server-test-" + Guid.NewGuid().ToString("N"));
        App = StandInServer.Server.Start(0, DataPath);
        Url = StandInServer.Server.Url(App);
    }

    public void Dispose()
    {
        App.StopAsync().Wait();
        App.DisposeAsync().AsTask().Wait();
    }
}
