/*
 * Turns a container of object IDs into the objects they name, looking each ID up in the
 * container's own repository.
 */
using VELNENEX.Core;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace TORDAVAN.UserClient.Commands
{
    public static class IContainerValueExtensions
    {

        public static List<Object> GetObjects(this IContainerValueProperty<ObjectID> idContainer)
        {
            List<Object> result = new List<Object>();
            IRepository rep = idContainer._Repository;
            foreach (ObjectID id in idContainer)
            {
                // An ID with no entry gives null and is skipped, so the returned list can be
                // shorter than the container.
                Object obj = rep.TryGetObject(id)?.ObjectValue;
                if (obj != null)
                {
                    result.Add(obj);
                }
            }
            return result;
        }
    }
}
