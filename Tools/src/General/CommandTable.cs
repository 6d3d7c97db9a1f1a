using System.Collections.Generic;

namespace Tools.General
{
    /// <summary>
    /// Look-up table from a command key (name, character, code) to its handler or value.
    /// </summary>
    public class CommandTable<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
