using System;
using System.IO;
using System.Net.Http;
using RestSharp;

namespace Cosmos.Comet.Clients;

/// <summary>
/// What one call carries from the executor to the worker, and the response the worker leaves.
/// </summary>
public class CometContext : IDisposable
{
    public CometRequest Request { get; set; }

    public DataFormat ResponseDataFormat => Request.ResultDataFormat;

    public Type CustomDataFormatConverterType { get; set; }

    public Action<RestRequest> AdditionalPreOperations { get; set; }

    public Func<Stream, Stream> ResponseWriter { get; set; }

    public Func<HttpResponseMessage, RestResponse> AdvancedResponseWriter { get; set; }

    public ICometResponse Response { get; set; }

    /// <summary>
    /// Each overload adds the per-call delegate after the one already held; null changes nothing.
    /// </summary>
    public void MergeAdditionalPreOperations(Action<RestRequest> operations) => AdditionalPreOperations += operations;

    public void MergeAdditionalPreOperations(Func<Stream, Stream> responseWriter) => ResponseWriter += responseWriter;

    public void MergeAdditionalPreOperations(Func<HttpResponseMessage, RestResponse> advancedResponseWriter)
        => AdvancedResponseWriter += advancedResponseWriter;

    /// <summary>
    /// Holds nothing that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }
}
