using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Column of a report table; its fields (caption, width, expression ...) are read by name through the indexer.
    /// </summary>
    public class TableHeaderColumn : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "719cf817-86c1-4fd2-a95b-a35df96ea031";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public TableHeaderColumn(IComplexProperty parent) : base(parent)
        {
        }
    }
}
