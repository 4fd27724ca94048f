/*
 * Starts one echo server for each test class on a free loopback port and makes clients pointed at
 * it. NewClient starts from defaults: no retries, four workers, a five-second acquire wait and a
 * one-minute idle timeout. A test may change the config before the client is built. Echo and
 * Header mirror the Data object the server writes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Cosmos.Comet.Clients;
using Cosmos.Comet.Clients.Internals;
using EchoApi;

namespace Cosmos.Comet.Tests;

/// <summary>
/// Runs the echo stand-in in-process on a free port for the tests of one class.
/// </summary>
public sealed class EchoFixture : IDisposable
{
    private readonly HttpListener _listener;

    public EchoFixture()
    {
        BaseUrl = $"http://127.0.0.1:{FreePort()}/";
        _listener = EchoServer.Start(BaseUrl);
    }

    public string BaseUrl { get; }

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port, which is read and then released for
    /// the caller.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public CometClient NewClient(Action<CometConfig> change = null)
    {
        var config = new CometConfig
        {
            BaseUrl = BaseUrl,
            RetryTimes = 0,
            PoolSize = 4,
            AcquireTimeout = TimeSpan.FromSeconds(5),
            IdleTimeout = TimeSpan.FromMinutes(1)
        };
        // Runs after the defaults are set, so a test can override any of them.
        change?.Invoke(config);
        return new CometClient(config);
    }

    /// <summary>
    /// Closing the listener ends EchoServer's accept loop.
    /// </summary>
    public void Dispose() => _listener.Close();
}

public class Echo
{
    public string Method { get; set; }

    public string Path { get; set; }

    public string Query { get; set; }

    public List<Header> Headers { get; set; }

    public string Body { get; set; }

    /// <summary>
    /// Gives null when no header has that exact, case-sensitive name.
    /// </summary>
    public string Header(string name) => Headers.Find(h => h.Name == name)?.Value;
}

public class Header
{
    public string Name { get; set; }

    public string Value { get; set; }
}
