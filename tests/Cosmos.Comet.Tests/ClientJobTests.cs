/*
 * Runs the library end to end against the in-process echo server from EchoFixture. Each test
 * builds its own client, registers one definition and checks what the server echoed. The echo
 * server's query options (error, message, warning, status, delay, raw) choose the reply. The retry
 * and transport tests instead point the client at a port with no listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Comet.Clients;
using Cosmos.Comet.Clients.Definitions;
using Cosmos.Comet.Clients.Executors;
using Cosmos.Comet.Clients.Internals;
using Cosmos.Exceptions;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace Cosmos.Comet.Tests;

public class ClientJobTests : IClassFixture<EchoFixture>
{
    private readonly EchoFixture _echo;

    public ClientJobTests(EchoFixture echo) => _echo = echo;

    /// <summary>
    /// Every test uses its own client, so the fixed name "it" never clashes; params made with
    /// New("it") bind to it.
    /// </summary>
    private ICometExecutor Executor(CometClient client, CometDefinition definition)
    {
        client.AddDefinition("it", definition);
        return client.GetExecutor("it");
    }

    [Fact]
    public async Task TypedJsonEnvelopeCarriesSegmentQueryAndHeader()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpGet("users/{id}", DataFormat.Json));
        // Builds fresh params for each of the two calls below.
        CometParams Params() => CometParams.New("it").SetUrlSegment("id", "42").SetQueryParam("q", "x").SetHeader("X-Test", "yes");

        var echo = executor.ExecutePayload<Echo>(Params()).Unwrap();
        // Path /users/42 shows that the segment was substituted, and Query shows the raw query
        // string q=x.
        Assert.Equal(("GET", "/users/42", "q=x", "yes"), (echo.Method, echo.Path, echo.Query, echo.Header("X-Test")));
        Assert.Equal("/users/42", (await executor.ExecutePayloadAsync<Echo>(Params())).Unwrap().Path);
    }

    [Fact]
    public async Task PlainEnvelopeReportsWarningAndError()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpGet("plain", DataFormat.Json));

        // A warning query keeps Success true and only sets WarningMessage, so the response is both
        // successful and warned.
        var warned = executor.ExecutePayload(CometParams.New().SetQueryParam("warning", "careful"));
        Assert.True(warned.IsSuccess && warned.HasWarning());
        Assert.Equal("careful", warned.GetWarningMessage());
        Assert.True((await executor.ExecutePayloadAsync(CometParams.New().SetQueryParam("warning", "w"))).HasWarning());

        // error=5 gives Success false, ErrorType 5 and ErrorMessage "bad".
        var failed = executor.ExecutePayload(CometParams.New().SetQueryParam("error", "5").SetQueryParam("message", "bad"));
        var exception = Assert.Throws<CometSdkRuntimeException>(failed.Unwrap);
        Assert.Equal((5L, "bad"), (exception.ErrorType, exception.ErrorMessage));
        // SafeUnwrap on the same failed response must complete without throwing, while TryUnwrap
        // reports false.
        failed.SafeUnwrap();
        Assert.False(failed.TryUnwrap());
    }

    [Fact]
    public async Task RawExecuteGivesStatusAndContent()
    {
        using var client = _echo.NewClient();
        // No DataFormat is given, and Execute returns the raw response rather than an envelope.
        using var executor = Executor(client, CometDefinitions.HttpGet("raw"));

        var response = executor.Execute(CometParams.New());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The path has no .xml ending, so the content is the JSON envelope text.
        Assert.Contains("\"Path\":\"/raw\"", response.RawContent);
        // status=404 makes the server answer 404, which must read as not successful.
        Assert.False((await executor.ExecuteAsync(CometParams.New().SetQueryParam("status", "404"))).IsSuccess);
    }

    [Fact]
    public void XmlEnvelopeReadsPlainAndTyped()
    {
        using var client = _echo.NewClient();
        // The .xml ending makes the server reply in XML with root CometResult, the root
        // CometResult declares.
        using var executor = Executor(client, CometDefinitions.HttpGet("echo.xml", DataFormat.Xml));

        Assert.True(executor.ExecutePayload(CometParams.New().SetQueryParam("warning", "w")).HasWarning());
        // Echo is read from the Data element of the XML envelope.
        var echo = executor.ExecutePayload<Echo>(CometParams.New().SetHeader("X-Test", "xml")).Unwrap();
        Assert.Equal(("/echo.xml", "xml"), (echo.Path, echo.Header("X-Test")));
    }

    [Fact]
    public void NoFormatUnwrapsRawBodyThroughSerializerOrConverter()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpGet("none"));
        // raw=1 makes the server send the echo without the envelope.
        var raw = CometParams.New().SetQueryParam("raw", "1");

        Assert.Equal("/none", executor.ExecutePayload<Echo>(raw).Unwrap().Path);
        // Unwrap(s => s) must return the body text itself, which starts with the echo's JSON.
        Assert.StartsWith("{\"Method\":\"GET\"", executor.ExecutePayload<string>(raw).Unwrap(s => s));
    }

    /// <summary>
    /// Reads the whole body as JSON into T and wraps it in a successful result; the plain overload
    /// copies only IsSuccessful.
    /// </summary>
    public class RawEchoConverter : ICustomDataFormatConverter
    {
        public CometResult Convert(RestResponse response) => new() { Success = response.IsSuccessful };

        public CometResult<T> Convert<T>(RestResponse response)
            => new() { Success = true, Data = JsonConvert.DeserializeObject<T>(response.Content!) };
    }

    /// <summary>
    /// Behaves like RawEchoConverter but is never registered; the test expects error 1012 for it
    /// even though its base class is registered.
    /// </summary>
    public class UnregisteredConverter : RawEchoConverter
    {
    }

    [Fact]
    public void CustomFormatUsesTheRegisteredConverter()
    {
        CometClient.RegisterConverter<RawEchoConverter>();
        using var client = _echo.NewClient();
        var definition = CometDefinitions.HttpGet("custom", DataFormat.Custom);
        definition.CustomDataFormatConverterType = typeof(RawEchoConverter);
        using var executor = Executor(client, definition);

        Assert.Equal("/custom", executor.ExecutePayload<Echo>(CometParams.New().SetQueryParam("raw", "1")).Unwrap().Path);

        // The definition is changed after it was stored under "it", and the executor taken next
        // must see the new type.
        definition.CustomDataFormatConverterType = typeof(UnregisteredConverter);
        using var unregistered = client.GetExecutor("it");
        // The failure is expected from ExecutePayload itself, before any Unwrap.
        Assert.Equal(1012, Assert.Throws<CometSdkRuntimeException>(() => unregistered.ExecutePayload<Echo>(CometParams.New())).ErrorType);
    }

    [Fact]
    public void PostSendsJsonBodyFormParameterAndFile()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpPost("items", DataFormat.Json));

        var json = executor.ExecutePayload<Echo>(CometParams.New().SetJsonBody(new { Name = "Ada" })).Unwrap();
        // The expected body has camelCase "name" although the anonymous property is Name.
        Assert.Equal(("POST", "{\"name\":\"Ada\"}"), (json.Method, json.Body));

        // The server echoes the whole request body as text, so the form value, the file content
        // and the file name all appear in it.
        var form = executor.ExecutePayload<Echo>(CometParams.New()
                                                           .SetParameter("colour", "blue")
                                                           .SetFile("upload", Encoding.UTF8.GetBytes("file text"), "a.txt"))
                           .Unwrap();
        Assert.Contains("blue", form.Body);
        Assert.Contains("file text", form.Body);
        Assert.Contains("a.txt", form.Body);
    }

    [Fact]
    public void ResponseWritersSeeAndSupplyTheResponse()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpGet("writer"));

        string seen = null;
        // The writer receives the body stream; the test only checks that it saw the echoed
        // content.
        executor.Execute(CometParams.New().SetResponseWriter(s =>
        {
            seen = new StreamReader(s).ReadToEnd();
            return null;
        }));
        Assert.Contains("\"Path\":\"/writer\"", seen);

        // The returned RestResponse must replace the server's reply, so RawContent is "supplied".
        var supplied = executor.Execute(CometParams.New().SetAdvancedResponseWriter(_ => new RestResponse { Content = "supplied" }));
        Assert.Equal("supplied", supplied.RawContent);
    }

    [Fact]
    public void ParamsBoundToAnotherDefinitionAreRejected()
    {
        using var client = _echo.NewClient();
        using var executor = Executor(client, CometDefinitions.HttpGet("bound"));

        // The definition is registered as "it", so params bound to "other" are rejected when
        // Execute is called.
        var exception = Assert.Throws<ArgumentException>(() => executor.Execute(CometParams.New("other")));
        Assert.Contains("The params' binding name is not equal to the definition one.", exception.Message);
    }

    [Fact]
    public void ResourceSwitcherComputesThePathFromTheCondition()
    {
        using var client = _echo.NewClient();
        // The path "unused" must be overridden: the switcher maps the condition "acme" to
        // tenants/acme.
        var definition = CometDefinitions.HttpGet("unused", DataFormat.Json);
        definition.ResourceSwitcher = CometResourceSwitcher.New(c => $"tenants/{c}");
        client.AddDefinition("switched", definition);
        using var executor = client.GetExecutor("switched", "acme");

        Assert.Equal("/tenants/acme", executor.ExecutePayload<Echo>(CometParams.New()).Unwrap().Path);

        // SupplyingDefinition has no path, only the shared switcher and the writer set in its
        // constructor.
        client.AddDefinition("written", new SupplyingDefinition { Method = RequestMethod.Get, ResourceSwitcher = definition.ResourceSwitcher });
        using var written = client.GetExecutor("written", "acme");
        Assert.Equal("supplied", written.Execute(CometParams.New()).RawContent);
    }

    private class SupplyingDefinition : CometDefinition
    {
        public SupplyingDefinition() => SetAdvancedResponseWriter(_ => new RestResponse { Content = "supplied" });
    }

    /// <summary>
    /// Points the client at a just-released port so the connection is refused. ThrowOnAnyError
    /// makes RestSharp throw instead of returning a failed response. The list records each retry
    /// number the callback hears.
    /// </summary>
    private List<int> RetriesHeardOnRefusedConnection(Action<CometConfig> change)
    {
        var heard = new List<int>();
        using var client = _echo.NewClient(c =>
        {
            c.BaseUrl = $"http://127.0.0.1:{EchoFixture.FreePort()}/";
            c.PostInit = r => r.Options.ThrowOnAnyError = true;
            c.RetryCallback = (_, n) => heard.Add(n);
            change(c);
        });
        using var executor = Executor(client, CometDefinitions.HttpGet("refused"));
        Assert.ThrowsAny<Exception>(() => executor.Execute(CometParams.New()));
        return heard;
    }

    [Fact]
    public void RetryTimesRetriesAThrownFailure()
    {
        // RetryTimes 2 is expected to give retries 1 and 2 before the call throws.
        Assert.Equal(new[] { 1, 2 }, RetriesHeardOnRefusedConnection(c => c.RetryTimes = 2));
    }

    [Fact]
    public void WaitIntervalRetriesHearTheRetryNumber()
    {
        // The fixture sets RetryTimes 0, so here the three wait intervals alone are expected to
        // give three retries.
        Assert.Equal(new[] { 1, 2, 3 }, RetriesHeardOnRefusedConnection(c => c.WaitInterval = new List<double> { 10, 10, 10 }));
    }

    [Fact]
    public void TimeoutShorterThanTheReplyGivesAFailedResponse()
    {
        // The server waits 2000 ms (delay=2000) first, so a Timeout of 200 must end in a failed
        // response.
        using var client = _echo.NewClient(c => c.Timeout = 200);
        using var executor = Executor(client, CometDefinitions.HttpGet("slow"));

        Assert.False(executor.Execute(CometParams.New().SetQueryParam("delay", "2000")).IsSuccess);
    }

    [Fact]
    public void TypedEnvelopeOnATransportFailureThrows1009()
    {
        // Without ThrowOnAnyError the refused connection comes back as a failed response instead
        // of an exception.
        using var client = _echo.NewClient(c => c.BaseUrl = $"http://127.0.0.1:{EchoFixture.FreePort()}/");
        using var executor = Executor(client, CometDefinitions.HttpGet("refused", DataFormat.Json));

        var exception = Assert.Throws<CometSdkRuntimeException>(() => executor.ExecutePayload<Echo>(CometParams.New()).Unwrap());
        // A typed Unwrap is expected to throw 1009 and keep the transport exception as
        // InnerException.
        Assert.Equal(1009, exception.ErrorType);
        Assert.NotNull(exception.InnerException);
    }

    [Fact]
    public void PoolLendsWorkersWithinItsSizeAndReplacesIdleOnes()
    {
        // Counts PostInit calls, one for each worker the pool builds.
        var inits = 0;
        using var client = _echo.NewClient(c =>
        {
            // With one worker and a 300 ms acquire wait, a second executor cannot get a worker
            // while the first holds it.
            c.PoolSize = 1;
            c.AcquireTimeout = TimeSpan.FromMilliseconds(300);
            c.IdleTimeout = TimeSpan.FromMilliseconds(500);
            c.PostInit = _ => Interlocked.Increment(ref inits);
            c.PreOperations = r => r.AddHeader("X-Pre", "on");
        });
        client.AddDefinition("pool", CometDefinitions.HttpGet("pool", DataFormat.Json));
        string Call(ICometExecutor executor) => executor.ExecutePayload<Echo>(CometParams.New()).Unwrap().Header("X-Pre");

        var first = client.GetExecutor("pool");
        Assert.Equal("on", Call(first));
        using var second = client.GetExecutor("pool");
        // The first executor still holds its worker after its call returned, so the second one
        // times out.
        Assert.Throws<TimeoutException>(() => Call(second));
        // Disposing the first executor frees the worker, and the second reuses it, so inits stays
        // 1.
        first.Dispose();
        Assert.Equal("on", Call(second));
        Assert.Equal(1, inits);

        second.Dispose();
        // 800 ms exceeds the 500 ms IdleTimeout, so the idle worker is replaced by a new one and
        // inits becomes 2.
        Thread.Sleep(800);
        using var third = client.GetExecutor("pool");
        Call(third);
        Assert.Equal(2, inits);
    }
}
