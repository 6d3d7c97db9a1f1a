using VELNENEX.Core;

namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// A report grid cell showing one stored object.
    /// </summary>
    public class Cell
    {
        public ObjectID Object;

        public Cell(ObjectID obj)
        {
            Object = obj;
        }
    }
}
