/*
 * Wraps a single integer Index, stored as a framework value property, next to fixed ObjectIDs for
 * the short and long data formats. The property object is created lazily on the first read of
 * _prop_Index and is keyed by _fieldID_Index; Index reads and writes through it.
 */
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerDataFormat : Singleton
    {
        public const string _ClassIDString = "e159c337-d86c-4a54-b51d-a58ddbb745bc";

        public FlickerDataFormat(IComplexProperty parent) : base(parent)
        {
        }

        private IValueProperty<int> _m_prop_Index;
        /// <summary>
        /// The backing field is passed by ref to _CreateProperty only while it is null. Assigning
        /// through the setter replaces it and skips that creation.
        /// </summary>
        public virtual IValueProperty<int> _prop_Index
        {
            get
            {
                if(_m_prop_Index == null)
                {
                    _CreateProperty(_fieldID_Index, ref _m_prop_Index);
                }
                return _m_prop_Index;
            }
            set
            {
                _m_prop_Index = value;
            }
        }
        public int Index
        {
            get
            {
                return _prop_Index.Value;
            }
            set
            {
                _prop_Index.Value = value;
            }
        }
        
        // Enums
        
        public static readonly ObjectID _ClassID = new ObjectID("e159c337-d86c-4a54-b51d-a58ddbb745bc");
        public static readonly ObjectID ShortDataFormat = new ObjectID("6794bf3e-1c34-4f2d-a589-24ea373e551c");
        public static readonly ObjectID LongDataFormat = new ObjectID("dc203392-8c51-4473-a10b-13a3e76589ec");

        public static readonly Guid _fieldID_Index = new Guid("92413a67-4d4b-4b62-b401-0d4e9c10a1a3");
    }
}
