/*
 * Defines an object of the VELNENEX.Core model that holds a working point's current, voltage,
 * luminous flux, ratio and watt values plus a Control reference. Each value sits in a value
 * property made on first access: the _prop_ getter passes that value's field GUID to
 * _CreateProperty and caches the result, and the plain property reads and writes its Value.
 * _Initialize runs the base initialization first and then sets Control.
 */
using System;
using VELNENEX.Core;

using TORDAVAN.UserClient.Datatypes;

namespace TORDAVAN.UserClient.Data
{
	/// <summary>
	/// Working Point
	/// </summary>
	public class WorkingPoint : VELNENEX.Core.Object
	{
		/// <summary>
		/// The parent is handed to the base object unchanged.
		/// </summary>
		public WorkingPoint( IComplexProperty parent ) : base( parent ) { }
		#region " Initialize "

		public override void _Initialize()
		{
			base._Initialize();
			// Runs after base initialization; setting Control here goes through _prop_Control, so
			// that value property is created during initialization.
			Control = SwitchCurrentVoltage.sllVoltage;
		}

		#endregion // Initialize

		#region " Data "

		// object ID
		public static readonly ObjectID _ClassID = new ObjectID( "0e1b7fab-21c4-4f52-8cd7-31eb237dd10a" );
		#region " prop_Current "

		/// <summary>
		/// Key that _CreateProperty receives for Current; each value has its own key.
		/// </summary>
		public static readonly System.Guid _fieldID_Current = new System.Guid( "fd357f9b-f741-4e43-93ba-a7944ff09f03" );
		private VELNENEX.Core.IValueProperty<float> _m_prop_Current;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Current
		{
			get
			{
				// Created once; later reads return the cached property.
				if ( _m_prop_Current == null )
				{
					_CreateProperty( _fieldID_Current, ref _m_prop_Current );
				}
				return _m_prop_Current;
			}
			// Assigning replaces the cached property, and assigning null makes the next read
			// create it again.
			set => _m_prop_Current = value;
		}

		/// <summary>
		/// Reading or writing Current creates its value property on first use.
		/// </summary>
		public float Current { get => _prop_Current.Value; set => _prop_Current.Value = value; }

		#endregion // prop_Current

		#region " prop_Voltage "

		public static readonly System.Guid _fieldID_Voltage = new System.Guid( "143ad273-cbf8-4fdf-9b72-c0635d98af72" );
		private VELNENEX.Core.IValueProperty<float> _m_prop_Voltage;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Voltage
		{
			get
			{
				if ( _m_prop_Voltage == null )
				{
					_CreateProperty( _fieldID_Voltage, ref _m_prop_Voltage );
				}
				return _m_prop_Voltage;
			}
			set => _m_prop_Voltage = value;
		}

		public float Voltage { get => _prop_Voltage.Value; set => _prop_Voltage.Value = value; }

		#endregion // prop_Voltage

		#region " prop_Control "

		/// <summary>
		/// Key for Control, the only value that holds an ObjectID rather than a float.
		/// </summary>
		public static readonly System.Guid _fieldID_Control = new System.Guid( "383dc699-c843-4e0b-96ec-6b9241b1c177" );
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Control;
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Control
		{
			get
			{
				if ( _m_prop_Control == null )
				{
					_CreateProperty( _fieldID_Control, ref _m_prop_Control );
				}
				return _m_prop_Control;
			}
			set => _m_prop_Control = value;
		}

		/// <summary>
		/// Starts as SwitchCurrentVoltage.sllVoltage after _Initialize.
		/// </summary>
		public VELNENEX.Core.ObjectID Control { get => _prop_Control.Value; set => _prop_Control.Value = value; }

		#endregion // prop_Control

		#region " prop_LuminousFlux "

		public static readonly System.Guid _fieldID_LuminousFlux = new System.Guid( "2b8c8f66-5149-43b6-bacd-bda6bae509a9" );
		private VELNENEX.Core.IValueProperty<float> _m_prop_LuminousFlux;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_LuminousFlux
		{
			get
			{
				if ( _m_prop_LuminousFlux == null )
				{
					_CreateProperty( _fieldID_LuminousFlux, ref _m_prop_LuminousFlux );
				}
				return _m_prop_LuminousFlux;
			}
			set => _m_prop_LuminousFlux = value;
		}

		public float LuminousFlux { get => _prop_LuminousFlux.Value; set => _prop_LuminousFlux.Value = value; }

		#endregion // prop_LuminousFlux

		#region " prop_Ratio "

		/// <summary>
		/// Key for Ratio, created lazily like the other values.
		/// </summary>
		public static readonly System.Guid _fieldID_Ratio = new System.Guid( "24d7c839-9ed0-40f9-9fe1-bd28731233ea" );
		private VELNENEX.Core.IValueProperty<float> _m_prop_Ratio;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Ratio
		{
			get
			{
				if ( _m_prop_Ratio == null )
				{
					_CreateProperty( _fieldID_Ratio, ref _m_prop_Ratio );
				}
				return _m_prop_Ratio;
			}
			set => _m_prop_Ratio = value;
		}

		public float Ratio { get => _prop_Ratio.Value; set => _prop_Ratio.Value = value; }

		#endregion // prop_Ratio

		#region " prop_Watt "

		public static readonly System.Guid _fieldID_Watt = new System.Guid( "2e241a32-ee88-4cbe-b95e-6c2c06969695" );
		private VELNENEX.Core.IValueProperty<float> _m_prop_Watt;
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Watt
		{
			get
			{
				if ( _m_prop_Watt == null )
				{
					_CreateProperty( _fieldID_Watt, ref _m_prop_Watt );
				}
				return _m_prop_Watt;
			}
			set => _m_prop_Watt = value;
		}

		/// <summary>
		/// Watt follows the same lazy pattern: the first read or write creates its value property.
		/// </summary>
		public float Watt { get => _prop_Watt.Value; set => _prop_Watt.Value = value; }

		#endregion // prop_Watt

		#endregion // Data
	}
}
