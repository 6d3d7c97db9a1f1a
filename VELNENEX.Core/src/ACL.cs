/*
 * Keeps an access list as two containers of object IDs, Read and Write, and mirrors each one as a
 * bit set indexed by the EnumValue of each referenced object. The bit sets are built lazily from
 * the base repository on first access. That build also sets the bit of the root Tool's _Bypass
 * object and attaches handlers to the containers' add and remove events. From then on, each add or
 * remove of an ID the repository can resolve sets or clears one bit and raises Changed, so the
 * cached sets stay in step with the containers.
 */
using System;
using log4net;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.Exceptions.Container;
using VELNENEX.Core.ObjectAccess;
using VELNENEX.Core.PropertyTypeEvents;
using Tools.General;

namespace VELNENEX.Core
{
    /**************************************************************************
	 * This is  ACL class
	 *************************************************************************/
	public class ACL : Object
	{
		public const string 
			_ClassIDString = "0AC0AC0A-C0AC-0BEC-0002-000000000250" ;

		public static readonly ObjectID 
			_ClassID	= new ObjectID(_ClassIDString);

		///Access Class Specifier-IDs
		public static readonly ObjectID
			_ClassID_R = new ObjectID("8A3B7665-87A9-4028-BAF1-4BD7E020307F"),
			_ClassID_R_World_R = new ObjectID("CF6AA5B7-F890-48D5-904F-88EF8DF43C59"),
			_ClassID_RW = new ObjectID("C7BCE412-D327-4742-B7B5-D524811574E1"),
			_ClassID_RW_World_R = new ObjectID("54B819A4-4663-4A3D-8678-DCCA87C66219");

		/// <summary>
		/// Guards EnableEventHandler so the four container handlers are attached once; attaching
		/// them again would run each handler twice per edit and raise Changed twice.
		/// </summary>
		private bool _EventHandlerEnabled ;
		/// <summary>
		/// Cached read bits, one per EnumValue of an object listed in Read; _Read rebuilds it
		/// whenever its Length is zero.
		/// </summary>
		private BitSet<int> _m_Read;
		private BitSet<int> _m_Write ;


		public delegate void ChangedEventHandler(ACL sender) ;

		public ACL(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public override void _InitPhase2()
		{
			base._InitPhase2();
		}

		private void EnableEventHandler()
		{
			if (!_EventHandlerEnabled)
			{
				_EventHandlerEnabled = true;
				_prop_Read.ValueAdded += _prop_Read_ValueAdded ;
				_prop_Read.ValueRemoved += _prop_Read_ValueRemoved ;
				_prop_Write.ValueAdded += _prop_Write_ValueAdded ;
				_prop_Write.ValueRemoved += _prop_Write_ValueRemoved ;
			}
		}

		/// <summary>
		/// Backing delegate for Changed, raised through DoChangedEvent; the explicit accessors
		/// below exist so that adding a handler can trigger the bit set build.
		/// </summary>
		private event ChangedEventHandler m_Changed;

		public event ChangedEventHandler Changed
		{
			add
			{
				m_Changed += value;
				// Subscribing to Changed builds both bit sets, which also starts tracking the
				// Read and Write containers.
				BitSet<int> read = _Read, write = _Write;
			}
			remove
			{
				m_Changed -= value ;
			}
		}


		protected void DoChangedEvent()
		{
			if (m_Changed != null)	m_Changed(this) ;
		}


		/// <summary>
		/// The container already holds the new ID, so it is read back at e.NewIndex; an ID the
		/// repository cannot resolve leaves the bits unchanged and raises no event.
		/// </summary>
		private void _prop_Read_ValueAdded(object sender, ValueAddedEventArgs e)
		{
			IObjectProperty obj = _Repository.tryGetObject(_prop_Read[e.NewIndex]);
			if (obj != null)
			{
				_m_Read[obj.EnumValue] = true ;
				DoChangedEvent() ;
			}
		}


		/// <summary>
		/// The removed ID is no longer in the container, so it is taken from the event args
		/// instead.
		/// </summary>
		private void _prop_Read_ValueRemoved(object sender, ValueRemovedEventArgs e)
		{
			ObjectID objID = (ObjectID)e.RemovedValue ;
			IObjectProperty obj = _Repository.tryGetObject(objID);
			if (obj != null)
			{
				_m_Read[obj.EnumValue] = false ;
				DoChangedEvent() ;
			}
		}


		private void _prop_Write_ValueAdded(object sender, ValueAddedEventArgs e)
		{
			IObjectProperty obj = _Repository.tryGetObject(_prop_Write[e.NewIndex]);
			if (obj != null)
			{
				_m_Write[obj.EnumValue] = true ;
				DoChangedEvent() ;
			}
		}


		private void _prop_Write_ValueRemoved(object sender, ValueRemovedEventArgs e)
		{
			ObjectID objID = (ObjectID)e.RemovedValue ;

			IObjectProperty obj = _Repository.tryGetObject(objID);
			if (obj != null)
			{
				_m_Write[obj.EnumValue] = false ;
				DoChangedEvent() ;
			}
		}

		/// <summary>
		/// Builds the read bits on the first call that finds the set empty. Rights._CreateBitSet
		/// fills it from the Read container in the base repository. Then the bit of the root Tool's
		/// _Bypass object is set if both the Tool and that object resolve. Only after that are the
		/// change handlers attached.
		/// </summary>
		public BitSet<int> _Read
        {
			get
            {
				if (_m_Read.Length == 0)
                {
					IRepository rep = _Repository.BaseRepository;
					_m_Read = Rights._CreateBitSet(rep, _prop_Read);
					Tool tool = rep.tryGet<Tool>(rep.Root);
					if (tool != null)
					{
						IObjectProperty bypassObject = rep.tryGetObject(tool._Bypass);
						if (bypassObject != null)	_m_Read[bypassObject.EnumValue] = true ;
					}

					EnableEventHandler();
				}
                return _m_Read;
            }
        }


		/// <summary>
		/// Mirror of _Read for the Write container; either getter attaches all four handlers, so
		/// building one set starts tracking both containers.
		/// </summary>
		public BitSet<int> _Write
        {
			get
            {
				if (_m_Write.Length == 0)
                {
					IRepository rep = _Repository.BaseRepository;
					_m_Write = Rights._CreateBitSet(rep, _prop_Write);
					Tool tool = rep.tryGet<Tool>(rep.Root);
					if (tool != null)
					{
						IObjectProperty bypassObject = rep.tryGetObject(tool._Bypass);
						if (bypassObject != null)	_m_Write[bypassObject.EnumValue] = true ;
					}

					EnableEventHandler();
				}
                return _m_Write;
            }
        }

		// -- MetaDef Read


		internal static ComplexField _m_field_Read = null;
		/// <summary>
		/// Static and settable, so one field definition is shared by all ACL instances.
		/// </summary>
		public static ComplexField _field_Read 
		{
			get { return _m_field_Read; }
			set { _m_field_Read = value; }
		}

		public static readonly Guid _fieldID_Read = new Guid("8250C895-E3E6-488D-B534-12AA9295F9A4");
		/// <summary>
		/// Created on the first access to _prop_Read through _CreateProperty with _fieldID_Read,
		/// then reused.
		/// </summary>
		private IContainerValueProperty<ObjectID> _m_prop_Read = null;

		public virtual IContainerValueProperty<ObjectID> _prop_Read
		{
			get { if (_m_prop_Read == null) _CreateProperty(_fieldID_Read, ref _m_prop_Read); return _m_prop_Read; }
			internal set { _m_prop_Read = value; }
		}

		public IContainerValueProperty<ObjectID> Read
		{
			get
			{
				return _prop_Read;
			}
			internal set
			{
				_prop_Read = value;
			}
		}

		// -- MetaDef Write


		internal static ComplexField _m_field_Write = null;
		public static ComplexField _field_Write 
		{
			get { return _m_field_Write; }
			set { _m_field_Write = value; }
		}

		public static readonly Guid _fieldID_Write = new Guid("CCB9E2BB-6D7D-4169-B8EF-136A6897C0FC");
		private IContainerValueProperty<ObjectID> _m_prop_Write = null;

		public virtual IContainerValueProperty<ObjectID> _prop_Write
		{
			get { if (_m_prop_Write == null) _CreateProperty(_fieldID_Write, ref _m_prop_Write); return _m_prop_Write; }
			internal set { _m_prop_Write = value; }
		}

		public IContainerValueProperty<ObjectID> Write
		{
			get
			{
				return _prop_Write;
			}
			internal set
			{
				_prop_Write = value;
			}
		}


	}
}
