/*
 * Body formats a definition can request; CometDefinitions defaults to None.
 */
namespace Cosmos.Comet;

public enum DataFormat
{
    Json,

    Xml,

    None,

    Custom
}
