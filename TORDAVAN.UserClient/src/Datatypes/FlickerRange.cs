/*
 * Stores an integer range Index through a lazily created value property and renders it as text,
 * treating large indices as automatic ranging. RangeAuto is the fixed ObjectID for that choice.
 */
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerRange : Singleton
    {
        public const string _ClassIDString = "d9e782d9-543f-4d6c-8c9c-79afe710c9a5";

        public FlickerRange(IComplexProperty parent) : base(parent)
        {
        }

        private IValueProperty<int> _m_prop_Index;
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
        
        /// <summary>
        /// Any Index of 100 or more prints as "auto"; smaller values, negatives included, print as
        /// the number. So 99 gives "99", while 100 or 250 give "auto". Reading Index here creates
        /// the property if it does not exist yet.
        /// </summary>
        public override string ToString()
        {
            if (Index >= 100)
            {
                return "auto";
            }
            return Index.ToString();
        }
        
        // Enums
        
        public static readonly ObjectID _ClassID = new ObjectID("d9e782d9-543f-4d6c-8c9c-79afe710c9a5");
        public static readonly ObjectID RangeAuto = new ObjectID("a7e6a9ff-f5e6-4d79-82d8-667603663ed3"); // auto

        public static readonly Guid _fieldID_Index = new Guid("92413a67-4d4b-4b62-b401-0d4e9c10a1a3");
    }
}
