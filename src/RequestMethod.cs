/*
 * HTTP methods a definition may carry; CometDefinitions builds only Get and Post.
 */
namespace Cosmos.Comet;

public enum RequestMethod
{
    Get,

    Post,

    Put,

    Delete,

    Head,

    Options,

    Patch,

    Merge,

    Copy
}
