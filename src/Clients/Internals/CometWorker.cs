/*
 * Sends one CometContext's request through a RestClient made once per worker and stores the
 * wrapped response back on the context. Each Execute variant follows the same order: resolve
 * conflicting response writers, build the request, apply the timeout, run the config's
 * PreOperations and then the context's AdditionalPreOperations, execute under a Polly retry
 * policy, and wrap the result. The variants differ in sync or async execution and in the response
 * wrapper built: the plain CometResponse, the one flagged true, or the typed CometResponse<T> with
 * the config's fallback serializer.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Exceptions;
using Polly;
using Polly.Retry;
using RestSharp;

internal class CometWorker
{
    private readonly RestClient _client;
    private readonly CometConfig _config;


    /// <summary>
    /// PostInit runs once on the new client before it is stored, so its changes apply to every
    /// request this worker sends.
    /// </summary>
    public CometWorker(CometConfig config)
    {
        config.Require(nameof(config));
        config.BaseUrl.RequireNotBlank("config.BaseUrl");

        var client = new RestClient(config.BaseUrl);
        config.PostInit?.Invoke(client);
        _client = client;
        _config = config;
    }

    public void Execute(CometContext context)
    {
        // Must run before NewRequest, which copies the one writer left on the context.
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        // The context's hook runs after the config's, so it sees and can override whatever the
        // shared PreOperations set.
        context.AdditionalPreOperations?.Invoke(request);

        // A fresh policy per call. Retries happen only when _client.Execute throws; a response
        // that comes back is returned as it is, whatever its status.
        var policy   = NewPolicy<RestResponse>(config: _config);
        // ReSharper disable once HeapView.SlowDelegateCreation
        var response = policy.Execute(() => _client.Execute(request));

        context.Response = NewResponse(response, context);
    }

    public void ExecutePayload(CometContext context)
    {
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        context.AdditionalPreOperations?.Invoke(request);

        var policy   = NewPolicy<RestResponse>(config: _config);
        // ReSharper disable once HeapView.SlowDelegateCreation
        var response = policy.Execute(() => _client.Execute(request));

        context.Response = NewResponseWithPureCometResult(response, context);
    }

    public void ExecutePayload<T>(CometContext context)
    {
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        context.AdditionalPreOperations?.Invoke(request);

        var policy   = NewPolicy<RestResponse>(config: _config);
        // ReSharper disable once HeapView.SlowDelegateCreation
        var response = policy.Execute(() => _client.Execute(request));

        context.Response = NewResponse<T>(response, context, _config);
    }

    public async Task ExecuteAsync(CometContext context, CancellationToken cancellationToken = default)
    {
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        context.AdditionalPreOperations?.Invoke(request);

        var policy = NewAsyncPolicy<RestResponse>(config: _config);
        // ReSharper disable once HeapView.SlowDelegateCreation
        var response = await policy.ExecuteAsync(async () => await _client.ExecuteAsync(request, cancellationToken));

        context.Response = NewResponse(response, context);
    }

    public async Task ExecutePayloadAsync(CometContext context, CancellationToken cancellationToken = default)
    {
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        context.AdditionalPreOperations?.Invoke(request);

        // Uses RestSharp's typed ExecuteAsync<CometResult>, unlike the sync ExecutePayload, and
        // passes the typed response on as a RestResponse.
        var policy = NewAsyncPolicy<RestResponse<CometResult>>(config: _config);
        // ReSharper disable once HeapView.SlowDelegateCreation
        var response =
          await policy.ExecuteAsync(async () => await _client.ExecuteAsync<CometResult>(request, cancellationToken));

        context.Response = NewResponseWithPureCometResult(response, context);
    }

    public async Task ExecutePayloadAsync<T>(CometContext context, CancellationToken cancellationToken = default)
    {
        FixedContext(context);

        var request = NewRequest(context);
        ConfigRequest(request, _config);
        _config.PreOperations?.Invoke(request);
        context.AdditionalPreOperations?.Invoke(request);

        var policy = NewAsyncPolicy<RestResponse>(config: _config);

        // ReSharper disable once HeapView.SlowDelegateCreation
        var response =
          await policy.ExecuteAsync(async () => await _client.ExecuteAsync(request, cancellationToken));

        context.Response = NewResponse<T>(response, context, _config);
    }

    /// <summary>
    /// Example: WaitInterval [100, 500] gives at most two retries, after 100 ms and then 500 ms.
    /// With no intervals and RetryTimes null there are up to 5 immediate retries, and RetryTimes 0
    /// means none. RetryCallback receives the exception and Polly's retry count.
    /// </summary>
    private static RetryPolicy<T> NewPolicy<T>(CometConfig config)
    {
        var policy = Policy<T>.Handle<Exception>();

        if (config.WaitInterval is { } valueList && valueList.Any())
        {
            return policy.WaitAndRetry(valueList.Select(TimeSpan.FromMilliseconds),
                                       (e, _, c, _) => { config.RetryCallback?.Invoke(e.Exception, c); });
        }

        return policy.Retry(config.RetryTimes ?? 5, (e, c) => { config.RetryCallback?.Invoke(e.Exception, c); });
    }

    /// <summary>
    /// Async counterpart of NewPolicy, with the same interval and count rules.
    /// </summary>
    private static AsyncRetryPolicy<T> NewAsyncPolicy<T>(CometConfig config)
    {
        var policy = Policy<T>.Handle<Exception>();

        if (config.WaitInterval is { } valueList && valueList.Any())
        {
            return policy.WaitAndRetryAsync(valueList.Select(TimeSpan.FromMilliseconds),
                                            (e, _, c, _) => { config.RetryCallback?.Invoke(e.Exception, c); });
        }

        return policy.RetryAsync(config.RetryTimes ?? 5,
                                 (e, c) => { config.RetryCallback?.Invoke(e.Exception, c); });
    }

    /// <summary>
    /// When both writers are set, ResponseWriter wins and AdvancedResponseWriter is cleared on the
    /// context itself, so the change stays visible after the call.
    /// </summary>
    private static void FixedContext(CometContext context)
    {
        context.Require(nameof(context));

        if (context.ResponseWriter is not null && context.AdvancedResponseWriter is not null)
        {
            context.AdvancedResponseWriter = null;
        }
    }

    private static RestRequest NewRequest(CometContext context)
    {
        // RestSharp refuses a second writer once one is set, so only the one FixedContext left is
        // set.
        return context.ResponseWriter is not null
            ? new RestRequest(context.Request.ApiResource, context.Request.Method.ToRestSharpMethod()) { ResponseWriter = context.ResponseWriter }
            : new RestRequest(context.Request.ApiResource, context.Request.Method.ToRestSharpMethod()) { AdvancedResponseWriter = context.AdvancedResponseWriter };
    }

    private static CometResponse NewResponse(RestResponse response, CometContext context)
    {
        return new CometResponse(response, context, false);
    }

    private static CometResponse NewResponseWithPureCometResult(RestResponse response, CometContext context)
    {
        return new CometResponse(response, context, true);
    }

    /// <summary>
    /// The typed response gets the config's FallbackConvertHandler, which it uses when the envelope
    /// parse fails and for the Unwrap overloads that take no serializer.
    /// </summary>
    private static CometResponse<T> NewResponse<T>(RestResponse response, CometContext context, CometConfig config)
    {
        return new CometResponse<T>(response, context, config.FallbackConvertHandler);
    }

    private static void ConfigRequest(RestRequest request, CometConfig config)
    {
        // A null, zero or negative timeout leaves the request's own default unchanged.
        if (config.Timeout is > 0)
        {
            request.Timeout = config.Timeout.Value;
        }
    }
}
