using System.Collections.Generic;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// An object whose report lists further objects: the ones it contains and the ones a report shows for it.
    /// </summary>
    public interface IListOfObjects
    {
        IEnumerable<VELNENEX.Core.Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively);
        IEnumerable<VELNENEX.Core.Object> GetReportObjects(IObjectAccess repository, bool searchRecursively);
    }
}
