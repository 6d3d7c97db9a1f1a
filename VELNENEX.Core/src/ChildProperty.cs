/*
 * Base for a property held by a parent under an index of generic type. The four lookups for
 * repository, owning object, complex scope and object property are delegated up the parent chain
 * and give null when there is no parent. Modifications travel upward, each level adding a detail
 * chosen by its index type: Guid gives a field detail, int an index detail and ObjectID an object
 * detail. Change notifications and client-interest queries are forwarded to the parent in the same
 * way.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	/// <summary>
	/// Represents a property in some Parent.
	/// </summary>
	public class ChildProperty<TParentIndexType>
		: DependenceSource
		, IPropertyBase
		, IModificationAgent
	{
		private IPropertyBase m_Parent;
		private TParentIndexType m_ParentIndex;
		private Type m_PropertyType;

		protected ChildProperty() { }
		public ChildProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
		{
			m_PropertyType = propertyType;
			m_Parent = parent;
			m_ParentIndex = parentIndex;
		}

		#region | IPropertyBase |

		public IPropertyBase _Parent
		{
			get { return m_Parent; }
			internal set { m_Parent = value; }
		}

		public TParentIndexType _ParentIndex
		{
			get { return m_ParentIndex; }
			internal set { m_ParentIndex = value; }
		}

		public virtual IRepository _Repository
		{
			get
			{
				if (m_Parent != null)
				{
					return m_Parent._Repository;
				}
				return null;
			}
		}

		public virtual Object _This
		{
			get
			{
				if (m_Parent != null)
				{
					return m_Parent._This;
				}
				return null;
			}
		}

		public virtual ComplexValue _ComplexScope
		{
			get
			{
				if (m_Parent != null)
				{
					return m_Parent._ComplexScope;
				}
				return null;
			}
		}

		public virtual IObjectProperty _Object
		{
			get
			{
				if (m_Parent != null)
				{
					return m_Parent._Object;
				}
				return null;
			}
		}

		/// <summary>
		/// A Guid index replaces the candidate before it is passed up, so a Guid index at a higher
		/// ChildProperty level overrides one found lower down.
		/// </summary>
		public virtual Guid _GetTopField(Guid candidate)
		{
			var v = (object)m_ParentIndex;
			if (v.GetType() == typeof(Guid))
			{
				candidate = (Guid)v;
			}
			return _Parent._GetTopField(candidate);
		}

		public Guid _TopField
		{
			get { return _GetTopField(Guid.Empty); }
		}

		public virtual void PropertyModified(IPropertyBase sender, object oldValue)
		{
			if (_Parent != null)
			{
				_Parent.PropertyModified(sender, oldValue);
			}
		}

		public event ValueChangedEventHandler ChildValueChanged;

		/// <summary>
		/// The local event fires first, then the call is passed to the parent. Each level raises
		/// its own event with itself as sender, while origin stays the property where the change
		/// started.
		/// </summary>
		public void OnChildValueChanged(object oldValue, IPropertyBase origin)
		{
			if (ChildValueChanged != null)
			{
				ChildValueChanged(this, new ValueChangedEventArgs(oldValue, origin));
			}
			if (_Parent != null)
			{
				_Parent.OnChildValueChanged(oldValue, origin);
			}
		}

		#endregion  | IPropertyBase |

		#region | Meta Introspection |

		public virtual Type _GetChildType(object childIndex)
		{
			return null;
		}
		/// <summary>
		/// Obsolete
		/// </summary>
		public virtual Type _Obsolete_Type
		{
			get
			{
				return _Parent._GetChildType(m_ParentIndex);
			}
		}

		public Type PropertyType
		{
			get { return m_PropertyType; }
			internal set { m_PropertyType = value; }
		}

		public virtual bool IsEmpty
		{
			get { return false; }
		}

		#endregion | Meta Introspection |

		#region | Dependencies |

		public override void AddTarget(IDependenceTarget property)
		{
			// No target is registered while the owning object is frozen, and the call returns
			// without signalling anything.
			if (!_This._IsFrozen)
			{
				base.AddTarget(property);
			}
		}

		#endregion | Dependencies |

		#region | Modification |

		public virtual bool ClientHasInterest()
		{
			// A Guid index means this property sits under a field, so the parent is asked about
			// that field ID. Any other index type passes the question up unchanged.
			if (typeof(TParentIndexType) == typeof(Guid))
			{
				var fieldID = (Guid)(object)m_ParentIndex;
				return _Parent.ClientHasInterest(fieldID);
			}
			else
			{
				return _Parent.ClientHasInterest();
			}
		}

		public virtual bool ClientHasInterest(Guid fieldID)
		{
			// With an ObjectID index, the parent must also be an IModificationAgent and is asked
			// about the object and field pair. Otherwise this falls back to the parameterless
			// overload and fieldID is not passed on.
			if (typeof(TParentIndexType) == typeof(ObjectID))
			{
				var objectID = (ObjectID)(object)m_ParentIndex;
				return ((IModificationAgent)_Parent).ClientHasInterest(objectID, fieldID);
			}
			else
			{
				return ClientHasInterest();
			}
		}

		public virtual bool ClientHasInterest(ObjectID objectID, Guid fieldID)
		{
			return false;
		}

		public virtual void PushModification(Modification.Modification modification)
		{
			PushModification(null, modification);
		}

		public void PushModification(IRepository repository, Modification.Modification modification)
		{
			// An index of any type other than Guid, int or ObjectID adds no detail, and the
			// modification is not forwarded.
			if (typeof(TParentIndexType).Equals(typeof(Guid)))
			{
				var fieldID = (Guid)(object)m_ParentIndex;
				modification.AddDetail(new FieldDetail(fieldID));
				_Parent.PushModification(modification);
			}
			else if (typeof(TParentIndexType).Equals(typeof(int)))
			{
				var index = (int)(object)m_ParentIndex;
				modification.AddDetail(new IndexDetail(index));
				_Parent.PushModification(modification);
			}
			else if (typeof(TParentIndexType).Equals(typeof(ObjectID)))
			{
				var objectID = (ObjectID)(object)m_ParentIndex;
				modification.AddDetail(new ObjectDetail(objectID));
				_Parent.PushModification(modification);
			}
		}

		public virtual void ApplyModification(Modification.Modification modification, Detail detail)
		{
			Console.WriteLine("ERROR : ApplyModification not implemented : {0} -- {1}", GetType().FullName, modification.GetType().FullName);
		}

		#endregion | Modification |
	}
}
