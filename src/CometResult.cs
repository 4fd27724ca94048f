using System.Xml.Serialization;

namespace Cosmos.Comet;

/// <summary>
/// The envelope a Comet API answers with; ErrorType and ErrorMessage tell why Success is false.
/// </summary>
public interface ICometResult
{
    bool Success { get; }

    long ErrorType { get; }

    string ErrorMessage { get; }

    string WarningMessage { get; }
}

public interface ICometResult<T> : ICometResult
{
    T Data { get; }
}

/// <summary>
/// Read from JSON and from XML; both classes take the root element &lt;CometResult&gt;.
/// </summary>
[XmlRoot("CometResult")]
public class CometResult : ICometResult
{
    public bool Success { get; set; }

    public long ErrorType { get; set; }

    public string ErrorMessage { get; set; }

    public string WarningMessage { get; set; }
}

[XmlRoot("CometResult")]
public class CometResult<T> : CometResult, ICometResult<T>
{
    public T Data { get; set; }
}
