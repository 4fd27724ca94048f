// Stand-in for the maker's Cosmos.Exceptions library: a base exception with a code, and Try, which
// runs a call and keeps what it threw.
using System;

namespace Cosmos.Exceptions;

public class CosmosException : Exception
{
    public CosmosException()
    {
    }

    public CosmosException(long code, string message)
        : base(message)
    {
        Code = code;
    }

    /// <summary>
    /// The flag is accepted for the callers' sake; nothing reads it.
    /// </summary>
    public CosmosException(long code, string message, string flag, Exception innerException)
        : base(message, innerException)
    {
        Code = code;
    }

    public long Code { get; }
}

public class TryResult<T>
{
    internal TryResult(T value, bool isSuccess)
    {
        Value = value;
        IsSuccess = isSuccess;
    }

    public bool IsSuccess { get; }

    /// <summary>
    /// A failed result holds the default value.
    /// </summary>
    public T GetSafeValue() => Value;

    public bool TryGetValue(out T value)
    {
        value = GetSafeValue();
        return IsSuccess;
    }

    internal T Value { get; }
}

public static class Try
{
    public static TryResult<TOut> Create<TIn, TOut>(Func<TIn, TOut> func, TIn input) => Create(() => func(input));

    public static TryResult<T> Create<T>(Func<T> func)
    {
        try
        {
            return new TryResult<T>(func(), true);
        }
        catch
        {
            return new TryResult<T>(default, false);
        }
    }

    public static TryResult<bool> Invoke(Action action) => Create(() => { action(); return true; });

    /// <summary>
    /// Gives the value, or defaultValue on failure, and returns the same result.
    /// </summary>
    public static TryResult<T> GetSafeValueOut<T>(this TryResult<T> result, out T value, T defaultValue = default)
    {
        value = result.IsSuccess ? result.Value : defaultValue;
        return result;
    }
}
