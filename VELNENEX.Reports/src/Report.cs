using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Group that lays its elements out as a report body; Summary shows one summary line for all of them.
    /// </summary>
    public class Report : Group
    {
        public const string _ClassIDString = "6914a0fb-ac06-4d6a-9347-339bde465906";
        public static readonly new ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Report(IComplexProperty parent) : base(parent)
        {
        }

        public static readonly Guid _fieldID_Summary = new Guid("c79d0d42-1b82-4887-8043-b4170800f7ad");
        private IValueProperty<bool> _m_prop_Summary;
        public virtual IValueProperty<bool> _prop_Summary
        {
            get
            {
                if (_m_prop_Summary == null)
                    _CreateProperty(_fieldID_Summary, ref _m_prop_Summary);
                return _m_prop_Summary;
            }
            set { _m_prop_Summary = value; }
        }
        public bool Summary
        {
            get { return _prop_Summary.Value; }
            set { _prop_Summary.Value = value; }
        }
    }
}
