/*
 * Wraps a RestSharp response and, at construction, tries to read a CometResult<T> envelope from
 * the body according to the context's response data format. Xml and Json use their own parsers and
 * Custom uses a converter registered in CustomDataFormatConverterMan; each falls back to the
 * injected serializer when that parse fails. None reads no envelope and takes success from the
 * HTTP result. The constructor fixes _success, _generic and Result once. Every Unwrap, SafeUnwrap
 * and TryUnwrap overload then picks among the same four cases: envelope data, raw-body conversion,
 * envelope error or transport error.
 */
namespace Cosmos.Comet.Clients;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cosmos.Exceptions;
using Cosmos.Serialization;
using Cosmos.Serialization.Newtonsoft;
using Cosmos.Serialization.Xml;
using RestSharp;
using DataFormat = Cosmos.Comet.DataFormat;

public class CometResponse<T> : ICometResponse<T>, ICometResultAccessor<T>, ICometResultUnwrapOps<T>
{
    private CometContext _context;
    private readonly RestResponse _response;
    private readonly IObjectSerializer _serializer;
    /// <summary>
    /// True only when an envelope with Success true was read, or, for format None, when the HTTP
    /// response reports success; it stays false for unmatched formats.
    /// </summary>
    private readonly bool _success;
    /// <summary>
    /// True when a data format was set (Xml, Json or Custom) and a CometResult envelope was read
    /// from the body; Unwrap then reads Result instead of the raw content.
    /// </summary>
    private readonly bool _generic;
    /// <summary>
    /// Lazily filled copy of the response's content encodings, built on the first read of
    /// RawContentEncoding and reused after that.
    /// </summary>
    private List<string> _rawContentEncoding;

    /// <summary>
    /// Throws ArgumentNullException for any null argument before anything is read; the Custom
    /// branch can also throw CometSdkRuntimeException when no converter type is set or the type is
    /// not registered.
    /// </summary>
    public CometResponse(RestResponse response, CometContext context, IObjectSerializer serializer)
    {
        if (context is null) throw new ArgumentNullException(nameof(context));
        if (response is null) throw new ArgumentNullException(nameof(response));
        if (serializer is null) throw new ArgumentNullException(nameof(serializer));

        _context = context;
        _response = response;
        _serializer = serializer;

        switch (context.ResponseDataFormat)
        {
            case DataFormat.Xml:
                // The format parser's outcome comes first; if it fails, the fallback serializer is
                // tried and may replace result. Either way _success also needs result.Success to
                // be true, so a parsed envelope with Success false leaves _success false but
                // _generic true.
                _success = Try.Create(r => r.Content.FromXml<CometResult<T>>(), response).GetSafeValueOut(out var result)
                                  .IsSuccess.IfFalseThenInvoke(() => TryDeserializeWith(response, out result, _serializer)) &&
                           result?.Success == true;
                // An envelope counts as read even when its Success is false, so Unwrap can raise
                // that envelope's error details.
                _generic = result is not null;
                Result = result;
                break;

            case DataFormat.Json:
                _success = Try.Create(r => r.Content.FromNewtonsoftJson<CometResult<T>>(), response)
                                  .GetSafeValueOut(out result)
                                  .IsSuccess.IfFalseThenInvoke(() => TryDeserializeWith(response, out result, _serializer)) &&
                           result?.Success == true;
                _generic = result is not null;
                Result = result;
                break;

            case DataFormat.Custom:
                if (context.CustomDataFormatConverterType == null)
                {
                    throw new CometSdkRuntimeException(1011L, "Custom Data Format Converter not defined", "COMET_SDK");
                }

                // Looked up by the exact type stored in the context; a converter registered under
                // a different key resolves to null here.
                var converter = Internals.CustomDataFormatConverterMan.Resolve(context.CustomDataFormatConverterType);
                if (converter == null)
                {
                    throw new CometSdkRuntimeException(1012L, "Custom Data Format Converter is not registered.", "COMET_SDK");
                }

                _success = Try.Create(r => converter.Convert<T>(r), response).GetSafeValueOut(out result).IsSuccess
                                  .IfFalseThenInvoke(() => TryDeserializeWith(response, out result, _serializer)) &&
                           result?.Success == true;
                _generic = result is not null;
                Result = result;
                break;

            case DataFormat.None:
                Result = null;
                _generic = false;
                // No envelope: success follows RestSharp's IsSuccessful, and Unwrap later converts
                // the raw body itself.
                _success = response.IsSuccessful;
                break;

            // Any other format leaves _success at false, so every Unwrap overload ends in the 1009
            // exception.
            default:
                Result = null;
                _generic = false;
                break;
        }
    }

    public DataFormat ResponseDataFormat => _context.ResponseDataFormat;

    /// <summary>
    /// Null for None and unmatched formats, and also when both the format parser and the fallback
    /// serializer failed.
    /// </summary>
    private ICometResult<T> Result { get; }

    public ICometResult<T> GetResult()
    {
        return Result;
    }

    ICometResult ICometResultAccessor.GetResult()
    {
        return GetResult();
    }

    public ICometResultAccessor<T> ToResultAccessor()
    {
        return this;
    }

    ICometResultAccessor ICometResponse.ToResultAccessor()
    {
        return this;
    }

    /// <summary>
    /// Example: Json body with Success true returns Result.Data; format None with a successful
    /// response deserializes RawContent with the constructor's serializer; Json body with Success
    /// false throws its ErrorType and ErrorMessage; an unreadable body or a failed None response
    /// throws 1009 with RestSharp's error message and exception.
    /// </summary>
    public T Unwrap()
    {
        if (_success && _generic) return Result.Data;
        if (_success) return _serializer.Deserialize<T>(RawContent);
        // Reached when an envelope was read but _success is false; this path reads ErrorType and
        // ErrorMessage from Result.
        if (_generic) throw new CometSdkRuntimeException(Result.ErrorType, Result.ErrorMessage, "COMET_SDK");
        throw new CometSdkRuntimeException(1009L, _response.ErrorMessage, "COMET_SDK", _response.ErrorException);
    }

    /// <summary>
    /// Same cases as Unwrap(), but only the raw-body case uses the given serializer; an envelope's
    /// Data is returned as it is.
    /// </summary>
    public T Unwrap(IObjectSerializer serializer)
    {
        if (serializer is null) throw new ArgumentNullException(nameof(serializer));

        if (_success && _generic) return Result.Data;
        if (_success) return serializer.Deserialize<T>(RawContent);
        if (_generic) throw new CometSdkRuntimeException(Result.ErrorType, Result.ErrorMessage, "COMET_SDK");
        throw new CometSdkRuntimeException(1009L, _response.ErrorMessage, "COMET_SDK", _response.ErrorException);
    }

    /// <summary>
    /// The converter receives RawBytes only in the success case without an envelope.
    /// </summary>
    public T Unwrap(Func<byte[], T> converter)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        if (_success && _generic) return Result.Data;
        if (_success) return converter(RawBytes);
        if (_generic) throw new CometSdkRuntimeException(Result.ErrorType, Result.ErrorMessage, "COMET_SDK");
        throw new CometSdkRuntimeException(1009L, _response.ErrorMessage, "COMET_SDK", _response.ErrorException);
    }

    public T Unwrap(Func<string, T> converter)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        if (_success && _generic) return Result.Data;
        if (_success) return converter(RawContent);
        if (_generic) throw new CometSdkRuntimeException(Result.ErrorType, Result.ErrorMessage, "COMET_SDK");
        throw new CometSdkRuntimeException(1009L, _response.ErrorMessage, "COMET_SDK", _response.ErrorException);
    }

    /// <summary>
    /// Runs Unwrap inside Try, so its exceptions are caught there and GetSafeValue's result is
    /// returned instead.
    /// </summary>
    public T SafeUnwrap()
    {
        return Try.Create(Unwrap).GetSafeValue();
    }

    /// <summary>
    /// No null check here: a null serializer makes Unwrap throw inside Try, so that throw is caught
    /// rather than raised, unlike in the overload with a warning out-parameter.
    /// </summary>
    public T SafeUnwrap(IObjectSerializer serializer)
    {
        return Try.Create(() => Unwrap(serializer)).GetSafeValue();
    }

    public T SafeUnwrap(Func<byte[], T> converter)
    {
        return Try.Create(() => Unwrap(converter)).GetSafeValue();
    }

    public T SafeUnwrap(Func<string, T> converter)
    {
        return Try.Create(() => Unwrap(converter)).GetSafeValue();
    }

    /// <summary>
    /// The warning comes from the envelope and is read before unwrapping; it is null whenever no
    /// envelope was read.
    /// </summary>
    public T SafeUnwrap(out string warningMessage)
    {
        warningMessage = GetWarningMessage();
        return SafeUnwrap();
    }

    public T SafeUnwrap(IObjectSerializer serializer, out string warningMessage)
    {
        // Checked here, outside Try, so a null serializer throws to the caller instead of being
        // caught by SafeUnwrap.
        if (serializer is null) throw new ArgumentNullException(nameof(serializer));

        warningMessage = GetWarningMessage();
        return SafeUnwrap(serializer);
    }

    public T SafeUnwrap(Func<byte[], T> converter, out string warningMessage)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        warningMessage = GetWarningMessage();
        return SafeUnwrap(converter);
    }

    public T SafeUnwrap(Func<string, T> converter, out string warningMessage)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        warningMessage = GetWarningMessage();
        return SafeUnwrap(converter);
    }

    /// <summary>
    /// Returns false, with result set by TryGetValue, when Unwrap throws in any of its error cases.
    /// </summary>
    public bool TryUnwrap(out T result)
    {
        return Try.Create(Unwrap).TryGetValue(out result);
    }

    public bool TryUnwrap(IObjectSerializer serializer, out T result)
    {
        return Try.Create(() => Unwrap(serializer)).TryGetValue(out result);
    }

    public bool TryUnwrap(Func<byte[], T> converter, out T result)
    {
        return Try.Create(() => Unwrap(converter)).TryGetValue(out result);
    }

    public bool TryUnwrap(Func<string, T> converter, out T result)
    {
        return Try.Create(() => Unwrap(converter)).TryGetValue(out result);
    }

    public bool TryUnwrap(out T result, out string warningMessage)
    {
        warningMessage = GetWarningMessage();
        return TryUnwrap(out result);
    }

    public bool TryUnwrap(IObjectSerializer serializer, out T result, out string warningMessage)
    {
        if (serializer is null) throw new ArgumentNullException(nameof(serializer));

        warningMessage = GetWarningMessage();
        return TryUnwrap(serializer, out result);
    }

    public bool TryUnwrap(Func<byte[], T> converter, out T result, out string warningMessage)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        warningMessage = GetWarningMessage();
        return TryUnwrap(converter, out result);
    }

    public bool TryUnwrap(Func<string, T> converter, out T result, out string warningMessage)
    {
        if (converter is null) throw new ArgumentNullException(nameof(converter));

        warningMessage = GetWarningMessage();
        return TryUnwrap(converter, out result);
    }

    public ICometResultUnwrapOps<T> ToUnwrapOps()
    {
        return this;
    }

    /// <summary>
    /// Only the generic unwrap operations are offered; the non-generic interface call always throws
    /// NotSupportedException.
    /// </summary>
    ICometResultUnwrapOps ICometResponse.ToUnwrapOps()
    {
        throw new NotSupportedException();
    }

    public string RawContent => _response.Content;
    public string RawContentType => _response.ContentType;
    public IReadOnlyList<string> RawContentEncoding => _rawContentEncoding ??= _response.ContentEncoding.ToList();
    public string FirstRawContentEncoding => RawContentEncoding.FirstOrDefault();
    /// <summary>
    /// A missing Content-Length reads as 0.
    /// </summary>
    public long RawContentLength => _response.ContentLength.GetValueOrDefault();
    public byte[] RawBytes => _response.RawBytes;
    public HttpStatusCode StatusCode => _response.StatusCode;

    /// <summary>
    /// Also true when the HTTP call worked but the envelope reported Success false or could not be
    /// read.
    /// </summary>
    public bool HasError()
    {
        return !_success;
    }

    public bool HasWarning()
    {
        return !string.IsNullOrWhiteSpace(Result?.WarningMessage);
    }

    public string GetErrorMessage()
    {
        // Prefers the envelope's message and falls back to RestSharp's ErrorMessage when there is
        // no envelope or its message is null.
        return Result?.ErrorMessage ?? _response.ErrorMessage;
    }

    public string GetWarningMessage()
    {
        return Result?.WarningMessage;
    }

    public bool IsSuccess => _success;

    public bool IsSuccessWithoutWarning => _success && !HasWarning();

    /// <summary>
    /// Fallback path for all three envelope formats: deserializes the raw body as
    /// CometResult&lt;T&gt; with the given serializer, and on failure leaves result as
    /// GetSafeValueOut sets it.
    /// </summary>
    private static bool TryDeserializeWith(RestResponse response, out CometResult<T> result, IObjectSerializer serializer)
    {
        return Try.Create(r => serializer.Deserialize<CometResult<T>>(r.Content), response).GetSafeValueOut(out result)
                  .IsSuccess;
    }
}
