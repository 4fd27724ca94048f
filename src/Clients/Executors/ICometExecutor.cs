/*
 * Contract for running a configured call with given params, synchronously or asynchronously,
 * either as a plain response or through the payload path, optionally typed as T. Executors are
 * disposable because they hold a worker payload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cosmos.Comet.Clients.Executors;

public interface ICometExecutor : IDisposable
{
    CometResponse Execute(CometParams @params);

    Task<CometResponse> ExecuteAsync(CometParams @params, CancellationToken cancellationToken = default);

    #region About Payload

    CometResponse ExecutePayload(CometParams @params);

    Task<CometResponse> ExecutePayloadAsync(CometParams @params, CancellationToken cancellationToken = default);

    CometResponse<T> ExecutePayload<T>(CometParams @params);

    Task<CometResponse<T>> ExecutePayloadAsync<T>(CometParams @params, CancellationToken cancellationToken = default);

    #endregion
}
