/*
 * Holds the options for one deserialization pass: a format version, and whether value-change
 * notifications and modification pushes are wanted.
 */
using System;
using VELNENEX.Core.Types.Common;
using System.Runtime.CompilerServices;

namespace VELNENEX.Core
{
    public class DeserializationContext : IDeserializationContext
    {
        public DeserializationContext (int version, Boolean notifyValueChanged, Boolean pushModification)
        {
            Version = version;
            NotifyValueChanged = notifyValueChanged;
            PushModification = pushModification;
            // Silent is true only when both flags are false. The shorter constructors pass false
            // for both, so they are always silent, and the parameterless one uses version 3.
            Silent = !NotifyValueChanged && !PushModification;
        }

        public DeserializationContext (int version) : this (version, false, false)
        {
        }

        public DeserializationContext () : this (3, false, false)
        {
        }

        public int Version { get; internal set; }
        
        public Boolean NotifyValueChanged { get; private set; }

        public Boolean PushModification { get; private set; }

        public Boolean Silent { get; private set; }
    }
}
