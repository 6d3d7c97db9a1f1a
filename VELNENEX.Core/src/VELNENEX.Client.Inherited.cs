/*
 * Declares option object types. The base Option carries the MenuText and Dialog fields, and four
 * subclasses each add one typed field: Checked as bool, and Value as float, ObjectID or int.
 * OptionIntUpDown adds no field of its own. Every class holds its class ID both as a string and as
 * an ObjectID, and every field has a Guid field ID, a static ComplexField slot and a lazily
 * created property wrapper. Public typed properties read and write the wrapper's Value. The
 * _Initialize overrides only call the base.
 */
namespace VELNENEX.Core
{
    using System;
    
    
    public class Option : VELNENEX.Core.Object
    {
        
        /// <summary>
        /// The string and the ObjectID below carry the same value and must stay identical if either
        /// one changes.
        /// </summary>
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000260";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000260");
        
        /// <summary>
        /// Nothing in this class assigns the static field slot. It is set from outside through the
        /// _field_MenuText setter and is shared by every instance.
        /// </summary>
        internal static VELNENEX.Core.ComplexField _m_field_MenuText;
        
        /// <summary>
        /// This is the ID handed to _CreateProperty when the MenuText wrapper is first needed.
        /// </summary>
        public static readonly Guid _fieldID_MenuText = System.Guid.Parse("eaccd734-8ee1-4b06-9100-22c4d6b5505b");
        
        private VELNENEX.Core.IValueProperty<string> _m_prop_MenuText;
        
        internal static VELNENEX.Core.ComplexField _m_field_Dialog;
        
        public static readonly Guid _fieldID_Dialog = System.Guid.Parse("ebd298fc-5196-4acc-984a-75690ad66e7b");
        
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Dialog;
        
        public Option(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static VELNENEX.Core.ComplexField _field_MenuText
        {
            get
            {
                return _m_field_MenuText;
            }
            set
            {
                _m_field_MenuText = value;
            }
        }
        
        /// <summary>
        /// The first get passes the backing field by ref to _CreateProperty, and later gets reuse
        /// it. A wrapper assigned through the setter is kept and never recreated.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<string> _prop_MenuText
        {
            get
            {
                if (_m_prop_MenuText == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_MenuText, ref _m_prop_MenuText);
                }
                return _m_prop_MenuText;
            }
            set
            {
                _m_prop_MenuText = value;
            }
        }
        
        /// <summary>
        /// Every read and write goes through _prop_MenuText, so the first access creates the
        /// wrapper.
        /// </summary>
        public string MenuText
        {
            get
            {
                return this._prop_MenuText.Value;
            }
            set
            {
                this._prop_MenuText.Value = value;
            }
        }

        public static VELNENEX.Core.ComplexField _field_Dialog
        {
            get
            {
                return _m_field_Dialog;
            }
            set
            {
                _m_field_Dialog = value;
            }
        }
        
        /// <summary>
        /// This follows the same lazy creation as _prop_MenuText, keyed by _fieldID_Dialog, with an
        /// ObjectID-typed wrapper.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Dialog
        {
            get
            {
                if (_m_prop_Dialog == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Dialog, ref _m_prop_Dialog);
                }
                return _m_prop_Dialog;
            }
            set
            {
                _m_prop_Dialog = value;
            }
        }
        
        public VELNENEX.Core.ObjectID Dialog
        {
            get
            {
                return this._prop_Dialog.Value;
            }
            set
            {
                this._prop_Dialog.Value = value;
            }
        }
    }
    
    /// <summary>
    /// OptionBool inherits MenuText and Dialog and adds the Checked field.
    /// </summary>
    public class OptionBool : Option
    {
        
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000261";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000261");
        
        /// <summary>
        /// The static slot belongs to OptionBool alone and is set only through _field_Checked.
        /// </summary>
        internal static VELNENEX.Core.ComplexField _m_field_Checked;
        
        public static readonly Guid _fieldID_Checked = System.Guid.Parse("f905ff44-ccff-49ff-99ea-887f6f1e9794");
        
        private VELNENEX.Core.IValueProperty<bool> _m_prop_Checked;
        
        public OptionBool(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static VELNENEX.Core.ComplexField _field_Checked
        {
            get
            {
                return _m_field_Checked;
            }
            set
            {
                _m_field_Checked = value;
            }
        }
        
        /// <summary>
        /// The wrapper is created on the first get from _fieldID_Checked and cached in
        /// _m_prop_Checked.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_Checked
        {
            get
            {
                if (_m_prop_Checked == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_Checked, ref _m_prop_Checked);
                }
                return _m_prop_Checked;
            }
            set
            {
                _m_prop_Checked = value;
            }
        }
        
        public bool Checked
        {
            get
            {
                return this._prop_Checked.Value;
            }
            set
            {
                this._prop_Checked.Value = value;
            }
        }
    }
    
    /// <summary>
    /// OptionFloat adds a float Value field. Its static slot and field ID are separate from the
    /// Value members of the other subclasses.
    /// </summary>
    public class OptionFloat : Option
    {
        
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000266";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000266");
        
        internal static VELNENEX.Core.ComplexField _m_field_Value;
        
        public static readonly Guid _fieldID_Value = System.Guid.Parse("044cd6a9-e3db-4576-bac9-fb4bab2cfca0");
        
        private VELNENEX.Core.IValueProperty<float> _m_prop_Value;
        
        public OptionFloat(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static VELNENEX.Core.ComplexField _field_Value
        {
            get
            {
                return _m_field_Value;
            }
            set
            {
                _m_field_Value = value;
            }
        }
        
        /// <summary>
        /// The float wrapper is created on first access with _fieldID_Value and is replaceable
        /// through the setter.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Value
        {
            get
            {
                if (_m_prop_Value == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Value, ref _m_prop_Value);
                }
                return _m_prop_Value;
            }
            set
            {
                _m_prop_Value = value;
            }
        }
        
        public float Value
        {
            get
            {
                return this._prop_Value.Value;
            }
            set
            {
                this._prop_Value.Value = value;
            }
        }
    }
    
    /// <summary>
    /// OptionID adds a Value field that holds an ObjectID, under its own field ID.
    /// </summary>
    public class OptionID : Option
    {
        
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000262";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000262");
        
        internal static VELNENEX.Core.ComplexField _m_field_Value;
        
        public static readonly Guid _fieldID_Value = System.Guid.Parse("0f7f876c-3c96-48c3-9a29-f66e52d77dca");
        
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Value;
        
        public OptionID(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static VELNENEX.Core.ComplexField _field_Value
        {
            get
            {
                return _m_field_Value;
            }
            set
            {
                _m_field_Value = value;
            }
        }
        
        /// <summary>
        /// This follows the same lazy creation as the other Value wrappers, typed to ObjectID.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Value
        {
            get
            {
                if (_m_prop_Value == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Value, ref _m_prop_Value);
                }
                return _m_prop_Value;
            }
            set
            {
                _m_prop_Value = value;
            }
        }
        
        public VELNENEX.Core.ObjectID Value
        {
            get
            {
                return this._prop_Value.Value;
            }
            set
            {
                this._prop_Value.Value = value;
            }
        }
    }
    
    /// <summary>
    /// OptionInt32 adds an int Value field. OptionIntUpDown inherits it.
    /// </summary>
    public class OptionInt32 : Option
    {
        
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000264";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000264");
        
        internal static VELNENEX.Core.ComplexField _m_field_Value;
        
        public static readonly Guid _fieldID_Value = System.Guid.Parse("3075b978-ad0e-411c-aed0-5c22774c9076");
        
        private VELNENEX.Core.IValueProperty<int> _m_prop_Value;
        
        public OptionInt32(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static VELNENEX.Core.ComplexField _field_Value
        {
            get
            {
                return _m_field_Value;
            }
            set
            {
                _m_field_Value = value;
            }
        }
        
        /// <summary>
        /// The int wrapper is created on first access with _fieldID_Value and is shared with
        /// OptionIntUpDown instances through inheritance.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<int> _prop_Value
        {
            get
            {
                if (_m_prop_Value == null)
                {
                    this._CreateProperty<VELNENEX.Core.IValueProperty<int>>(_fieldID_Value, ref _m_prop_Value);
                }
                return _m_prop_Value;
            }
            set
            {
                _m_prop_Value = value;
            }
        }
        
        public int Value
        {
            get
            {
                return this._prop_Value.Value;
            }
            set
            {
                this._prop_Value.Value = value;
            }
        }
    }
    
    /// <summary>
    /// OptionIntUpDown adds no field and reuses OptionInt32's Value. Its _ClassID and
    /// _ClassIDString hide OptionInt32's members of the same name, while OptionInt32._ClassID still
    /// gives the parent's ID.
    /// </summary>
    public class OptionIntUpDown : OptionInt32
    {
        
        public const string _ClassIDString = "0ac0ac0a-c0ac-0bec-0002-000000000265";
        
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("0ac0ac0a-c0ac-0bec-0002-000000000265");
        
        public OptionIntUpDown(VELNENEX.Core.IComplexProperty parent) : 
                base(parent)
        {
        }
        
        /// <summary>
        /// This only calls the base, so initialization matches OptionInt32.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }
    }
}
