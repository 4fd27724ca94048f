/*
 * Concrete executor that keeps the abstract execution and disposal behaviour unchanged.
 */
using Cosmos.Comet.Clients.Executors;

namespace Cosmos.Comet.Clients.Executors
{
    public class DefaultExecutor : AbstractExecutor
    {
    }
}
