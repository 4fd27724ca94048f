/*
 * Object-pool policy that builds CometWorker instances from one CometConfig and applies the
 * config's pool size, idle timeout and acquire timeout to the pool. Every created worker shares
 * the same config. Acquiring an object runs the optional OnGetObject hook and then completes
 * synchronously.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;
using System.Threading.Tasks;
using Cosmos.Asynchronous;
using Cosmos.Disposables.ObjectPools;
using Cosmos.Disposables.ObjectPools.Core;

internal class CometPoolPolicy : PolicyBase<CometWorker, ObjectPayload<CometWorker>>
{
    public Func<CometWorker>                      CreateObject;
    public Action<ObjectPayload<CometWorker>>     OnGetObject;

    public CometPoolPolicy(CometConfig config)
    {
        Name            = nameof(CometPoolPolicy);
        PoolSize        = config.PoolSize;
        IdleTimeout     = config.IdleTimeout;
        SyncGetTimeout  = config.AcquireTimeout;

        CreateObject = () => new CometWorker(config);
    }

    public override CometWorker OnCreate()
    {
        return CreateObject();
    }

    public override Task OnAcquireAsync(ObjectPayload<CometWorker> obj)
    {
        OnGetObject?.Invoke(obj);
        return Tasks.CompletedTask();
    }
}
