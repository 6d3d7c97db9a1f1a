/*
 * Schedules a linked action to run at a configured time of day on the enabled weekdays.
 * _InitPhase2 builds the weekday list and subscribes to changes of Enabled, Time and each weekday
 * flag; each such change restarts or stops a one-shot System.Threading.Timer. _NextDueTime
 * computes the delay to the next enabled occurrence. When the timer fires, the callback queues the
 * action on the application through BeginInvoke and calls _Start again to arm the following
 * occurrence. Scheduling is set up only in a server application that is not standalone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Timer = System.Threading.Timer;

namespace VELNENEX.Core.Actions
{
	public class AlarmTimer : Object, IActionSource
	{
		// GUID of the class
		public const string _ClassIDString = "e4f71b79-5321-4d8e-a9ca-f44190fa8176";
		/// <summary>
		/// Created without a due time or period, so it stays idle until _Start calls Change.
		/// </summary>
		private readonly Timer m_Timer;
		/// <summary>
		/// Indexed by (int)DayOfWeek, so its order must run from Sunday through Saturday. It is
		/// filled only in _InitPhase2, and _Start depends on it.
		/// </summary>
		private List<IValueProperty<bool>> _EnabledWeekDays;
		public static readonly ObjectID _ClassID = new ObjectID("e4f71b79-5321-4d8e-a9ca-f44190fa8176");

		/// <summary>
		/// Minus one millisecond, the value Timer.Change treats as infinite. As a due time it
		/// disables the timer; as a period it makes each firing a single shot.
		/// </summary>
		private static readonly TimeSpan InfiniteTimeSpan= new TimeSpan(0, 0, 0, 0, -1);

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public AlarmTimer(IComplexProperty parent) : base(parent)
		{
			m_Timer = new Timer(TimerCallback);
		}

		public override void _InitPhase2()
		{
			base._InitPhase2();

			// Only when we are a Server Application we can become the active AlarmTimer
			if (_Application == null || !_Application._IsServerApplication || _Application._IsStandalone)
				return;

			Log.Info("InitPhase2:" + Name);

			_EnabledWeekDays =new List<IValueProperty<bool>>(new[]
			{
				_prop_Sunday,
				_prop_Monday,
				_prop_Tuesday,
				_prop_Wednesday,
				_prop_Thursday,
				_prop_Friday,
				_prop_Saturday,
			});

			_prop_Enabled.ValueChanged += _SomethingChanged;
			_prop_Time.ValueChanged += _SomethingChanged;
			foreach (var prop in _EnabledWeekDays)
				prop.ValueChanged += _SomethingChanged;

			if (Enabled)
				_Start();
		}

		/// <summary>
		/// Any change to Enabled, Time or a weekday flag recomputes the schedule from scratch, so a
		/// new Time takes effect without waiting for the pending firing.
		/// </summary>
		private void _SomethingChanged(IPropertyBase sender, ValueChangedEventArgs e)
		{
			Log.Info($"{Name} : {Enabled}");
			if (Enabled)
				_Start();
			else
				_Stop();
		}

		/// <summary>
		/// Change replaces any pending due time, so repeated calls never stack timers; an infinite
		/// due time from _NextDueTime leaves the timer stopped.
		/// </summary>
		public void _Start()
		{
			var dueTime = _NextDueTime();
			Log.Info($"Start:{Name} DueTime: {dueTime}");

			// Use the InfiniteTimeSpan so that the Timer never repeats the Callback but rather the Callback initiates the
			// next Start.
			m_Timer.Change(dueTime, InfiniteTimeSpan);
		}

		public void _Stop()
		{
			Log.Info("Stop:" + Name);

			m_Timer.Change(InfiniteTimeSpan, InfiniteTimeSpan);
		}

		/// <summary>
		/// Runs on a thread-pool thread, while the action itself runs in the application context.
		/// Because the callback runs just after Time, _NextDueTime normally finds Time already
		/// passed and searches from the next day on.
		/// </summary>
		private void TimerCallback(object stateinfo)
		{
			Log.Info("Callback >" + Name + "<");

			// Activate the action in the _Application context
			_Application.BeginInvoke(new System.Action(() => _Activate()));

			_Start();
		}

		/// <summary>
		/// Starts at today, or at tomorrow with dayOffset 1 when Time has passed. It then steps
		/// through the weekdays, wrapping Saturday to Sunday, until an enabled day is found or
		/// dayOffset exceeds 7. Example: Time 08:00, now Wednesday 10:00, only Wednesday enabled.
		/// Thursday is offset 1 and the search reaches Wednesday at offset 7, giving 08:00 - 10:00
		/// + 7 days = 6 days 22 hours. With no weekday enabled the result is the infinite span.
		/// </summary>
		private TimeSpan _NextDueTime()
		{
			TimeSpan dueTime;
			var todayIndex = DateTime.Now.DayOfWeek;
			var dayOffset = 0;
			if (Time < DateTime.Now.TimeOfDay) // Already passed today
			{
				if (todayIndex == DayOfWeek.Saturday)
					todayIndex = DayOfWeek.Sunday;
				else
					todayIndex++;
				dayOffset = 1;
			}

			var found = false;
			while (!found && dayOffset <= 7)
			{
				if (_EnabledWeekDays[(int)todayIndex].Value)
					found = true;
				else
				{
					if (todayIndex == DayOfWeek.Saturday)
						todayIndex = DayOfWeek.Sunday;
					else
						todayIndex++;

					dayOffset++;
				}
			}

			if (found)
			{
				// Time minus the current time of day can be negative; adding whole days turns it
				// into the delay, e.g. 08:00 - 10:00 + 1 day = 22 hours.
				dueTime = Time.Subtract(DateTime.Now.TimeOfDay).Add(new TimeSpan(dayOffset, 0, 0, 0));
			}
			else
			{
				dueTime = InfiniteTimeSpan;
			}

			return dueTime;
		}

		/// <summary>
		/// Resolves the Action id at firing time, so a changed Action field applies to the next
		/// firing; a null lookup result skips the activation.
		/// </summary>
		private void _Activate()
		{
			_Repository.tryGet<Actions.Action>(Action)?._Activate(this);
		}


		#region Property Access

		/// <summary>
		/// Each _prop_ accessor creates its property lazily from its field GUID via _CreateProperty
		/// on first access and caches it. The setter replaces the cached property.
		/// </summary>
		public virtual IValueProperty<bool> _prop_Enabled
		{
			get
			{
				if (_m_prop_Enabled == null)
					_CreateProperty(_fieldID_Enabled, ref _m_prop_Enabled);
				return _m_prop_Enabled;
			}
			set { _m_prop_Enabled = value; }
		}

		private IValueProperty<bool> _m_prop_Enabled;

		public static readonly Guid _fieldID_Enabled = new Guid("fb942763-caf3-4412-ac6f-0a8b3e39ca70");

		public bool Enabled
		{
			get { return _prop_Enabled.Value; }
			set { _prop_Enabled.Value = value; }
		}

		public virtual IValueProperty<TimeSpan> _prop_Time
		{
			get
			{
				if (_m_prop_Time == null)
					_CreateProperty(_fieldID_Time, ref _m_prop_Time);
				return _m_prop_Time;
			}
			set { _m_prop_Time = value; }
		}

		private IValueProperty<TimeSpan> _m_prop_Time;

		public static readonly Guid _fieldID_Time = new Guid("3b0de873-f63c-48e9-aeda-16c239bdc7df");

		/// <summary>
		/// Time of day at which the action fires. It is compared with DateTime.Now.TimeOfDay, so it
		/// is read as local time.
		/// </summary>
		public TimeSpan Time
		{
			get { return _prop_Time.Value; }
			set { _prop_Time.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Monday
		{
			get
			{
				if (_m_prop_Monday == null)
					_CreateProperty(_fieldID_Monday, ref _m_prop_Monday);
				return _m_prop_Monday;
			}
			set { _m_prop_Monday = value; }
		}

		private IValueProperty<bool> _m_prop_Monday;

		public static readonly Guid _fieldID_Monday = new Guid("218c5e04-69b2-4737-8305-d939bb640599");

		public bool Monday
		{
			get { return _prop_Monday.Value; }
			set { _prop_Monday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Tuesday
		{
			get
			{
				if (_m_prop_Tuesday == null)
					_CreateProperty(_fieldID_Tuesday, ref _m_prop_Tuesday);
				return _m_prop_Tuesday;
			}
			set { _m_prop_Tuesday = value; }
		}

		private IValueProperty<bool> _m_prop_Tuesday;

		public static readonly Guid _fieldID_Tuesday = new Guid("1fa3f8c4-47b9-407d-ac10-b64a63325b3a");

		public bool Tuesday
		{
			get { return _prop_Tuesday.Value; }
			set { _prop_Tuesday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Wednesday
		{
			get
			{
				if (_m_prop_Wednesday == null)
					_CreateProperty(_fieldID_Wednesday, ref _m_prop_Wednesday);
				return _m_prop_Wednesday;
			}
			set { _m_prop_Wednesday = value; }
		}

		private IValueProperty<bool> _m_prop_Wednesday;

		public static readonly Guid _fieldID_Wednesday = new Guid("bc2d5584-3221-408a-94bc-7bdb1377ee29");

		public bool Wednesday
		{
			get { return _prop_Wednesday.Value; }
			set { _prop_Wednesday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Thursday
		{
			get
			{
				if (_m_prop_Thursday == null)
					_CreateProperty(_fieldID_Thursday, ref _m_prop_Thursday);
				return _m_prop_Thursday;
			}
			set { _m_prop_Thursday = value; }
		}

		private IValueProperty<bool> _m_prop_Thursday;

		public static readonly Guid _fieldID_Thursday = new Guid("0c380be2-b671-41dd-9de1-155e96a1f38a");

		public bool Thursday
		{
			get { return _prop_Thursday.Value; }
			set { _prop_Thursday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Friday
		{
			get
			{
				if (_m_prop_Friday == null)
					_CreateProperty(_fieldID_Friday, ref _m_prop_Friday);
				return _m_prop_Friday;
			}
			set { _m_prop_Friday = value; }
		}

		private IValueProperty<bool> _m_prop_Friday;

		public static readonly Guid _fieldID_Friday = new Guid("0c914e7d-e245-4230-8e0e-d8b618776128");

		public bool Friday
		{
			get { return _prop_Friday.Value; }
			set { _prop_Friday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Saturday
		{
			get
			{
				if (_m_prop_Saturday == null)
					_CreateProperty(_fieldID_Saturday, ref _m_prop_Saturday);
				return _m_prop_Saturday;
			}
			set { _m_prop_Saturday = value; }
		}

		private IValueProperty<bool> _m_prop_Saturday;

		public static readonly Guid _fieldID_Saturday = new Guid("4321771d-7584-4f6c-be99-e1f5b64b91f1");

		public bool Saturday
		{
			get { return _prop_Saturday.Value; }
			set { _prop_Saturday.Value = value; }
		}

		public virtual IValueProperty<bool> _prop_Sunday
		{
			get
			{
				if (_m_prop_Sunday == null)
					_CreateProperty(_fieldID_Sunday, ref _m_prop_Sunday);
				return _m_prop_Sunday;
			}
			set { _m_prop_Sunday = value; }
		}

		private IValueProperty<bool> _m_prop_Sunday;

		public static readonly Guid _fieldID_Sunday = new Guid("5b1c7a8b-a965-4663-954d-c49d7c0e2536");

		public bool Sunday
		{
			get { return _prop_Sunday.Value; }
			set { _prop_Sunday.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_Action
		{
			get
			{
				if (_m_prop_Action == null)
					_CreateProperty(_fieldID_Action, ref _m_prop_Action);
				return _m_prop_Action;
			}
			set { _m_prop_Action = value; }
		}

		private IValueProperty<ObjectID> _m_prop_Action;

		public static readonly Guid _fieldID_Action = new Guid("9914b14d-566a-4028-9cde-02bf97a0fbd9");

		/// <summary>
		/// Id of the action run on each firing; the timer passes itself as the activation source.
		/// </summary>
		public ObjectID Action
		{
			get { return _prop_Action.Value; }
			set { _prop_Action.Value = value; }
		}
		#endregion
	}
}
