using System;
using System.Linq;
using log4net;

namespace VELNENEX.Core.Actions
{
	//
	// Base class for all actions
	//
	public class Action : Object
	{
		#region class info

		// GUID of the class
		public const string _ClassIDString = "DA974E73-2B82-4E9F-8DD1-772FCC8E2C17";

		/// <summary>
		/// Base for scheduled actions. Subclasses override _Activate, and the base implementation
		/// does nothing.
		/// </summary>
		public Action(IComplexProperty parent) : base(parent)
		{}

		public override void _Initialize()
		{
			base._Initialize();
		}

		/// <summary>
		/// Activate the action
		/// </summary>
		/// <param name="source">Where did the activation request come from?</param>
		public virtual void _Activate(IActionSource source)
		{}

		/// <summary>
		/// Object that stands behind the link (relative to this source repository).
		/// </summary>
		public ObjectID Link
		{
			get { return _prop_Link.Value; }
            set { _prop_Link.Value = value; }
		}

		#region Property Access
		/// <summary>
		/// The property is created lazily on first access from its field ID.
		/// </summary>
		public virtual IValueProperty<ObjectID> _prop_Link
		{
			get
			{
				if (_m_prop_Link == null)
					_CreateProperty(_fieldID_Link, ref _m_prop_Link);
				return _m_prop_Link;
			}
			set { _m_prop_Link= value; }
		}

		private IValueProperty<ObjectID> _m_prop_Link;

		// ID of the Link field
		public static readonly Guid _fieldID_Link = new Guid("9FC3AD71-03FC-4113-BAF2-0A6411513FDE");

		// Class ID of the Action object
		public static readonly ObjectID _ClassID= new ObjectID("DA974E73-2B82-4E9F-8DD1-772FCC8E2C17");
		#endregion

		#endregion
	}
}
