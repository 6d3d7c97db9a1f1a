/*
 * Holds a pair of object references, Key and Value. Each is stored as an ObjectID property that is
 * created from its field ID on first access.
 */
using System;
using System.Xml.Serialization;

namespace VELNENEX.Core.Types
{
	public class KeyValue : ComplexValue
	{
        public const string _ClassIDString = @"eb69185a-b466-48c4-a619-2b627cfc89e5";
        public static readonly ObjectID _ClassID = new ObjectID(@"eb69185a-b466-48c4-a619-2b627cfc89e5");

        public static readonly Guid _fieldID_Key = new Guid(@"eecdf2ff-b691-4568-96e4-b9460cbd27e5");
        public static readonly Guid _fieldID_Value = new Guid(@"9004b411-61b2-42ba-b2b2-1d8582eb307b");
        
#pragma warning disable 0109
        IValueProperty<ObjectID> _m_prop_Key = default(IValueProperty<ObjectID>);
        IValueProperty<ObjectID> _m_prop_Value = default(IValueProperty<ObjectID>);
#pragma warning restore 0109
        
        public KeyValue(IComplexProperty parent) : base(parent) { }

        public override void _Initialize()
        {
            base._Initialize();
        }

        /// <summary>
        /// The getter calls _CreateProperty only while no property is cached. The setter replaces
        /// the cached property, so later reads of Key go through the new one.
        /// </summary>
        public virtual  IValueProperty<ObjectID> _prop_Key 
        {
            get {
                if(_m_prop_Key == null) this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Key, ref _m_prop_Key);
                return _m_prop_Key;
            }
			set {
			    _m_prop_Key = value;
			}
        }
	    public ObjectID Key 
        {
	        get { 
				return _prop_Key.Value;
            }
            set {
				_prop_Key.Value = value;
            }
	    }
        /// <summary>
        /// Works like _prop_Key, backed by the Value field ID.
        /// </summary>
        public virtual  IValueProperty<ObjectID> _prop_Value 
        {
            get {
                if(_m_prop_Value == null) this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_Value, ref _m_prop_Value);
                return _m_prop_Value;
            }
			set {
			    _m_prop_Value = value;
			}
        }
	    public ObjectID Value 
        {
	        get { 
				return _prop_Value.Value;
            }
            set {
				_prop_Value.Value = value;
            }
	    }

	}
}
