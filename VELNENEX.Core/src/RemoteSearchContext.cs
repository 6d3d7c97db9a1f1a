using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class RemoteSearchContext : SearchContext
    {
        public RemoteSearchContext(IRepository repository, ObjectID searchObjectContextID, int maxCount)
            : base(repository, searchObjectContextID, maxCount)
        {
        }

        public ObjectID SearchNext()
        {
            return ObjectID.Null;
        }
    }
}
