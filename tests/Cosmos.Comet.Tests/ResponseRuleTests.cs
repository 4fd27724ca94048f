/*
 * Builds CometResponse objects directly from hand-made RestResponse values, with no server. Each
 * gets a context whose request names a data format. The tests check the fallback serializer, a
 * Custom format without a converter type, an unlisted format value and a transport error. The 1009
 * and 1011 codes are what these tests expect.
 */
using System;
using System.Net;
using System.Net.Http;
using Cosmos.Comet.Clients;
using Cosmos.Exceptions;
using Cosmos.Serialization;
using RestSharp;
using Xunit;

namespace Cosmos.Comet.Tests;

public class ResponseRuleTests
{
    /// <summary>
    /// Only Request is set, and ResponseDataFormat is derived from it.
    /// </summary>
    private static CometContext Context(DataFormat format)
        => new() { Request = CometRequest.From("rule", RequestMethod.Get, format) };

    /// <summary>
    /// A response that looks like a successful 200 reply carrying the given content.
    /// </summary>
    private static RestResponse Completed(string content)
        => new() { Content = content, StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed, IsSuccessStatusCode = true };

    [Fact]
    public void FallbackSerializerReadsTheTypedEnvelopeWhenThePrimaryReadFails()
    {
        var json = Completed("{\"Success\":true,\"Data\":\"from fallback\"}");
        // The content is JSON but the format is Xml, so the XML read fails and the
        // NewtonsoftJsonSerializer passed in must supply Data.
        Assert.Equal("from fallback", new CometResponse<string>(json, Context(DataFormat.Xml), new NewtonsoftJsonSerializer()).Unwrap());

        // "<nope" is not valid JSON either, so the response must report an error and Unwrap must
        // throw 1009.
        var unreadable = new CometResponse<string>(Completed("<nope"), Context(DataFormat.Json), new NewtonsoftJsonSerializer());
        Assert.True(unreadable.HasError());
        Assert.Equal(1009, Assert.Throws<CometSdkRuntimeException>(unreadable.Unwrap).ErrorType);
    }

    [Fact]
    public void CustomFormatWithoutConverterTypeThrows1011()
    {
        // Both kinds are expected to throw 1011 already in the constructor, before any Unwrap.
        var plain = Assert.Throws<CometSdkRuntimeException>(() => new CometResponse(Completed("{}"), Context(DataFormat.Custom), true));
        var typed = Assert.Throws<CometSdkRuntimeException>(() => new CometResponse<string>(Completed("{}"), Context(DataFormat.Custom), new NewtonsoftJsonSerializer()));
        Assert.Equal((1011L, 1011L), (plain.ErrorType, typed.ErrorType));
    }

    [Fact]
    public void UnlistedFormatAlwaysFails()
    {
        var envelope = Completed("{\"Success\":true}");
        // 99 is cast into DataFormat, and even a success envelope must then read as a failure in
        // both kinds.
        Assert.False(new CometResponse(envelope, Context((DataFormat) 99), true).IsSuccess);
        Assert.False(new CometResponse<string>(envelope, Context((DataFormat) 99), new NewtonsoftJsonSerializer()).IsSuccess);
    }

    [Fact]
    public void PlainResponseOnATransportFailureThrows1009()
    {
        // A transport failure has no content, only an error status, a message and the exception.
        var failure = new RestResponse
        {
            ResponseStatus = ResponseStatus.Error,
            ErrorMessage = "Connection refused",
            ErrorException = new HttpRequestException("Connection refused")
        };

        var exception = Assert.Throws<CometSdkRuntimeException>(new CometResponse(failure, Context(DataFormat.Json), true).Unwrap);
        Assert.Equal((1009L, "Connection refused"), (exception.ErrorType, exception.ErrorMessage));
        // Assert.Same requires the very same exception object as InnerException, not a copy.
        Assert.Same(failure.ErrorException, exception.InnerException);
    }
}
