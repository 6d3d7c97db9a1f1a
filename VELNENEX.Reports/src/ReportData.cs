/*
 * Declares the ReportData report object with one ObjectID property, Data. Its property object is
 * created through _CreateProperty on first access, cached, and then read and written through its
 * Value.
 */
using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Report element that shows a stored object; Data is the measurement or command it evaluates.
    /// </summary>
    public class ReportData : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "3d809f98-d62c-4dad-a801-e4eedca18f9a";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public ReportData(IComplexProperty parent) : base(parent)
        {
        }

        public static readonly Guid _fieldID_Data = new Guid("656736d7-b2d1-4e5e-933c-0234cea417fc");
        private IValueProperty<ObjectID> _m_prop_Data;
        public virtual IValueProperty<ObjectID> _prop_Data
        {
            get
            {
                // Null until the first get; after that the cached object is returned, or the one
                // assigned through the setter.
                if (_m_prop_Data == null)
                    _CreateProperty(_fieldID_Data, ref _m_prop_Data);
                return _m_prop_Data;
            }
            set { _m_prop_Data = value; }
        }
        public ObjectID Data
        {
            // Reading Data goes through _prop_Data, so it also triggers the lazy creation.
            get { return _prop_Data.Value; }
            set { _prop_Data.Value = value; }
        }
    }
}
