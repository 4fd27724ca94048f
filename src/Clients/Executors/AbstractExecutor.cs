/*
 * Runs a configured HTTP call by handing a fresh CometContext to a worker taken from an object
 * payload. SetObjectPayloadFactory and SetDefinition must both be called before any execute
 * method. The definition fixes the method, the resource (switched once, at set-up), the format and
 * the validator; the factory supplies the payload on first use. Each execute method validates the
 * params, merges their request and writer hooks into the context, runs the worker and returns the
 * context's response as the expected type. Disposing the executor disposes the payload.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Cosmos.Comet.Clients.Definitions;
using Cosmos.Comet.Clients.Internals;
using Cosmos.Disposables;
using Cosmos.Disposables.ObjectPools;
using Cosmos.Disposables.ObjectPools.Core;

namespace Cosmos.Comet.Clients.Executors
{
    public abstract class AbstractExecutor : ICometExecutor
    {
        private string _name;
        /// <summary>
        /// Builds a new context per call so no request state is carried between calls. It reads
        /// ApiResource, Method and DataFormat when invoked, after SetDefinition has fixed them.
        /// </summary>
        private Func<CometContext> _contextFactory;
        /// <summary>
        /// Null until SetObjectPayloadFactory runs. An execute call before that fails when the null
        /// delegate is invoked.
        /// </summary>
        private Func<ObjectPayload<CometWorker>> _factory;
        /// <summary>
        /// Bound to the definition instance's Validate, so an override in a derived definition is
        /// the one used; it may append messages to the params.
        /// </summary>
        private Func<CometParams, bool> _validator;

        private RequestMethod Method { get; set; }

        private String ApiResource { get; set; }

        private DataFormat DataFormat { get; set; }

        /// <summary>
        /// Created from _factory on the first execute call and kept until Dispose.
        /// </summary>
        private ObjectPayload<CometWorker> Payload { get; set; }

        private readonly object _payloadLock = new();

        internal void SetObjectPayloadFactory(Func<ObjectPayload<CometWorker>> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        internal void SetDefinition(CometDefinition definition)
        {
            definition.Require(nameof(definition));

            _name = definition.Name;

            Method = definition.Method;
            // The resource is resolved here, once. A factory-based switcher is therefore not
            // consulted again per request; calling SetDefinition again re-resolves it and replaces
            // the name, validator and context factory.
            ApiResource = definition.ResourceSwitcher.Switch();
            DataFormat = definition.DataFormat;
            _validator = definition.Validate;
            _contextFactory = () => new CometContext
            {
                Request = CometRequest.From(ApiResource, Method, DataFormat),
                AdditionalPreOperations = definition.AdditionalOperations,
                CustomDataFormatConverterType = definition.CustomDataFormatConverterType,
                ResponseWriter = definition.GetResponseWriter(),
                AdvancedResponseWriter = definition.GetAdvancedResponseWriter()
            };
        }

        /// <summary>
        /// Same as the other overload, except that switcherCondition is passed to the switcher,
        /// where the other overload passes null.
        /// </summary>
        internal void SetDefinition(CometDefinition definition, object switcherCondition)
        {
            definition.Require(nameof(definition));

            _name = definition.Name;

            Method = definition.Method;
            ApiResource = definition.ResourceSwitcher.Switch(switcherCondition);
            DataFormat = definition.DataFormat;
            _validator = definition.Validate;
            // As in the other overload, the context carries the definition's writer, and writers
            // passed in the params get merged after it.
            _contextFactory = () => new CometContext
            {
                Request = CometRequest.From(ApiResource, Method, DataFormat),
                AdditionalPreOperations = definition.AdditionalOperations,
                CustomDataFormatConverterType = definition.CustomDataFormatConverterType,
                ResponseWriter = definition.GetResponseWriter(),
                AdvancedResponseWriter = definition.GetAdvancedResponseWriter()
            };
        }

        /// <summary>
        /// Shortcut that runs with a new CometParams from CometParams.New(), which must still pass
        /// the definition's validation.
        /// </summary>
        public virtual CometResponse Execute()
            => Execute(CometParams.New());

        public virtual Task<CometResponse> ExecuteAsync(CancellationToken cancellationToken = default)
            => ExecuteAsync(CometParams.New(), cancellationToken);

        /// <summary>
        /// Null params are rejected by Require. Validation runs before the payload is touched, so
        /// an invalid call never creates a payload; the thrown ArgumentException carries every
        /// collected message.
        /// </summary>
        public virtual CometResponse Execute(CometParams @params)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            // The payload is taken from the factory on first use and then kept for the executor's
            // lifetime; the lock lets concurrent first calls take only one.
            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            // The using disposes the context when the method returns, after Response has been read
            // from it.
            using var context = _contextFactory();
            // The three params hooks go through the same merge call in this fixed order: request
            // setup first, then the plain writer, then the advanced writer.
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            worker.Execute(context);

            // The as cast yields null when the worker left no response or one of a different type.
            return context.Response as CometResponse;
        }

        /// <summary>
        /// Async form of Execute. The context stays alive until the awaited worker task completes
        /// and is disposed afterwards, and the token is passed straight to the worker.
        /// </summary>
        public virtual async Task<CometResponse> ExecuteAsync(
            CometParams @params,
            CancellationToken cancellationToken = default)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            using var context = _contextFactory();
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            await worker.ExecuteAsync(context, cancellationToken);

            return context.Response as CometResponse;
        }

        /// <summary>
        /// Same flow as Execute, but the worker's payload path fills the response.
        /// </summary>
        public virtual CometResponse ExecutePayload(CometParams @params)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            using var context = _contextFactory();
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            worker.ExecutePayload(context);

            return context.Response as CometResponse;
        }

        /// <summary>
        /// Async payload path; the context is disposed only after the worker's task finishes.
        /// </summary>
        public virtual async Task<CometResponse> ExecutePayloadAsync(
            CometParams @params,
            CancellationToken cancellationToken = default)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            using var context = _contextFactory();
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            await worker.ExecutePayloadAsync(context, cancellationToken);

            return context.Response as CometResponse;
        }

        /// <summary>
        /// Typed payload path. The response is cast to CometResponse&lt;T&gt;, so a worker that
        /// stores an untyped response yields null here.
        /// </summary>
        public virtual CometResponse<T> ExecutePayload<T>(CometParams @params)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            using var context = _contextFactory();
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            worker.ExecutePayload<T>(context);

            return context.Response as CometResponse<T>;
        }

        /// <summary>
        /// Async typed payload path with the same null-on-type-mismatch result.
        /// </summary>
        public virtual async Task<CometResponse<T>> ExecutePayloadAsync<T>(
            CometParams @params,
            CancellationToken cancellationToken = default)
        {
            @params.Require("@params");

            if (!_validator(@params))
            {
                throw new ArgumentException(@params.ErrorMessage.ToString());
            }

            lock (_payloadLock) Payload ??= _factory();
            var worker = Payload.Value;
            using var context = _contextFactory();
            context.MergeAdditionalPreOperations(@params.RequestConfigure);
            context.MergeAdditionalPreOperations(@params.ResponseWriter);
            context.MergeAdditionalPreOperations(@params.AdvancedResponseWriter);

            await worker.ExecutePayloadAsync<T>(context, cancellationToken);

            return context.Response as CometResponse<T>;
        }

        #region [ Dispose Support ]

        /// <summary>
        /// Set by the first Dispose, so later calls, including one from the finalizer, do nothing.
        /// </summary>
        private bool _disposing;

        /// <summary>
        /// The finalizer passes false, so the payload, a managed object, is not touched from the
        /// finalizer thread.
        /// </summary>
        ~AbstractExecutor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // 必须为true
            Dispose(true);

            // 通知垃圾回收器不再调用终结器（析构器）
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposing)
            {
                return;
            }

            if (disposing)
            {
                // Payload is still null if no execute call ever ran, hence the null-conditional
                // call.
                Payload?.Dispose();
            }

            _disposing = true;
        }

        #endregion
    }
}
