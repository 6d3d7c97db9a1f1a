/*
 * A stored object that holds a list of object IDs, an Append flag and a list of complex fields,
 * each reached through a property wrapper that is created on first access from its field GUID.
 * _ContainsID searches the ID list. _Clear empties the list unless Append is set, while _DoClear
 * always empties it and switches Append off, so append mode holds only until the next _DoClear.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using log4net;


namespace VELNENEX.Core
{
    public class Clipboard : Object, IGroupBarrier
    {
        /// <summary>
        /// Public and static, which is what the ClassIDs scan reads to register this class under
        /// this ID.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("0ac0ac0a-c0ac-0bec-0001-000000000205");

        /// <summary>
        /// A plain in-memory list, not one of the field properties below; each instance starts with
        /// an empty one.
        /// </summary>
        public List<IPropertyBase> CopyComplexValues;

		#region Constructors

		
		/// <summary>
		/// Helper Constructor for CreateInstance
		/// </summary>
		public Clipboard( IComplexProperty parent )
			:base(parent)
		{
    		CopyComplexValues = new List<IPropertyBase>();
		}

		/// <summary>
		/// _Initialize
		/// </summary>
		public override void _Initialize()
		{
			base._Initialize();
		}

		#endregion
		
		#region Additional functions
		public bool _ContainsID( ObjectID objID )
		{
			bool ret = false;
			// Linear search that stops at the first equal ID; an empty list gives false.
			foreach( IValueProperty<ObjectID> objIDProp in Objects.Value )
			{
				if( objIDProp.Value.Equals( objID ) )
				{ 
					ret=true;
					break;
                }
			}
			return ret;
		}

		public void _Clear()
		{
			// With Append set nothing is removed and Append stays set.
			if( !Append )
			{
				_DoClear();
			}
		}
		public void _DoClear()
		{
			int iCLen = Objects.Count;
			// Removes from the last index down, so the indexes still to be removed never shift;
			// three items go at 2, then 1, then 0.
			while( 0 < iCLen )
			{
				iCLen--;
				Objects.Remove(iCLen);
			}
            
			// Switching Append off makes the next _Clear empty the list again.
			if( Append )
			{ 
				Append = false;
			}
		}

		#endregion

		#region Field Element API

			// Field Utilities 
			// Field Append
			public static ComplexField _field_Append
			{
				get { return _m_field_Append; }
				set { _m_field_Append = value; }
			}

			internal static ComplexField _m_field_Append;

			// access to property wrapper

			public virtual IValueProperty<bool> _prop_Append
			{
				get
				{
					// On first read, _CreateProperty fills the field through ref for this field
					// GUID; later reads reuse it, and the setter can replace it.
					if( _m_prop_Append == null )
						this._CreateProperty( _fieldID_Append, ref _m_prop_Append );
					
					return _m_prop_Append;
				}
				set
				{
					_m_prop_Append = value;
				}
			}

			private IValueProperty<bool> _m_prop_Append;
		
			public bool Append
			{
				get
				{
					return _prop_Append.Value;
				}
				set
				{
					_prop_Append.Value = value;
				}
			}
			
			public static readonly System.Guid _fieldID_Append = new System.Guid( "0ac0ac0a-c0ac-f1ed-0205-000000000002" );
        // Field Utilities for Field Objects
			// Field Objects
			public static ComplexField _field_Objects
			{
				get { return _m_field_Objects; }
				set { _m_field_Objects = value; }
			}

			internal static ComplexField _m_field_Objects;

			// access to property wrapper

			public virtual IContainerValueProperty<ObjectID> _prop_Objects
			{
				get
				{
					if( _m_prop_Objects == null )
						this._CreateProperty( _fieldID_Objects, ref _m_prop_Objects );
					
					return _m_prop_Objects;
				}
				set
				{
					_m_prop_Objects = value;
				}
			}

			private IContainerValueProperty<ObjectID> _m_prop_Objects;
		
			public IContainerValueProperty<ObjectID> Objects
			{
				get
				{
					return _prop_Objects;
				}
				set
				{
					_prop_Objects = value;
				}
			}
			
			public static readonly System.Guid _fieldID_Objects = new System.Guid( "0ac0ac0a-c0ac-f1ed-0205-000000000001" );
        // Field Utilities for Field CmplxFields
			// Field CmplxFields
			public static ComplexField _field_CmplxFields
			{
				get { return _m_field_CmplxFields; }
				set { _m_field_CmplxFields = value; }
			}

			internal static ComplexField _m_field_CmplxFields;

			// access to property wrapper

			public virtual IContainerValueProperty<ComplexField> _prop_CmplxFields
			{
				get
				{
					if( _m_prop_CmplxFields == null )
						this._CreateProperty( _fieldID_CmplxFields, ref _m_prop_CmplxFields );
					
					return _m_prop_CmplxFields;
				}
				set
				{
					_m_prop_CmplxFields = value;
				}
			}

			private IContainerValueProperty<ComplexField> _m_prop_CmplxFields;
		
			public IContainerValueProperty<ComplexField> CmplxFields
			{
				get
				{
					return _prop_CmplxFields;
				}
				set
				{
					_prop_CmplxFields = value;
				}
			}
			
			public static readonly System.Guid _fieldID_CmplxFields = new System.Guid( "1dd91cab-d271-4e5e-8a00-81b05745c8f9" );
    
    #endregion
	}
}
