/*
 * Collects settings for a RestSharp RestRequest as deferred actions instead of changing a request
 * directly. Each Set method wraps one RestSharp call (file, URL segment, body, parameter, header
 * or query value) in a lambda and chains it onto the multicast RequestConfigure delegate through
 * UpdateAct. It then returns the same instance so calls can be chained, and the If variants record
 * their action only when the condition is true. When RequestConfigure is invoked with a request,
 * the actions run in the order they were recorded. Response handlers are kept apart in
 * ResponseWriter and AdvancedResponseWriter, which also grow by delegate addition and can be
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RestSharp;

namespace Cosmos.Comet.Clients
{
    public class CometParams
    {
        /// <summary>
        /// Getter-only, so the one builder made with the instance can be appended to by callers but
        /// never replaced.
        /// </summary>
        public StringBuilder ErrorMessage { get; } = new StringBuilder();

        /// <summary>
        /// When condition is false nothing is recorded, but the instance is still returned so an
        /// optional part never breaks a chain. The path is only captured here; RestSharp receives
        /// it when RequestConfigure is invoked.
        /// </summary>
        public CometParams SetFileIf(bool condition, string name, string path)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, path));
            }

            return this;
        }

        public CometParams SetFileIf(bool condition, string name, string path, string contentType)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, path, contentType));
            }

            return this;
        }

        /// <summary>
        /// The lambda captures the array reference, not a copy, so changes made to the bytes before
        /// RequestConfigure runs are what RestSharp receives.
        /// </summary>
        public CometParams SetFileIf(bool condition, string name, byte[] bytes, string fileName)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, bytes, fileName));
            }

            return this;
        }

        public CometParams SetFileIf(bool condition, string name, byte[] bytes, string fileName, string contentType)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, bytes, fileName, contentType));
            }

            return this;
        }

        /// <summary>
        /// writer is stored, not called: the factory itself is handed to RestSharp later, so no
        /// stream is opened by this method.
        /// </summary>
        public CometParams SetFileIf(bool condition, string name, Func<Stream> writer, string fileName)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, writer, fileName));
            }

            return this;
        }

        public CometParams SetFileIf(bool condition, string name, Func<Stream> writer, string fileName, string contentType)
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, writer, fileName, contentType));
            }

            return this;
        }

        /// <summary>
        /// Same as the four-argument byte overload except that contentType is optional. For
        /// example, SetFileBytesIf(true, "pkg", data, "a.gz") records a file part typed
        /// application/x-gzip.
        /// </summary>
        public CometParams SetFileBytesIf(bool condition, string name, byte[] bytes, string fileName, string contentType = "application/x-gzip")
        {
            if (condition)
            {
                UpdateAct(r => r.AddFile(name, bytes, fileName, contentType));
            }

            return this;
        }

        /// <summary>
        /// The struct constraint keeps this generic overload away from strings and other reference
        /// types, which bind to the string overload. encode is forwarded to RestSharp unchanged.
        /// </summary>
        public CometParams SetUrlSegmentIf<T>(bool condition, string name, T value, bool encode = true) where T : struct
        {
            if (condition)
            {
                UpdateAct(r => r.AddUrlSegment(name, value, encode));
            }

            return this;
        }

        public CometParams SetUrlSegmentIf(bool condition, string name, string value, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddUrlSegment(name, value, encode));
            }

            return this;
        }


        /// <summary>
        /// Each body setter queues its own action. If several are recorded, all of them run against
        /// the same request in the order they were set.
        /// </summary>
        public CometParams SetJsonBodyIf(bool condition, object obj)
        {
            if (condition)
            {
                UpdateAct(r => r.AddJsonBody(obj));
            }

            return this;
        }

        public CometParams SetJsonBodyIf(bool condition, object obj, string contentType)
        {
            if (condition)
            {
                UpdateAct(r => r.AddJsonBody(obj, contentType));
            }

            return this;
        }

        /// <summary>
        /// json is handed over as-is as a string body tagged DataFormat.Json, with no serialization
        /// here. SetJsonBodyIf differs because it passes an object for RestSharp to serialize.
        /// </summary>
        public CometParams SetJsonStringIf(bool condition, string json)
        {
            if (condition)
            {
                UpdateAct(r => r.AddStringBody(json, RestSharp.DataFormat.Json));
            }

            return this;
        }

        public CometParams SetXmlBodyIf(bool condition, object obj)
        {
            if (condition)
            {
                UpdateAct(r => r.AddXmlBody(obj));
            }

            return this;
        }

        public CometParams SetXmlBodyIf(bool condition, object obj, string xmlNamespace)
        {
            if (condition)
            {
                // The named argument makes the value bind to AddXmlBody's xmlNamespace parameter
                // whatever its position among the optional parameters.
                UpdateAct(r => r.AddXmlBody(obj, xmlNamespace: xmlNamespace));
            }

            return this;
        }

        public CometParams SetXmlStringIf(bool condition, string xml)
        {
            if (condition)
            {
                UpdateAct(r => r.AddStringBody(xml, RestSharp.DataFormat.Xml));
            }

            return this;
        }

        public CometParams SetObjectIf(bool condition, object obj, params string[] includeProperties)
        {
            if (condition)
            {
                UpdateAct(r => r.AddObject(obj, includeProperties));
            }

            return this;
        }

        /// <summary>
        /// Forwards an empty include list, the same array the params overload receives when it is
        /// called with no property names.
        /// </summary>
        public CometParams SetObjectIf(bool condition, object obj)
        {
            if (condition)
            {
                UpdateAct(r => r.AddObject(obj, Array.Empty<string>()));
            }

            return this;
        }

        public CometParams SetParameterIf(bool condition, string name, string value, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddParameter(name, value, encode));
            }

            return this;
        }

        public CometParams SetParameterIf(bool condition, string name, object value, RestSharp.ParameterType type, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddParameter(name, value, type, encode));
            }

            return this;
        }

        public CometParams SetParameterIf<T>(bool condition, string name, T value, bool encode = true) where T : struct
        {
            if (condition)
            {
                UpdateAct(r => r.AddParameter(name, value, encode));
            }

            return this;
        }

        /// <summary>
        /// Queues RestSharp's add-or-update call instead of a plain add. A repeated name therefore
        /// targets the existing parameter rather than adding a second one as SetParameterIf would.
        /// </summary>
        public CometParams SetOrUpdateParameterIf(bool condition, string name, string value, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddOrUpdateParameter(name, value, encode));
            }

            return this;
        }

        public CometParams SetOrUpdateParameterIf(bool condition, string name, object value, RestSharp.ParameterType type, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddOrUpdateParameter(name, value, type, encode));
            }

            return this;
        }

        public CometParams SetOrUpdateParameterIf<T>(bool condition, string name, T value, bool encode = true) where T : struct
        {
            if (condition)
            {
                UpdateAct(r => r.AddOrUpdateParameter(name, value, encode));
            }

            return this;
        }


        public CometParams SetHeaderIf(bool condition, string name, string value)
        {
            if (condition)
            {
                UpdateAct(r => r.AddHeader(name, value));
            }

            return this;
        }

        public CometParams SetOrUpdateHeaderIf(bool condition, string name, string value)
        {
            if (condition)
            {
                UpdateAct(r => r.AddOrUpdateHeader(name, value));
            }

            return this;
        }

        /// <summary>
        /// The collection is captured by reference and only enumerated when the action runs, so
        /// entries added to it after this call are included.
        /// </summary>
        public CometParams SetHeadersIf(bool condition, ICollection<KeyValuePair<string, string>> headers)
        {
            if (condition)
            {
                UpdateAct(r => r.AddHeaders(headers));
            }

            return this;
        }

        public CometParams SetOrUpdateHeadersIf(bool condition, ICollection<KeyValuePair<string, string>> headers)
        {
            if (condition)
            {
                UpdateAct(r => r.AddOrUpdateHeaders(headers));
            }

            return this;
        }

        public CometParams SetQueryParamIf(bool condition, string name, string value, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddQueryParameter(name, value, encode));
            }

            return this;
        }

        /// <summary>
        /// value?.ToString() sits inside the lambda, so it runs when RequestConfigure is invoked,
        /// not now. A null value passes null on, and an object whose text changes in between sends
        /// its later text. For example, an object printing "1" now but "2" at invocation sends "2".
        /// </summary>
        public CometParams SetQueryParamIf(bool condition, string name, object value, bool encode = true)
        {
            if (condition)
            {
                UpdateAct(r => r.AddQueryParameter(name, value?.ToString(), encode));
            }

            return this;
        }

        public CometParams SetQueryParamIf<T>(bool condition, string name, T value, bool encode = true) where T : struct
        {
            if (condition)
            {
                UpdateAct(r => r.AddQueryParameter(name, value, encode));
            }

            return this;
        }

        /// <summary>
        /// Set through New(string) or directly; stays null for instances made with New().
        /// </summary>
        public string? BindName { get; set; }

        /// <summary>
        /// Multicast delegate holding every queued request action; null until the first Set call.
        /// It is internal, so only code in the same assembly can read it or apply it to a
        /// RestRequest.
        /// </summary>
        internal Action<RestSharp.RestRequest>? RequestConfigure { get; set; }

        /// <summary>
        /// Stream transform chain built by SetResponseWriter; null means no writer is set.
        /// </summary>
        internal Func<Stream, Stream>? ResponseWriter { get; set; }

        /// <summary>
        /// Handler chain, built by SetAdvancedResponseWriter, that turns a raw HttpResponseMessage
        /// into a RestResponse; null means none.
        /// </summary>
        internal Func<System.Net.Http.HttpResponseMessage, RestSharp.RestResponse>? AdvancedResponseWriter { get; set; }

        /// <summary>
        /// A null argument leaves the chain unchanged. Because Func delegates combine with +=,
        /// invoking the chain calls every writer in order on the same input and returns only the
        /// last one's result. For example, after adding A then B, invoking on stream s runs A(s),
        /// then B(s), and yields B(s).
        /// </summary>
        public CometParams SetResponseWriter(Func<Stream, Stream>? responseWriter)
        {
            if (responseWriter is null)
            {
                return this;
            }

            if (ResponseWriter is null)
            {
                ResponseWriter = responseWriter;
            }
            else
            {
                ResponseWriter += responseWriter;
            }

            return this;
        }

        /// <summary>
        /// Combined the same way as SetResponseWriter, so every handler runs but invocation yields
        /// the RestResponse of the handler added last.
        /// </summary>
        public CometParams SetAdvancedResponseWriter(Func<System.Net.Http.HttpResponseMessage, RestSharp.RestResponse>? advancedResponseWriter)
        {
            if (advancedResponseWriter is null)
            {
                return this;
            }

            if (AdvancedResponseWriter is null)
            {
                AdvancedResponseWriter = advancedResponseWriter;
            }
            else
            {
                AdvancedResponseWriter += advancedResponseWriter;
            }

            return this;
        }

        /// <summary>
        /// Drops every writer added so far in one step, not just the most recent one; a later
        /// SetResponseWriter call starts a new chain.
        /// </summary>
        public CometParams RemoveResponseWriter()
        {
            ResponseWriter = null;
            return this;
        }

        public CometParams RemoveAdvancedResponseWriter()
        {
            AdvancedResponseWriter = null;
            return this;
        }

        /// <summary>
        /// The unconditional setters from here on behave like the If variants with the condition
        /// fixed to true, each queuing one action through UpdateAct.
        /// </summary>
        public CometParams SetFile(string name, string path)
        {
            UpdateAct(r => r.AddFile(name, path));
            return this;
        }

        public CometParams SetFile(string name, string path, string contentType)
        {
            UpdateAct(r => r.AddFile(name, path, contentType));
            return this;
        }

        public CometParams SetFile(string name, byte[] bytes, string fileName)
        {
            UpdateAct(r => r.AddFile(name, bytes, fileName));
            return this;
        }

        public CometParams SetFile(string name, byte[] bytes, string fileName, string contentType)
        {
            UpdateAct(r => r.AddFile(name, bytes, fileName, contentType));
            return this;
        }

        public CometParams SetFile(string name, Func<Stream> writer, string fileName)
        {
            UpdateAct(r => r.AddFile(name, writer, fileName));
            return this;
        }

        public CometParams SetFile(string name, Func<Stream> writer, string fileName, string contentType)
        {
            UpdateAct(r => r.AddFile(name, writer, fileName, contentType));
            return this;
        }

        /// <summary>
        /// Same as SetFile with bytes and contentType, except that contentType falls back to
        /// application/x-gzip when omitted.
        /// </summary>
        public CometParams SetFileBytes(string name, byte[] bytes, string fileName, string contentType = "application/x-gzip")
        {
            UpdateAct(r => r.AddFile(name, bytes, fileName, contentType));
            return this;
        }

        public CometParams SetUrlSegment<T>(string name, T value, bool encode = true) where T : struct
        {
            UpdateAct(r => r.AddUrlSegment(name, value, encode));
            return this;
        }

        public CometParams SetUrlSegment(string name, string value, bool encode = true)
        {
            UpdateAct(r => r.AddUrlSegment(name, value, encode));
            return this;
        }


        public CometParams SetJsonBody(object obj)
        {
            UpdateAct(r => r.AddJsonBody(obj));
            return this;
        }

        public CometParams SetJsonBody(object obj, string contentType)
        {
            UpdateAct(r => r.AddJsonBody(obj, contentType));
            return this;
        }

        public CometParams SetJsonString(string json)
        {
            UpdateAct(r => r.AddStringBody(json, RestSharp.DataFormat.Json));
            return this;
        }

        public CometParams SetXmlBody(object obj)
        {
            UpdateAct(r => r.AddXmlBody(obj));
            return this;
        }

        public CometParams SetXmlBody(object obj, string xmlNamespace)
        {
            UpdateAct(r => r.AddXmlBody(obj, xmlNamespace: xmlNamespace));
            return this;
        }

        public CometParams SetXmlString(string xml)
        {
            UpdateAct(r => r.AddStringBody(xml, RestSharp.DataFormat.Xml));
            return this;
        }

        public CometParams SetObject(object obj, params string[] includeProperties)
        {
            UpdateAct(r => r.AddObject(obj, includeProperties));
            return this;
        }

        public CometParams SetObject(object obj)
        {
            UpdateAct(r => r.AddObject(obj, Array.Empty<string>()));
            return this;
        }

        public CometParams SetParameter(string name, string value, bool encode = true)
        {
            UpdateAct(r => r.AddParameter(name, value, encode));
            return this;
        }

        public CometParams SetParameter(string name, object value, RestSharp.ParameterType type, bool encode = true)
        {
            UpdateAct(r => r.AddParameter(name, value, type, encode));
            return this;
        }

        public CometParams SetParameter<T>(string name, T value, bool encode = true) where T : struct
        {
            UpdateAct(r => r.AddParameter(name, value, encode));
            return this;
        }

        public CometParams SetOrUpdateParameter(string name, string value, bool encode = true)
        {
            UpdateAct(r => r.AddOrUpdateParameter(name, value, encode));
            return this;
        }

        public CometParams SetOrUpdateParameter(string name, object value, RestSharp.ParameterType type, bool encode = true)
        {
            UpdateAct(r => r.AddOrUpdateParameter(name, value, type, encode));
            return this;
        }

        public CometParams SetOrUpdateParameter<T>(string name, T value, bool encode = true) where T : struct
        {
            UpdateAct(r => r.AddOrUpdateParameter(name, value, encode));
            return this;
        }


        public CometParams SetHeader(string name, string value)
        {
            UpdateAct(r => r.AddHeader(name, value));
            return this;
        }

        public CometParams SetOrUpdateHeader(string name, string value)
        {
            UpdateAct(r => r.AddOrUpdateHeader(name, value));
            return this;
        }

        public CometParams SetHeaders(ICollection<KeyValuePair<string, string>> headers)
        {
            UpdateAct(r => r.AddHeaders(headers));
            return this;
        }

        public CometParams SetOrUpdateHeaders(ICollection<KeyValuePair<string, string>> headers)
        {
            UpdateAct(r => r.AddOrUpdateHeaders(headers));
            return this;
        }

        public CometParams SetQueryParam(string name, string value, bool encode = true)
        {
            UpdateAct(r => r.AddQueryParameter(name, value, encode));
            return this;
        }

        /// <summary>
        /// Like the conditional object overload, ToString is deferred until the action runs, and a
        /// null value yields a null query value.
        /// </summary>
        public CometParams SetQueryParam(string name, object value, bool encode = true)
        {
            UpdateAct(r => r.AddQueryParameter(name, value?.ToString(), encode));
            return this;
        }

        public CometParams SetQueryParam<T>(string name, T value, bool encode = true) where T : struct
        {
            UpdateAct(r => r.AddQueryParameter(name, value, encode));
            return this;
        }

        /// <summary>
        /// Assigns the first action directly and appends later ones with +=, so invocation order
        /// matches call order. For example, SetHeader followed by SetQueryParam gives a delegate
        /// that adds the header first, then the query value. Recorded actions cannot be removed one
        /// by one.
        /// </summary>
        private void UpdateAct(Action<RestSharp.RestRequest> requestConfigure)
        {
            if (this.RequestConfigure == null)
            {
                this.RequestConfigure = requestConfigure;
                return;
            }

            this.RequestConfigure += requestConfigure;
        }

        /// <summary>
        /// Returns a fresh instance with no queued actions, no response writers and a null
        /// BindName.
        /// </summary>
        public static CometParams New()
        {
            return new CometParams();
        }

        /// <summary>
        /// Same as New() but with BindName preset; for example, New("orders").BindName is "orders".
        /// </summary>
        public static CometParams New(string bindName)
        {
            return new CometParams() {BindName = bindName};
        }
    }
}
