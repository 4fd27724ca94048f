// A CometClient against the base URL given as the first argument (the stand-in in stubs/EchoApi).
using System;
using System.Collections.Generic;
using Cosmos.Comet;
using Cosmos.Comet.Clients;
using Cosmos.Comet.Clients.Definitions;
using Cosmos.Comet.Clients.Internals;
using Cosmos.Exceptions;

// Configures a client for the echo server, registers a GET and a POST definition by name, and runs
// each through its own executor. The GET sends a URL segment, a query parameter and a header, then
// prints what came back. A second GET asks the server for a failed envelope, and its Unwrap throws
// CometSdkRuntimeException. The POST sends a JSON body.
var config = new CometConfig
{
    BaseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/",
    RetryTimes = 1,
    PoolSize = 2,
    AcquireTimeout = TimeSpan.FromSeconds(5),
    IdleTimeout = TimeSpan.FromMinutes(1)
};
// Disposing the client at the end of the program disposes its worker pool.
using var client = new CometClient(config);
client.AddDefinition("get", CometDefinitions.HttpGet("users/{id}", DataFormat.Json));
client.AddDefinition("post", CometDefinitions.HttpPost("users", DataFormat.Json));

using (var executor = client.GetExecutor("get"))
{
    // "42" fills {id} in users/{id}, so the echoed Path is /users/42.
    var echo = executor.ExecutePayload<Echo>(CometParams.New("get")
                                                        .SetUrlSegment("id", "42")
                                                        .SetQueryParam("verbose", "1")
                                                        .SetHeader("X-Trace", "example"))
                       .Unwrap();
    Console.WriteLine($"GET: {echo.Method} {echo.Path}?{echo.Query}, X-Trace: {echo.Headers.Find(h => h.Name == "X-Trace")?.Value}");

    // The server answers error=7 with Success false, ErrorType 7 and the message text as
    // ErrorMessage.
    var failed = executor.ExecutePayload(CometParams.New().SetQueryParam("error", "7").SetQueryParam("message", "no such user"));
    try
    {
        // Unwrap throws on the failed envelope rather than returning a value.
        failed.Unwrap();
    }
    catch (CometSdkRuntimeException exception)
    {
        Console.WriteLine($"Error envelope: {exception.ErrorType} {exception.ErrorMessage}");
    }
}

using (var executor = client.GetExecutor("post"))
{
    var echo = executor.ExecutePayload<Echo>(CometParams.New().SetJsonBody(new { Name = "Ada" })).Unwrap();
    Console.WriteLine($"POST: {echo.Method} {echo.Path}, body {echo.Body}");
}

/// <summary>
/// Mirrors the Data object the server echoes; the property names match its JSON keys.
/// </summary>
public class Echo
{
    public string Method { get; set; }

    public string Path { get; set; }

    public string Query { get; set; }

    public List<Header> Headers { get; set; }

    public string Body { get; set; }
}

public class Header
{
    public string Name { get; set; }

    public string Value { get; set; }
}
