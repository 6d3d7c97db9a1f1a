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

        public static readonly Guid _fieldID_Caption = new Guid("3319526e-e4a6-45c1-b6e2-fea60f3ab61c");
        private IValueProperty<string> _m_prop_Caption;
        public virtual IValueProperty<string> _prop_Caption
        {
            get
            {
                if (_m_prop_Caption == null)
                    _CreateProperty(_fieldID_Caption, ref _m_prop_Caption);
                return _m_prop_Caption;
            }
            set { _m_prop_Caption = value; }
        }
        public string Caption
        {
            get { return _prop_Caption.Value; }
            set { _prop_Caption.Value = value; }
        }
    }
}
