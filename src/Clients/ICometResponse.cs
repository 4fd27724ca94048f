/*
 * Interfaces for reading a call's outcome: raw body text, bytes, content type, encodings, length
 * and status code, plus error and warning checks and messages. A response hands out unwrap
 * operations and a result accessor, and the generic forms hide these with versions tied to T.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Cosmos.Serialization;

namespace Cosmos.Comet.Clients;

public interface ICometResponse
{
    bool IsSuccess { get; }

    string RawContent { get; }

    string RawContentType { get; }

    IReadOnlyList<string> RawContentEncoding { get; }

    string FirstRawContentEncoding { get; }

    long RawContentLength { get; }

    byte[] RawBytes { get; }

    HttpStatusCode StatusCode { get; }

    bool HasError();

    bool HasWarning();

    string GetErrorMessage();

    string GetWarningMessage();

    ICometResultUnwrapOps ToUnwrapOps();

    ICometResultAccessor ToResultAccessor();
}

/// <summary>
/// Inherits every untyped member and hides the two conversion methods with typed ones; a caller
/// holding only ICometResponse gets the untyped versions.
/// </summary>
public interface ICometResponse<T> : ICometResponse
{
    new ICometResultUnwrapOps<T> ToUnwrapOps();

    new ICometResultAccessor<T> ToResultAccessor();
}

public interface ICometResultAccessor
{
    ICometResult GetResult();
}

/// <summary>
/// Hides GetResult with a typed version, so callers that hold this interface receive
/// ICometResult&lt;T&gt;.
/// </summary>
public interface ICometResultAccessor<T> : ICometResultAccessor
{
    new ICometResult<T> GetResult();
}

public interface ICometResultUnwrapOps
{
    void Unwrap();

    void SafeUnwrap();

    void SafeUnwrap(out string warningMessage);

    bool TryUnwrap();

    bool TryUnwrap(out string warningMessage);
}

/// <summary>
/// Unlike the other generic interfaces here, this one does not extend its untyped counterpart. Each
/// unwrap style comes in plain, serializer, byte-converter and string-converter forms; the Safe and
/// Try forms also have overloads that return a warning message.
/// </summary>
public interface ICometResultUnwrapOps<T>
{
    T Unwrap();

    T Unwrap(IObjectSerializer serializer);

    T Unwrap(Func<byte[], T> converter);

    T Unwrap(Func<string, T> converter);

    T SafeUnwrap();

    T SafeUnwrap(IObjectSerializer serializer);

    T SafeUnwrap(Func<byte[], T> converter);

    T SafeUnwrap(Func<string, T> converter);

    T SafeUnwrap(out string warningMessage);

    T SafeUnwrap(IObjectSerializer serializer, out string warningMessage);

    T SafeUnwrap(Func<byte[], T> converter, out string warningMessage);

    T SafeUnwrap(Func<string, T> converter, out string warningMessage);

    /// <summary>
    /// The Try forms report success through the bool and hand the value out through result.
    /// </summary>
    bool TryUnwrap(out T result);

    bool TryUnwrap(IObjectSerializer serializer, out T result);

    bool TryUnwrap(Func<byte[], T> converter, out T result);

    bool TryUnwrap(Func<string, T> converter, out T result);

    bool TryUnwrap(out T result, out string warningMessage);

    bool TryUnwrap(IObjectSerializer serializer, out T result, out string warningMessage);

    bool TryUnwrap(Func<byte[], T> converter, out T result, out string warningMessage);

    bool TryUnwrap(Func<string, T> converter, out T result, out string warningMessage);
}
