/*
 * Process-wide registry of custom data format converters keyed by type, which CometResponse<T>
 * consults for the Custom format. Keys are the generic type argument, not the converter's runtime
 * type, and the first registration for a key wins.
 */
namespace Cosmos.Comet.Clients.Internals;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

internal static class CustomDataFormatConverterMan
{
    private static readonly ConcurrentDictionary<Type, ICustomDataFormatConverter> Converters = new();

    public static bool Register<TConvert>()
    where TConvert : class, ICustomDataFormatConverter, new()
    {
        return Register(Activator.CreateInstance<TConvert>());
    }

    public static bool Register<TConvert>(TConvert converter)
    where TConvert : class, ICustomDataFormatConverter
    {
        converter.Require(nameof(converter));

        // TryAdd returns false and keeps the earlier converter when the key already exists.
        return Converters.TryAdd(typeof(TConvert), converter);
    }

    public static ICustomDataFormatConverter Resolve<TConvert>()
    where TConvert : class, ICustomDataFormatConverter
    {
        return !Converters.TryGetValue(typeof(TConvert), out var converter) ? default : converter;
    }

    public static ICustomDataFormatConverter Resolve(Type type)
    {
        type.Require(nameof(type));

        return !Converters.TryGetValue(type, out var converter) ? default : converter;
    }

    /// <summary>
    /// Exposes the live dictionary itself, so later registrations show up through it.
    /// </summary>
    public static IReadOnlyDictionary<Type, ICustomDataFormatConverter> AllConverters => Converters;
}
