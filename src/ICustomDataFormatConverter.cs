/*
 * Turns a RestSharp response into an untyped or typed CometResult.
 */
using System;
using RestSharp;

namespace Cosmos.Comet;

public interface ICustomDataFormatConverter
{
    CometResult Convert(RestResponse response);

    CometResult<T> Convert<T>(RestResponse response);
}
