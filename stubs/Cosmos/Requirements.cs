// Stand-in for the maker's Cosmos helper library: argument checks and a bool helper.
using System;

namespace Cosmos;

public static class Requirements
{
    public static T Require<T>(this T value, string name)
    {
        if (value is null) throw new ArgumentNullException(name);
        return value;
    }

    public static string RequireNotBlank(this string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException($"{name} must not be null, empty or white space.", name);
        return value;
    }

    /// <summary>
    /// True stays true; false runs func and returns its result.
    /// </summary>
    public static bool IfFalseThenInvoke(this bool value, Func<bool> func)
    {
        return value || func();
    }
}
