/*
 * Builds one CometWorker pool from the config and keeps named definitions in a concurrent table.
 * Each executor it hands out is bound to a definition looked up by name and is given _pool.Get as
 * its worker factory. All executors of one client therefore draw on the same pool and its size
 * limit. Disposing the client disposes the pool.
 */
using System;
using System.Collections.Concurrent;
using Cosmos.Comet.Clients.Definitions;
using Cosmos.Comet.Clients.Executors;
using Cosmos.Comet.Clients.Internals;
using Cosmos.Disposables.ObjectPools;

namespace Cosmos.Comet.Clients;

/// <summary>
/// The library's entry: one worker pool for a config, the named definitions, and executors bound to
/// them.
/// </summary>
public class CometClient : IDisposable
{
    private readonly ObjectPool<CometWorker> _pool;
    private readonly ConcurrentDictionary<string, CometDefinition> _definitions = new();

    public CometClient(CometConfig config)
    {
        _pool = new ObjectPool<CometWorker>(new CometPoolPolicy(config));
    }

    public void AddDefinition(string name, CometDefinition definition)
    {
        definition.Require(nameof(definition));
        // The name is written onto the definition object itself, so registering one object under
        // two names leaves it with the second name.
        definition.Name = name;
        // Re-adding an existing name silently replaces the earlier definition.
        _definitions[name] = definition;
    }

    public ICometExecutor GetExecutor(string name)
    {
        var executor = NewExecutor();
        // An unregistered name throws KeyNotFoundException from the dictionary indexer.
        executor.SetDefinition(_definitions[name]);
        return executor;
    }

    public ICometExecutor GetExecutor(string name, object switcherCondition)
    {
        var executor = NewExecutor();
        executor.SetDefinition(_definitions[name], switcherCondition);
        return executor;
    }

    /// <summary>
    /// A new executor is made on every call, while the pool behind the factory is shared.
    /// </summary>
    private DefaultExecutor NewExecutor()
    {
        var executor = new DefaultExecutor();
        executor.SetObjectPayloadFactory(_pool.Get);
        return executor;
    }

    /// <summary>
    /// Static, so a registered converter is not tied to any one client instance.
    /// </summary>
    public static bool RegisterConverter<TConvert>()
    where TConvert : class, ICustomDataFormatConverter, new()
        => CustomDataFormatConverterMan.Register<TConvert>();

    public static bool RegisterConverter<TConvert>(TConvert converter)
    where TConvert : class, ICustomDataFormatConverter
        => CustomDataFormatConverterMan.Register(converter);

    public void Dispose()
    {
        _pool.Dispose();
    }
}
