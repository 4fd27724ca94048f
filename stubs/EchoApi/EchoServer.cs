// Stand-in for the HTTP API that the library calls, not a real service: it answers every request
// with a CometResult envelope whose Data echoes the request (method, path, query string, headers,
// body as text). JSON by default, XML when the path ends in ".xml". Query options: error=N and
// message=... give a failed envelope; warning=... sets WarningMessage; status=N sets the HTTP
// status; delay=ms waits first; raw=1 sends the echo without the envelope.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EchoApi;

public static class EchoServer
{
    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        using var listener = Start(prefix);
        Console.WriteLine($"EchoApi listening on {prefix}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Listens on the prefix (such as "http://127.0.0.1:5080/") until the listener is closed.
    /// </summary>
    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => AnswerAsync(context));
            }
        });
        return listener;
    }

    private static async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var query = request.QueryString;
        if (int.TryParse(query["delay"], out var delay))
        {
            await Task.Delay(delay);
        }

        string body;
        using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
        {
            body = await reader.ReadToEndAsync();
        }

        var headers = request.Headers.AllKeys.Select(k => (Name: k, Value: request.Headers[k])).ToList();
        var path = request.Url!.AbsolutePath;
        var queryString = request.Url.Query.TrimStart('?');
        var success = query["error"] is null;
        long.TryParse(query["error"], out var errorType);
        var raw = query["raw"] == "1";

        string text;
        if (path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
        {
            var echo = new XElement(raw ? "Echo" : "Data",
                new XElement("Method", request.HttpMethod),
                new XElement("Path", path),
                new XElement("Query", queryString),
                new XElement("Headers", headers.Select(h => new XElement("Header", new XElement("Name", h.Name), new XElement("Value", h.Value)))),
                new XElement("Body", body));
            var reply = raw ? echo : new XElement("CometResult",
                new XElement("Success", success),
                new XElement("ErrorType", errorType),
                query["message"] is { } message ? new XElement("ErrorMessage", message) : null,
                query["warning"] is { } warning ? new XElement("WarningMessage", warning) : null,
                echo);
            text = reply.ToString();
            context.Response.ContentType = "application/xml; charset=utf-8";
        }
        else
        {
            var echo = new
            {
                Method = request.HttpMethod,
                Path = path,
                Query = queryString,
                Headers = headers.Select(h => new { h.Name, h.Value }),
                Body = body
            };
            object reply = raw ? echo : new
            {
                Success = success,
                ErrorType = errorType,
                ErrorMessage = query["message"],
                WarningMessage = query["warning"],
                Data = echo
            };
            text = JsonSerializer.Serialize(reply);
            context.Response.ContentType = "application/json; charset=utf-8";
        }

        context.Response.StatusCode = int.TryParse(query["status"], out var status) ? status : 200;
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }
}
