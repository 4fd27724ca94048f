// Stand-in for the maker's object pool library: a policy says how to make objects and how many may
// be out at once; the pool hands them out as payloads that go back to it when disposed.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Disposables.ObjectPools.Core;

namespace Cosmos.Disposables.ObjectPools.Core
{
    public abstract class PolicyBase<T, TPayload>
    where TPayload : ObjectPayload<T>
    {
        public string Name { get; set; }

        public int PoolSize { get; set; }

        /// <summary>
        /// An object that lay idle longer than this is replaced by a new one; zero or less keeps it.
        /// </summary>
        public TimeSpan IdleTimeout { get; set; }

        public TimeSpan SyncGetTimeout { get; set; }

        public abstract T OnCreate();

        public abstract Task OnAcquireAsync(TPayload obj);
    }
}

namespace Cosmos.Disposables.ObjectPools
{
    public class ObjectPayload<T> : IDisposable
    {
        private ObjectPool<T> _pool;

        internal ObjectPayload(T value, ObjectPool<T> pool)
        {
            Value = value;
            _pool = pool;
        }

        public T Value { get; }

        public void Dispose() => Interlocked.Exchange(ref _pool, null)?.Return(Value);
    }

    public class ObjectPool<T> : IDisposable
    {
        private readonly PolicyBase<T, ObjectPayload<T>> _policy;
        private readonly SemaphoreSlim _slots;
        private readonly ConcurrentStack<(T Value, DateTime Since)> _idle = new();

        public ObjectPool(PolicyBase<T, ObjectPayload<T>> policy)
        {
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            _slots = new SemaphoreSlim(policy.PoolSize, policy.PoolSize);
        }

        /// <summary>
        /// Waits up to SyncGetTimeout for a free slot, then throws TimeoutException.
        /// </summary>
        public ObjectPayload<T> Get()
        {
            if (!_slots.Wait(_policy.SyncGetTimeout))
            {
                throw new TimeoutException($"{_policy.Name}: no free object within {_policy.SyncGetTimeout}.");
            }

            try
            {
                var payload = new ObjectPayload<T>(TakeIdle(out var value) ? value : _policy.OnCreate(), this);
                _policy.OnAcquireAsync(payload).GetAwaiter().GetResult();
                return payload;
            }
            catch
            {
                _slots.Release();
                throw;
            }
        }

        private bool TakeIdle(out T value)
        {
            while (_idle.TryPop(out var idle))
            {
                if (_policy.IdleTimeout <= TimeSpan.Zero || DateTime.UtcNow - idle.Since <= _policy.IdleTimeout)
                {
                    value = idle.Value;
                    return true;
                }
            }

            value = default;
            return false;
        }

        internal void Return(T value)
        {
            _idle.Push((value, DateTime.UtcNow));
            _slots.Release();
        }

        public void Dispose() => _idle.Clear();
    }
}
