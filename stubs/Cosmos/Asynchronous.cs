// Stand-in for the maker's Cosmos.Asynchronous library.
using System.Threading.Tasks;

namespace Cosmos.Asynchronous;

public static class Tasks
{
    public static Task CompletedTask() => Task.CompletedTask;
}
