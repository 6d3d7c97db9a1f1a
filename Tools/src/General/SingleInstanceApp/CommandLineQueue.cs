using System.Collections.Concurrent;

namespace Tools.General.SingleInstanceApp
{
    /// <summary>
    /// Command lines that further starts of a single-instance application hand over to the
    /// running instance, waiting there in arrival order until it processes them.
    /// </summary>
    public class CommandLineQueue : ConcurrentQueue<string[]>
    {
    }
}
