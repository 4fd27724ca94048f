/*
 * Holds the settings that a CometWorker and its pool read: base address, timeout, retry behaviour,
 * RestSharp hooks, pool sizing, and the serializer used when the envelope parse fails or no
 * envelope exists.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;
using System.Collections.Generic;
using Cosmos.Serialization;
using RestSharp;

public class CometConfig
{
    /// <summary>
    /// One shared Newtonsoft serializer instance, handed to every config built without its own
    /// serializer.
    /// </summary>
    private static readonly IObjectSerializer DefaultFallbackConvertHandler;
    public string                             BaseUrl         { get; set; }
    public int?                               Timeout         { get; set; }
    /// <summary>
    /// Used only when WaitInterval is null or empty; null means 5 retries.
    /// </summary>
    public int?                               RetryTimes      { get; set; }
    /// <summary>
    /// Delays in milliseconds, one retry per entry; a non-empty list overrides RetryTimes.
    /// </summary>
    public List<double>                       WaitInterval    { get; set; }
    public Action<Exception, int>             RetryCallback   { get; set; }
    public Action<RestClient>                 PostInit        { get; set; }
    public Action<RestRequest>                PreOperations   { get; set; }
    public IObjectSerializer                  FallbackConvertHandler { get; set; }

    public int                                PoolSize         { get; set; }
    public TimeSpan                           AcquireTimeout   { get; set; }
    public TimeSpan                           IdleTimeout      { get; set; }

    static CometConfig()
    {
        DefaultFallbackConvertHandler = new NewtonsoftJsonSerializer();
    }

    public CometConfig(IObjectSerializer serializer = null)
    {
        FallbackConvertHandler = serializer ?? DefaultFallbackConvertHandler;
    }
}
