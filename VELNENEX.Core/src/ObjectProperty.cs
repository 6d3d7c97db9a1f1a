/*
 * Root property that holds a whole repository object. It stamps the object with its ID, class,
 * dates and status flags, registers itself with the repository, and numbers enumeratable objects
 * from a counter kept on the root complex type. Modified, presence and loading state are bits in
 * the object's _Flags, and changes to the modified bit are reported to the repository. Child
 * changes arrive through PropertyModified, which drops the cached serialized bytes and marks the
 * object modified unless it is still initializing. Pushed modifications get an ObjectDetail and go
 * to the parent, and read and write checks compare a user's rights with the object's ACL.
 */
using System;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using DateTime = System.DateTime;
using Tools.General;

namespace VELNENEX.Core
{
	public class ObjectProperty<TPropertyType>
	: ComplexProperty<TPropertyType, ObjectID>
	, IObjectProperty
	where TPropertyType : Object
	{
		/// <summary>
		/// Sequence number from the root type's EnumCounter, taken only for enumeratable objects
		/// and 0 otherwise; e.g. with the counter at 4 this object gets 4 and the counter moves to
		/// 5.
		/// </summary>
		int								m_EnumValue;
		/// <summary>
		/// Cached serialized form of the object, set to null by PropertyModified on every child
		/// change.
		/// </summary>
		private byte []                 m_SerializedData;
		
		/// <summary>
		/// Builds objects of the StandardRepository only; any other repository makes it throw after
		/// the base constructor has already run. For the object at Standard.ObjectTypeID with no
		/// type passed in, the type is taken from the new value itself.
		/// </summary>
		internal ObjectProperty (ObjectType objectType, IRepository repository, ObjectID objectID, ObjectID classID, ComplexType complexValueType)
		: base (repository, objectID, false, complexValueType)
		{
			if (repository is StandardRepository)
			{
				if (objectType == null && objectID == Standard.ObjectTypeID)
				{
					objectType = _Value as ObjectType;
				}
				if (_Value is IEnumeratable)
				{
					m_EnumValue = complexValueType._RootType.EnumCounter++;
				}
				else
				{
					m_EnumValue = 0;
				}
				// Assignment replaces any flags set earlier with the object-present bit alone, and
				// the class is held in a new SourceProperty built from classID.
				_Value._Flags = Object._ObjectFlags.mObjectPresent;
				_Value.ObjectID = objectID;
				_Value._prop_Class = new SourceProperty<ObjectID, Guid> (objectType, this, Object._fieldID_Class, classID);
				repository.AddObject (objectID, this);
				return;
			}
			throw new Exception ("ERROR: \"ObjectProperty (Types.ObjectType objectType, IRepository repository, ...)\" may only be called from StandardRepository)");
		}
		
		/// <summary>
		/// Internal shortcut: a New-reason object that is neither marked just-created nor modified,
		/// with header and body both present.
		/// </summary>
		internal ObjectProperty (IRepository repository, ObjectID objectID, ObjectID classID, ComplexType complexValueType)
		: this (repository, objectID, classID, complexValueType, false, Core.ComplexValue._CreateReason.New, false, Object._ObjectFlags.mHeaderPresent | Object._ObjectFlags.mBodyPresent)
		{
		}
		
		/// <summary>
		/// The object is registered with the repository before its enum number, class and dates are
		/// set. Initialization is skipped only in a ProxyRepository, and the _Creating hook runs
		/// only for new objects outside the StandardRepository.
		/// </summary>
		public ObjectProperty
		(	IRepository repository, ObjectID objectID, ObjectID classID, ComplexType complexValueType
		,	bool newObject
		,	ComplexValue._CreateReason reason
		,	bool initModified
		,	Object._ObjectFlags flags
		)
		: base (repository, objectID, false, complexValueType)
		{
			JustCreated = newObject;
			_Value._Flags = flags;
			_Value.ObjectID = objectID;
			repository.AddObject (objectID, this);
			if (_Value is IEnumeratable)
			{
				m_EnumValue = complexValueType._RootType.EnumCounter++;
			}
			else
			{
				m_EnumValue = 0;
			}
			_Value._prop_Class._Value = classID;
			// A single timestamp feeds both dates, so a fresh object's creation and modification
			// dates are equal.
			DateTime now = DateTime.Now;
			_Value._prop_CreationDate._Value = now;
			_Value._prop_ModificationDate._Value = now;
			if (!(_Repository is ProxyRepository))
			{
				_Value._CallInitialize ();
			}
			if (newObject && !(_Repository is StandardRepository))
			{
				((ComplexValue)_Value)._Creating (reason);
			}
			// Set last, so whatever modified state initialization or creation left behind is
			// replaced by initModified and the repository is told the final state.
			Modified = initModified;
		}
		
		public bool IsInitializing
		{
			get { return _Value._IsInitializing; }
		}
		
		public bool JustCreated {get; set;}
		/// <summary>
		/// Each set, true or false, is passed to the repository's _OnObjectModifiedChanged; setting
		/// before the value exists throws, while reading then gives false.
		/// </summary>
		public bool Modified
		{
			get { return _Value != null && (_Value._Flags & Object._ObjectFlags.mModified) != 0; }
			set
			{
				if (_Value != null)
				{
					if (value)
					{
						_Value._Flags |= Object._ObjectFlags.mModified;
					}
					else
					{
						_Value._Flags &= ~Object._ObjectFlags.mModified;
					}
					_Repository._OnObjectModifiedChanged (Value, value);
				}
				else
				{
					throw new Exception ("WARNING:  (Modified) Object-Value not initialized!");
				}
			}
		}
		/// <summary>
		/// Unlike the flag properties this is a separate boolean on the object, and changing it is
		/// not reported to the repository.
		/// </summary>
		public bool ForceModified
		{
			get { return _Value != null && _Value._ForceModified; }
			set
			{
				if (_Value != null)
				{
					_Value._ForceModified = value;
				}
				else
				{
					throw new Exception ("WARNING:  (ForceModified) Object-Value not initialized!");
				}
			}
		}
		/// <summary>
		/// HeaderPresent, BodyPresent, HeaderLoading and BodyLoading share one pattern: the getter
		/// gives false with no value, and the setter sets or clears its single bit or throws with
		/// no value.
		/// </summary>
		public bool HeaderPresent
		{
			get { return _Value != null && (_Value._Flags & Object._ObjectFlags.mHeaderPresent) != 0; }
			set
			{
				if (_Value != null)
				{
					if (value)
					{
						_Value._Flags |= Object._ObjectFlags.mHeaderPresent;
					}
					else
					{
						_Value._Flags &= ~Object._ObjectFlags.mHeaderPresent;
					}
				}
				else
				{
					throw new Exception ("WARNING:  HeaderPresent) Object-Value not initialized!");
				}
			}
		}
		public bool BodyPresent
		{
			get { return _Value != null && (_Value._Flags & Object._ObjectFlags.mBodyPresent) != 0; }
			set
			{
				if (_Value != null)
				{
					if (value)
					{
						_Value._Flags |= Object._ObjectFlags.mBodyPresent;
					}
					else
					{
						_Value._Flags &= ~Object._ObjectFlags.mBodyPresent;
					}
				}
				else
				{
					throw new Exception ("WARNING:  (BodyPresent) Object-Value not initialized!");
				}
			}
		}
		public bool HeaderLoading
		{
			get { return _Value != null && (_Value._Flags & Object._ObjectFlags.mHeaderLoading) != 0; }
			set
			{
				if (_Value != null)
				{
					if (value)
					{
						_Value._Flags |= Object._ObjectFlags.mHeaderLoading;
					}
					else
					{
						_Value._Flags &= ~Object._ObjectFlags.mHeaderLoading;
					}
				}
				else
				{
					throw new Exception ("WARNING:  (HeaderLoading) Object-Value not initialized!");
				}
			}
		}
		public bool BodyLoading
		{
			get { return _Value != null && (_Value._Flags & Object._ObjectFlags.mBodyLoading) != 0; }
			set
			{
				if (_Value != null)
				{
					if (value)
					{
						_Value._Flags |= Object._ObjectFlags.mBodyLoading;
					}
					else
					{
						_Value._Flags &= ~Object._ObjectFlags.mBodyLoading;
					}
				}
				else
				{
					throw new Exception ("WARNING:  (BodyLoading) Object-Value not initialized!");
				}
			}
		}
		public override Object _This
		{
			get { return Value; }
		}
		public override IObjectProperty _Object
		{
			get { return this; }
		}
		public int EnumValue
		{
			get { return m_EnumValue; }
			private set { m_EnumValue = value; }
		}
		/// <summary>
		/// Collects handlers added while the object value is missing; ObjectIsNowAvailable moves
		/// them onto the value's own event.
		/// </summary>
		private event Object.AccessChangedEventHandler _m_PendingAccessChanged;
		public event Object.AccessChangedEventHandler _AccessChanged
		{
			add
			{
				if (_Value != null)
				{
					_Value._AccessChanged += value;
				}
				else
				{
					_m_PendingAccessChanged += value;
				}
			}
			remove
			{
				if (_Value != null)
				{
					_Value._AccessChanged -= value;
				}
				else
				{
					_m_PendingAccessChanged -= value;
				}
			}
		}
		/// <summary>
		/// Takes the pending handler list, empties the pending event, then subscribes each handler
		/// to the value, so every handler ends up only on the value's event.
		/// </summary>
		public void ObjectIsNowAvailable ()
		{
			Delegate [] lst = _m_PendingAccessChanged.GetInvocationList ();
			_m_PendingAccessChanged = null;
			foreach (Delegate dlgt in lst)
			{
				_Value._AccessChanged += dlgt as Object.AccessChangedEventHandler;
			}
		}

		/// <summary>
		/// The current user is looked up by the adapter's UserID; with no such user the object
		/// counts as unreadable.
		/// </summary>
		public bool IsReadable ()
		{
			User user = ((IObjectAccess)_Repository).TryGet<User>(_Repository.BaseRepository.Adapter.UserID);
			if (user == null)
			{
				return false;
			}
			return IsReadable (user._Rights._Allowed);
		}
		
		/// <summary>
		/// An object without an ACL is readable with any rights; otherwise readability depends on
		/// BitSet.Disjunct between the given rights and the ACL's read set. With no value it is
		/// false.
		/// </summary>
		public bool IsReadable (BitSet<int> rights)
		{
			if (_Value != null)
			{
				ACL acl = _Value._ACL;
				return acl == null || !BitSet<int>.Disjunct (rights, acl._Read);
			}
			return false;
		}
		
		/// <summary>
		/// Objects of the StandardRepository are never writeable here; otherwise the current user's
		/// rights are checked as in IsReadable.
		/// </summary>
		public bool IsWriteable ()
		{
			if (_Repository is StandardRepository)
			{
				return false;
			}
			User user = ((IObjectAccess)_Repository).TryGet<User>(_Repository.BaseRepository.Adapter.UserID);
			if (user == null)
			{
				return false;
			}
			return IsWriteable (user._Rights._Allowed);
		}
		
		public bool IsWriteable (User byUser)
		{
			return IsWriteable (byUser._Rights._Allowed);
		}
		
		/// <summary>
		/// Same rule as IsReadable (BitSet.Disjunct), applied to the ACL's write set.
		/// </summary>
		public bool IsWriteable (BitSet<int> rights)
		{
			if (_Value != null)
			{
				ACL acl = _Value._ACL;
				return acl == null || !BitSet<int>.Disjunct (rights, acl._Write);
			}
			return false;
		}

		/// <summary>
		/// Every child change drops the cached serialized bytes, but while the object is
		/// initializing it is not marked modified, so setting up fields does not count as an edit.
		/// </summary>
		public override void PropertyModified (IPropertyBase sender, object oldValue)
		{
			SerializedData = null;
			if (!IsInitializing)
			{
				Modified = true;
			}
		}
		
		public override System.Guid _GetTopField (System.Guid candidate)
		{
			return candidate;
		}

		/// <summary>
		/// Reports no interest while initializing; otherwise the parent, cast to
		/// IModificationAgent, decides for this object's index.
		/// </summary>
		public override bool ClientHasInterest (System.Guid fieldID)
		{
			return !IsInitializing && ((IModificationAgent)_Parent).ClientHasInterest (_ParentIndex, fieldID);
		}
		
		/// <summary>
		/// Modifications made during initialization are dropped; otherwise an ObjectDetail for this
		/// object's parent index is added before the parent receives the modification.
		/// </summary>
		public override void PushModification (Modification.Modification modification)
		{
			if (!IsInitializing)
			{
				modification.AddDetail(new ObjectDetail(_ParentIndex));
				_Parent.PushModification (modification);
			}
		}
		
		/// <summary>
		/// After the base applies the change, ValueChanged fires with a null old value and this
		/// property as origin.
		/// </summary>
		public override void ApplyModification (Modification.Modification modification, Modification.Detail detail)
		{
			base.ApplyModification (modification, detail);
			OnValueChanged (null, this);
		}

		public GroupInfo GroupLeaderData {get; set;}

		public byte [] SerializedData
		{
			get { return m_SerializedData; }
			set { m_SerializedData = value; }
		}
	}
}
