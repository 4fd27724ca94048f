/*
 * Builds CometDefinition instances for GET and POST calls from either a fixed resource string or a
 * factory that produces it. Each overload checks its resource argument, wraps it in a
 * CometResourceSwitcher, sets the method and stores the optional request setup action. Overloads
 * without a DataFormat argument use DataFormat.None. Name, both response writers and the converter
 * type are left unset, so validation against a bind name compares with a null Name.
 */
using System;
using RestSharp;

namespace Cosmos.Comet.Clients.Definitions
{
    public static class CometDefinitions
    {
        #region HttpGet

        /// <summary>
        /// A blank resource is rejected by RequireNotBlank before anything is built. The string is
        /// captured as given, so every Switch on the resulting switcher returns it unchanged.
        /// </summary>
        public static CometDefinition HttpGet(string apiResource, Action<RestRequest> additionalOperations = null)
        {
            apiResource.RequireNotBlank(nameof(apiResource));

            return new CometDefinition
            {
                Method = RequestMethod.Get,
                ResourceSwitcher = CometResourceSwitcher.New(apiResource),
                DataFormat = DataFormat.None,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// Only the factory's presence is checked here. It is not called until the switcher's
        /// Switch runs, which an executor does when SetDefinition is called, so two executors set
        /// up at different times may get different resources.
        /// </summary>
        public static CometDefinition HttpGet(Func<string> apiResourceFactory, Action<RestRequest> additionalOperations = null)
        {
            apiResourceFactory.Require(nameof(apiResourceFactory));

            return new CometDefinition
            {
                Method = RequestMethod.Get,
                ResourceSwitcher = CometResourceSwitcher.New(apiResourceFactory),
                DataFormat = DataFormat.None,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// Same as the first GET overload, but keeps the caller's format, for example Json, instead
        /// of forcing None.
        /// </summary>
        public static CometDefinition HttpGet(string apiResource, DataFormat dataFormat, Action<RestRequest> additionalOperations = null)
        {
            apiResource.RequireNotBlank(nameof(apiResource));

            return new CometDefinition
            {
                Method = RequestMethod.Get,
                ResourceSwitcher = CometResourceSwitcher.New(apiResource),
                DataFormat = dataFormat,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// Factory form with an explicit format. As above, the factory is called only when the
        /// switcher is switched.
        /// </summary>
        public static CometDefinition HttpGet(Func<string> apiResourceFactory, DataFormat dataFormat, Action<RestRequest> additionalOperations = null)
        {
            apiResourceFactory.Require(nameof(apiResourceFactory));

            return new CometDefinition
            {
                Method = RequestMethod.Get,
                ResourceSwitcher = CometResourceSwitcher.New(apiResourceFactory),
                DataFormat = dataFormat,
                AdditionalOperations = additionalOperations
            };
        }

        #endregion

        #region HttpPost

        /// <summary>
        /// POST counterpart of the string GET overload; only Method differs, and the format stays
        /// None.
        /// </summary>
        public static CometDefinition HttpPost(string apiResource, Action<RestRequest> additionalOperations = null)
        {
            apiResource.RequireNotBlank(nameof(apiResource));

            return new CometDefinition
            {
                Method = RequestMethod.Post,
                ResourceSwitcher = CometResourceSwitcher.New(apiResource),
                DataFormat = DataFormat.None,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// POST with a resource factory; the factory is checked for presence here and invoked later
        /// by the switcher.
        /// </summary>
        public static CometDefinition HttpPost(Func<string> apiResourceFactory, Action<RestRequest> additionalOperations = null)
        {
            apiResourceFactory.Require(nameof(apiResourceFactory));

            return new CometDefinition
            {
                Method = RequestMethod.Post,
                ResourceSwitcher = CometResourceSwitcher.New(apiResourceFactory),
                DataFormat = DataFormat.None,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// POST with a fixed resource and the caller's format.
        /// </summary>
        public static CometDefinition HttpPost(string apiResource, DataFormat dataFormat, Action<RestRequest> additionalOperations = null)
        {
            apiResource.RequireNotBlank(nameof(apiResource));

            return new CometDefinition
            {
                Method = RequestMethod.Post,
                ResourceSwitcher = CometResourceSwitcher.New(apiResource),
                DataFormat = dataFormat,
                AdditionalOperations = additionalOperations
            };
        }

        /// <summary>
        /// POST with a resource factory and the caller's format; the additional operations may be
        /// null and are stored as they are.
        /// </summary>
        public static CometDefinition HttpPost(Func<string> apiResourceFactory, DataFormat dataFormat, Action<RestRequest> additionalOperations = null)
        {
            apiResourceFactory.Require(nameof(apiResourceFactory));

            return new CometDefinition
            {
                Method = RequestMethod.Post,
                ResourceSwitcher = CometResourceSwitcher.New(apiResourceFactory),
                DataFormat = dataFormat,
                AdditionalOperations = additionalOperations
            };
        }

        #endregion
    }
}
