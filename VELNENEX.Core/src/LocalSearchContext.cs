/*
 * Makes the inherited getNext publicly callable as SearchNext; construction passes repository,
 * search context ID and maximum count to SearchContext.
 */
using VELNENEX.Core.Indexing;

namespace VELNENEX.Core
{
    public class LocalSearchContext : SearchContext
    {
        public LocalSearchContext(IRepository repository, ObjectID searchObjectContextID, int maxCount)
            : base(repository, searchObjectContextID, maxCount)
        {
        }

        public ObjectID SearchNext()
        {
            return this.getNext();
        }
    }
}
