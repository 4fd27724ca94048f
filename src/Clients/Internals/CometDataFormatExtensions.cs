/*
 * Maps Json, Xml and None to RestSharp's data formats; Custom or any other value throws
 * ArgumentOutOfRangeException.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;
using RestSharp;

internal static class CometDataFormatExtensions
{
    public static RestSharp.DataFormat ToRestSharpDataFormat(this DataFormat format)
    {
        return format switch
        {
            DataFormat.Json => RestSharp.DataFormat.Json,
            DataFormat.Xml  => RestSharp.DataFormat.Xml,
            DataFormat.None => RestSharp.DataFormat.None,
            _               => throw new ArgumentOutOfRangeException(nameof(format), format, null)
        };
    }
}
