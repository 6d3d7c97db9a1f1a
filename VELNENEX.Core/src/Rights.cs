using System;
using Tools.General;

namespace VELNENEX.Core
{
	/// <summary>
	/// List of identifiers (users, tools, World) whose access a user holds. _Allowed is the bit set
	/// of their enumeration numbers that is tested against the Read/Write sets of an ACL.
	/// </summary>
	public class Rights : Object
	{
		public static readonly ObjectID _ClassID = Standard.RightsClassID;

		private bool _EventHandlerEnabled ;
		private BitSet<int> _m_Allowed;

		public delegate void ChangedEventHandler(Rights sender) ;

		public Rights(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary> bit set of the enumeration numbers of all objects listed in the container </summary>
		public static BitSet<int> _CreateBitSet(IRepository rep, IContainerValueProperty<ObjectID> prop)
		{
			BitSet<int> result = new BitSet<int>(0);
			if (prop != null)
			{
				foreach (ObjectID id in prop)
				{
					IObjectProperty obj = rep.tryGetObject(id);
					if (obj != null)
						result[obj.EnumValue] = true;
				}
			}
			return result;
		}

		private void EnableEventHandler()
		{
			if (!_EventHandlerEnabled)
			{
				_EventHandlerEnabled = true;
				_prop_Allowed.ValueAdded += _prop_Allowed_ValueAdded ;
				_prop_Allowed.ValueRemoved += _prop_Allowed_ValueRemoved ;
			}
		}

		private event ChangedEventHandler m_Changed;

		public event ChangedEventHandler Changed
		{
			add
			{
				m_Changed += value;
				// Subscribing to Changed builds the bit set, which also starts tracking the
				// Allowed container.
				BitSet<int> allowed = _Allowed;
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

		private void _prop_Allowed_ValueAdded(object sender, ValueAddedEventArgs e)
		{
			IObjectProperty obj = _Repository.tryGetObject(_prop_Allowed[e.NewIndex]);
			if (obj != null)
			{
				_m_Allowed[obj.EnumValue] = true ;
				DoChangedEvent() ;
			}
		}

		private void _prop_Allowed_ValueRemoved(object sender, ValueRemovedEventArgs e)
		{
			ObjectID objID = (ObjectID)e.RemovedValue ;
			IObjectProperty obj = _Repository.tryGetObject(objID);
			if (obj != null)
			{
				_m_Allowed[obj.EnumValue] = false ;
				DoChangedEvent() ;
			}
		}

		public BitSet<int> _Allowed
		{
			get
			{
				if (_m_Allowed.Length == 0)
				{
					_m_Allowed = _CreateBitSet(_Repository.BaseRepository, _prop_Allowed);
					EnableEventHandler();
				}
				return _m_Allowed;
			}
		}

		internal static ComplexField _m_field_Allowed = null;
		public static ComplexField _field_Allowed
		{
			get { return _m_field_Allowed; }
			set { _m_field_Allowed = value; }
		}

		public static readonly Guid _fieldID_Allowed = new Guid("0AC0AC0A-C0AC-0BEC-0251-000000000001");
		private IContainerValueProperty<ObjectID> _m_prop_Allowed = null;

		public virtual IContainerValueProperty<ObjectID> _prop_Allowed
		{
			get { if (_m_prop_Allowed == null) _CreateProperty(_fieldID_Allowed, ref _m_prop_Allowed); return _m_prop_Allowed; }
			internal set { _m_prop_Allowed = value; }
		}

		public IContainerValueProperty<ObjectID> Allowed
		{
			get { return _prop_Allowed; }
		}
	}
}
