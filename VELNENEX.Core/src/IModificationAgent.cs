using log4net;
using VELNENEX.Core.ConnectionConfiguration;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Core.Types.Persistence;
using System;

namespace VELNENEX.Core
{
    /// <summary>
    /// Receiver of modifications, used on both the server and the client side.
    /// </summary>
    public interface IModificationAgent
    {
        /// <summary> meta information to access a ressource </summary>
        bool ClientHasInterest(ObjectID objectID, Guid fieldID);

        /// <summary> server has been asked to update a specific obj property with a modification </summary>
        void PushModification(IRepository repository, VELNENEX.Core.Modification.Modification modification);

        /// <summary> lowest push function that calls the most derived property modification code </summary>
        void ApplyModification(VELNENEX.Core.Modification.Modification modification, Detail detail);
    }
}
