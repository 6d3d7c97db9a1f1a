/*
 * Action that, when activated, tells the main repository to purge, passing the configured
 * BeforeDays value.
 */
using System;
using VELNENEX.Core.Utils;

namespace VELNENEX.Core.Actions
{
	/// <summary>
	/// Action to purge (delete) old versions
	/// </summary>
	public class Purge : Action
	{
		// GUID of the class
		public const string _ClassIDString = "7d657c27-f7f4-4690-9c76-d9098e510ee5";
		public static readonly ObjectID _ClassID= new ObjectID("7d657c27-f7f4-4690-9c76-d9098e510ee5");

		public Purge(IComplexProperty parent) : base(parent) { }

		public override void _Initialize()
		{
			base._Initialize();
		}

		public override void _Activate(IActionSource source)
		{
			Console.WriteLine("INFO: " + " (Actions.Purge) Start...");

			// The activation source is ignored. BeforeDays is read at activation time, so a change
			// to the field applies to the next run.
			_Repository.MainRepository.Purge(BeforeDays);
		}

		#region Property Access
		/// <summary>
		/// Created lazily from _fieldID_BeforeDays on first access and cached in the backing field.
		/// </summary>
		public virtual IValueProperty<int> _prop_BeforeDays
		{
			get
			{
				if (_m_prop_BeforeDays == null)
					_CreateProperty(_fieldID_BeforeDays, ref _m_prop_BeforeDays);
				return _m_prop_BeforeDays;
			}
			set { _m_prop_BeforeDays= value; }
		}

		private IValueProperty<int> _m_prop_BeforeDays;

		// ID of the BeforeDays field
		public static readonly Guid _fieldID_BeforeDays = new Guid("b25c42d1-824b-4d81-a576-8a74a1b5a7bb");

		public int BeforeDays
		{
			get { return _prop_BeforeDays.Value; }
			set { _prop_BeforeDays.Value = value; }
		}
		#endregion

	}
}
