/*
 * Converts the SDK's request method to RestSharp's Method, one to one for the nine listed verbs;
 * any other value throws ArgumentOutOfRangeException. CometWorker uses it when it builds each
 * RestRequest.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;

internal static class CometMethodExtensions
{
    public static RestSharp.Method ToRestSharpMethod(this RequestMethod method)
    {
        return method switch
        {
            RequestMethod.Get     => RestSharp.Method.Get,
            RequestMethod.Post    => RestSharp.Method.Post,
            RequestMethod.Put     => RestSharp.Method.Put,
            RequestMethod.Delete  => RestSharp.Method.Delete,
            RequestMethod.Head    => RestSharp.Method.Head,
            RequestMethod.Options => RestSharp.Method.Options,
            RequestMethod.Patch   => RestSharp.Method.Patch,
            RequestMethod.Merge   => RestSharp.Method.Merge,
            RequestMethod.Copy    => RestSharp.Method.Copy,
            _                     => throw new ArgumentOutOfRangeException(nameof(method), method, null)
        };
    }
}
