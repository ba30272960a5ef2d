using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The tests share environment variables and PATH, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldaTor.Tests;

/// <summary>
/// A small HttpListener on 127.0.0.1 that answers every request through the given handler.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();

    public TestServer(Action<HttpListenerContext> handler)
    {
        Url = $"http://127.0.0.1:{FreePort()}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                try { handler(context); }
                finally { context.Response.Close(); }
            }
        });
    }

    /// <summary>
    /// Gets the server's address, without a trailing slash.
    /// </summary>
    public string Url { get; }

    /// <summary>
    /// Gets a port on 127.0.0.1 where nothing listens.
    /// </summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Gets the project's stubs/ folder, found above the test's own folder.
    /// </summary>
    public static string StubsFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs");
    }

    /// <summary>
    /// Waits up to ten seconds for the condition.
    /// </summary>
    public static bool WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));

    /// <summary>
    /// Writes a body with a 200 status.
    /// </summary>
    public static void Write(HttpListenerContext context, byte[] body)
    {
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    public void Dispose() => _listener.Close();
}
