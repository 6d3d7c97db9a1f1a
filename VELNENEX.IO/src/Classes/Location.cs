/*
 * Stored object class that adds one string field, Country. Name comes from the base object, and
 * Country's property is created on first access.
 */
namespace VELNENEX.IO.Classes
{
    using System;
    using VELNENEX.Core;

    /// <summary>
    /// Persistent record of a laboratory site; measurements copy its Name and Country.
    /// </summary>
    public class Location : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3a04";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// This Guid keys the Country field when the property is created.
        /// </summary>
        public static readonly Guid _fieldID_Country = new Guid("5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3b02");

        private IValueProperty<string> _m_prop_Country;

        public Location(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<string> _prop_Country
        {
            get
            {
                // The wrapper is made once through _CreateProperty with the field ID and cached.
                // Assigning through the setter bypasses that creation.
                if (_m_prop_Country == null)
                    _CreateProperty(_fieldID_Country, ref _m_prop_Country);
                return _m_prop_Country;
            }
            set { _m_prop_Country = value; }
        }

        public string Country
        {
            // Country reads and writes go through the lazily created property.
            get { return _prop_Country.Value; }
            set { _prop_Country.Value = value; }
        }
    }
}
