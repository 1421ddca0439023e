// Stand-in server for the game's outside back ends (PlayFab's Client API, Photon LoadBalancing,
// Cloudinary): one ASP.NET Core program bound to 127.0.0.1 only, keeping its data in a folder.
// Usage: Server [--port P] [--data DIR]   (defaults: 5080, ./server-data)
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandInServer;

public static class Server
{
    public static int Main(string[] args)
    {
        int port = 5080;
        string dataDir = "server-data";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
            {
                i++;
            }
            else if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataDir = args[++i];
            }
            else
            {
                Console.Error.WriteLine("Usage: Server [--port P] [--data DIR]");
                return 2;
            }
        }
        WebApplication app = Start(port, dataDir);
        Console.WriteLine("Stand-in server listening on {0}, data in {1}", Url(app), Path.GetFullPath(dataDir));
        app.WaitForShutdown();
        return 0;
    }

    /// <summary>
    /// Starts the server on 127.0.0.1:port (0 = a free port; <see cref="Url"/> tells which) with its
    /// data in dataDir, and returns the running app (stop it with StopAsync, then DisposeAsync).
    /// The PlayFab part is in app.Services as PlayFabApi.
    /// </summary>
    public static WebApplication Start(int port, string dataDir)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },
            ApplicationName = typeof(Server).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        var playFab = new PlayFabApi(dataDir);
        builder.Services.AddSingleton(playFab);

        WebApplication app = builder.Build();
        app.UseWebSockets();
        GameServer.Map(app, PhotonServer.Map(app, dataDir), playFab, dataDir);
        app.MapMethods("/", new[] { "GET", "HEAD" }, () => "Stand-in server");
        playFab.Map(app);
        new CloudinaryApi(dataDir).Map(app);
        app.Start();
        return app;
    }

    /// <summary>The address the app listens on, e.g. http://127.0.0.1:5080.</summary>
    public static string Url(WebApplication app)
    {
        return app.Urls.First();
    }
}
