/*
 * Base of the resource values. The first subscription to ResourceChanged calls the virtual
 * EnableResourceChangedEventHandler once per instance, so a subclass can start producing changes
 * only when someone listens. OnResourceChanged then raises the event with this instance.
 */
using System;

namespace VELNENEX.Core.Resource
{
	public class Value : Object
	{
		public const string _ClassIDString = "5068e26e-fb2c-4fdd-b2e2-c95d6d674264";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

		private bool m_ResourceChangedEnabled = false;

		public Value(IComplexProperty parent) : base(parent)
		{
		}

		public override void _Initialize()
		{
			base._Initialize();
		}

		public delegate void ResourceChangedEventHandler(Value sender);

		private event ResourceChangedEventHandler m_ResourceChanged;

		public event ResourceChangedEventHandler ResourceChanged
		{
			add
			{
				m_ResourceChanged += value;
				if (!m_ResourceChangedEnabled) {
					EnableResourceChangedEventHandler();
					m_ResourceChangedEnabled = true;
				}
			}
			remove
			{
				// Removing handlers does not reset the enabled flag, so a later subscription does
				// not call the enable hook again.
				m_ResourceChanged -= value;
			}
		}

		protected virtual void EnableResourceChangedEventHandler()
		{
			m_ResourceChangedEnabled = true;
		}

		public void OnResourceChanged()
		{
			if (m_ResourceChanged != null) {
				m_ResourceChanged.Invoke(this);
			}
		}
	}
}
