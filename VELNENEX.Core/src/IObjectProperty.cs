namespace VELNENEX.Core
{
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Types;
	using System;
	using Tools.General;

    /// <summary>
    /// Property representing a whole stored object, including its header and body load state and
    /// its access checks.
    /// </summary>
    public interface IObjectProperty : IComplexProperty
    {
        int EnumValue { get; }

        bool IsInitializing { get; }

        /// <summary>
        /// JustCreated and Modified track local state that has not yet been written back to the
        /// store.
        /// </summary>
        bool JustCreated { get; set; }

        bool Modified { get; set; }

        bool ForceModified { get; set; }

        /// <summary>
        /// Header and body are loaded separately, so an object may be present with its header only.
        /// </summary>
        bool HeaderPresent { get; set; }

        bool BodyPresent { get; set; }

        bool HeaderLoading { get; set; }

        bool BodyLoading { get; set; }
        
        event Object.AccessChangedEventHandler _AccessChanged;

        void ObjectIsNowAvailable();

        bool IsReadable();

        /// <summary>
        /// Overloads that take an explicit rights set check against those rights rather than the
        /// current ones.
        /// </summary>
        bool IsReadable(BitSet<int> rights);

        bool IsWriteable();

        bool IsWriteable(BitSet<int> rights);

        GroupInfo GroupLeaderData { get; set; }
        /// <summary>
        /// Raw serialized form of the object.
        /// </summary>
        byte[] SerializedData { get; set; }
    }
}
