using System;

namespace Tools.General
{
    /// <summary>
    /// Mono.Options option set whose Add methods return this type, so a chain of Add calls can be
    /// kept and passed on as Tools.General.OptionSet.
    /// </summary>
    public class OptionSet : Mono.Options.OptionSet
    {
        public new OptionSet Add(string prototype, Action<string> action)
        {
            base.Add(prototype, action);
            return this;
        }

        public new OptionSet Add<T>(string prototype, Action<T> action)
        {
            base.Add(prototype, action);
            return this;
        }
    }
}
