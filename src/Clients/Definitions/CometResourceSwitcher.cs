/*
 * Turns a fixed string, a parameterless factory or a condition-taking factory into one function
 * from a condition object to a resource string. Switch() passes null as the condition. The first
 * two forms ignore the condition, so a condition-taking factory must accept null.
 */
using System;
using RestSharp;

namespace Cosmos.Comet.Clients.Definitions
{
    public class CometResourceSwitcher
    {
        private readonly Func<object, string> _resourceFactory;

        /// <summary>
        /// There is no blank or null check here; whatever string was passed, even null, is what
        /// Switch returns.
        /// </summary>
        public CometResourceSwitcher(string resource)
        {
            _resourceFactory = _ => resource;
        }

        public CometResourceSwitcher(Func<string> resourceFactory)
        {
            resourceFactory.Require(nameof(resourceFactory));

            // The wrapped factory runs on every Switch call, not once at construction.
            _resourceFactory = _ => resourceFactory();
        }

        public CometResourceSwitcher(Func<object, string> resourceFactory)
        {
            _resourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
        }

        public string Switch()
            => _resourceFactory(null);

        public string Switch(object switcherCondition)
            => _resourceFactory(switcherCondition);

        public static CometResourceSwitcher New(string resource)
            => new(resource);

        public static CometResourceSwitcher New(Func<string> resourceFactory)
            => new(resourceFactory);

        public static CometResourceSwitcher New(Func<object, string> resourceFactory)
            => new(resourceFactory);
    }
}
