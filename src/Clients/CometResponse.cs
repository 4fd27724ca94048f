/*
 * Wraps a completed RestSharp response and settles success once, in the constructor. With
 * withPayload set, the body is parsed into a CometResult according to the context's
 * ResponseDataFormat (XML, Newtonsoft JSON or a resolved custom converter). In that case success
 * needs both an exception-free parse and the result's own Success flag. With no payload or
 * DataFormat.None, success is the transport's IsSuccessful. The unwrap methods turn a failure into
 * a CometSdkRuntimeException, while the raw properties expose the underlying response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Cosmos.Comet.Clients.Internals;
using Cosmos.Exceptions;
using Cosmos.Serialization.Newtonsoft;
using Cosmos.Serialization.Xml;
using RestSharp;

namespace Cosmos.Comet.Clients;

public class CometResponse : ICometResponse, ICometResultAccessor, ICometResultUnwrapOps
{
    private readonly RestResponse _response;
    private readonly bool _success;
    private CometContext _context;

    private List<string> _rawContentEncoding;

    public CometResponse(RestResponse response, CometContext context, bool withPayload)
    {
        this._context = context ?? throw new ArgumentNullException(nameof(context));
        this._response = response ?? throw new ArgumentNullException(nameof(response));
        if (withPayload)
        {
            switch (context.ResponseDataFormat)
            {
                case DataFormat.Xml:
                    // Try.Create captures a parse exception instead of letting it escape. A failed
                    // parse or a null result leaves _success false; for example, an HTTP 200 body
                    // whose Success is false still counts as failure.
                    _success = Cosmos.Exceptions.Try.Create(r => r.Content.FromXml<CometResult>(), response)
                                              .GetSafeValueOut<CometResult>(out var xmlResult, null).IsSuccess
                               && (xmlResult?.Success ?? false);
                    this.Result = xmlResult;
                    break;
                case DataFormat.Json:
                    _success = Cosmos.Exceptions.Try.Create(r => r.Content.FromNewtonsoftJson<CometResult>()!, response)
                                              .GetSafeValueOut<CometResult>(out var jsonResult, null).IsSuccess
                               && (jsonResult?.Success ?? false);
                    this.Result = jsonResult;
                    break;
                case DataFormat.Custom:
                    // A missing converter type (code 1011) and a type that Resolve cannot find
                    // (code 1012) both throw from the constructor, so no response object is
                    // created in those cases.
                    if (context.CustomDataFormatConverterType is null)
                    {
                        throw new CometSdkRuntimeException(1011,
                            "Custom Data Format Converter not defined");
                    }

                    var converter =
                        CustomDataFormatConverterMan.Resolve(context.CustomDataFormatConverterType);

                    if (converter is null)
                    {
                        throw new CometSdkRuntimeException(1012,
                            "Custom Data Format Converter is not registered.");
                    }

                    _success =
                        Cosmos.Exceptions.Try.Create(r => converter.Convert(r), response)
                                 .GetSafeValueOut<CometResult>(out var customResult, null).IsSuccess
                        && (customResult?.Success ?? false);
                    this.Result = customResult;
                    break;
                case DataFormat.None:
                    this.Result = null;
                    this._success = response.IsSuccessful;
                    break;
                // Any other format value leaves _success at its default false, so HasError reports
                // true and Unwrap throws with code 1009.
                default:
                    this.Result = null;
                    break;
            }
        }
        else
        {
            this._success = response.IsSuccessful;
        }
    }

    private ICometResult? Result { get; }

    public DataFormat ResponseDataFormat => _context.ResponseDataFormat;

    public ICometResult? GetResult()
    {
        return this.Result;
    }

    public ICometResultAccessor ToResultAccessor()
    {
        return this;
    }

    /// <summary>
    /// Returns quietly on success. Without a parsed result it throws code 1009 with RestSharp's
    /// error message and exception; otherwise it uses the result's ErrorType and ErrorMessage.
    /// </summary>
    public void Unwrap()
    {
        if (_success)
        {
            return;
        }

        if (Result is null)
        {
            throw new CometSdkRuntimeException(1009, this._response.ErrorMessage!,
                "COMET_SDK", this._response.ErrorException);
        }
        else
        {
            throw new CometSdkRuntimeException(this.Result.ErrorType, Result.ErrorMessage);
        }
    }

    public void SafeUnwrap()
    {
        Cosmos.Exceptions.Try.Invoke(Unwrap);
    }

    /// <summary>
    /// The warning is read before unwrapping, so it is filled in even when Unwrap's exception is
    /// swallowed by Try.Invoke.
    /// </summary>
    public void SafeUnwrap(out string? warningMessage)
    {
        warningMessage = GetWarningMessage();
        Cosmos.Exceptions.Try.Invoke(Unwrap);
    }

    /// <summary>
    /// Returns false when Unwrap throws; the exception itself is not exposed.
    /// </summary>
    public bool TryUnwrap()
    {
        return Cosmos.Exceptions.Try.Invoke(Unwrap).IsSuccess;
    }

    public bool TryUnwrap(out string? warningMessage)
    {
        warningMessage = GetWarningMessage();
        return Cosmos.Exceptions.Try.Invoke(Unwrap).IsSuccess;
    }

    public ICometResultUnwrapOps ToUnwrapOps()
    {
        return this;
    }

    public string? RawContent => _response.Content;

    public string? RawContentType => _response.ContentType;

    /// <summary>
    /// Copied into a list on first access and cached in _rawContentEncoding, so later reads return
    /// that same list.
    /// </summary>
    public IReadOnlyList<string> RawContentEncoding => _rawContentEncoding ??= _response.ContentEncoding.ToList();

    public string? FirstRawContentEncoding => RawContentEncoding.FirstOrDefault();

    /// <summary>
    /// A missing content length reads as 0.
    /// </summary>
    public long RawContentLength => _response.ContentLength.GetValueOrDefault();

    public byte[]? RawBytes => _response.RawBytes;

    public HttpStatusCode StatusCode => _response.StatusCode;

    public bool HasError()
    {
        return !_success;
    }

    public bool HasWarning()
    {
        return !string.IsNullOrWhiteSpace(this.Result?.WarningMessage);
    }

    /// <summary>
    /// Prefers the parsed result's message and falls back to RestSharp's ErrorMessage only when
    /// that is null, so an empty string from the result is still returned.
    /// </summary>
    public string? GetErrorMessage()
    {
        var v = this.Result?.ErrorMessage;
        if (v is not null)
        {
            return v;
        }

        return _response.ErrorMessage;
    }

    public string? GetWarningMessage()
    {
        return Result?.WarningMessage;
    }

    public bool IsSuccess => _success;

    /// <summary>
    /// True only when successful and the warning is null, empty or whitespace.
    /// </summary>
    public bool IsSuccessWithoutWarning => _success && !this.HasWarning();
}
