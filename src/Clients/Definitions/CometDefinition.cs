/*
 * Describes one HTTP call: its method, a resource switcher, a body format, an optional converter
 * type and extra request setup, plus at most one response writer. An executor reads these once
 * when it is set up. Validate checks call parameters against the definition's Name before each
 * run.
 */
using System;
using System.IO;
using RestSharp;

namespace Cosmos.Comet.Clients.Definitions
{
    public class CometDefinition
    {
        internal String Name { get; set; }

        private Func<System.IO.Stream, System.IO.Stream> _responseWriter;
        private Func<System.Net.Http.HttpResponseMessage, RestResponse> _advancedResponseWriter;

        public virtual CometResourceSwitcher ResourceSwitcher { get; set; }

        public RequestMethod Method { get; set; }

        public DataFormat DataFormat { get; set; }

        public Type CustomDataFormatConverterType { get; set; }

        public Action<RestRequest> AdditionalOperations { get; set; }

        /// <summary>
        /// Setting the plain writer clears the advanced one, and the setter below does the reverse,
        /// so only the writer set last survives and the other getter returns null.
        /// </summary>
        protected void SetResponseWriter(Func<Stream, Stream> responseWriter)
        {
            _responseWriter = responseWriter;
            _advancedResponseWriter = null;
        }

        protected void SetAdvancedResponseWriter(Func<System.Net.Http.HttpResponseMessage, RestResponse> advancedResponseWriter)
        {
            _responseWriter = null;
            _advancedResponseWriter = advancedResponseWriter;
        }

        internal Func<Stream, Stream> GetResponseWriter()
            => _responseWriter;

        internal Func<System.Net.Http.HttpResponseMessage, RestResponse> GetAdvancedResponseWriter()
            => _advancedResponseWriter;

        /// <summary>
        /// Null params fail at once. A non-blank BindName that differs from Name, ignoring case
        /// under the current culture, adds a message. The result is true only while ErrorMessage is
        /// empty, so messages already present in the params also fail validation.
        /// </summary>
        public virtual bool Validate(CometParams @params)
        {
            if (@params == null)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(@params.BindName)
                && !string.Equals(@params.BindName, Name, StringComparison.CurrentCultureIgnoreCase))
            {
                @params.ErrorMessage.AppendLine("The params' binding name is not equal to the definition one.");
            }

            return @params.ErrorMessage.Length == 0;
        }
    }
}
