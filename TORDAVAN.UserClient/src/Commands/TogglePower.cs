/*
 * Toggles the power of a measurement laboratory as a queued command. Execute acts only when the
 * laboratory is an ILaborMeasurement and StartExecuting succeeds. It then calls _TogglePower and
 * marks itself done.
 */
using System;
using VELNENEX.Core;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using Tools.Math;
using TORDAVAN.UserClient.Data;
using VELNENEX.Forms;
using Tools.General;
using System.Windows.Forms;
using TORDAVAN.General;
using Tools.Lighting;

namespace TORDAVAN.UserClient.Commands
{
	public class TogglePower : SetPower
	{
		public static readonly ObjectID _ClassID = new ObjectID(@"dbc0530a-029e-47ce-9392-939705df2d1f");
		// Aggregated properties
		public virtual IValueProperty<bool> _prop_PowerOnOff { get { if (_m_prop_PowerOnOff == null) _CreateProperty<IValueProperty<bool>>(_fieldID_PowerOnOff, ref _m_prop_PowerOnOff); return _m_prop_PowerOnOff; } set { _m_prop_PowerOnOff = value; } }
		/// <summary>
		/// Execute never reads PowerOnOff, because it toggles the power rather than setting a
		/// chosen state.
		/// </summary>
		public bool PowerOnOff { get { return _prop_PowerOnOff.Value; } set { _prop_PowerOnOff.Value = value; } }
		public static readonly Guid _fieldID_PowerOnOff = new Guid(@"5cbfcfd9-04ef-4c9d-b731-c8ded953d94f");
		private IValueProperty<bool> _m_prop_PowerOnOff;



		public TogglePower(IComplexProperty parent) : base(parent)
		{
		}
		public override void _Initialize()
		{
			base._Initialize();
		}
		#region overrides
		public override ObjectID Execute(ILaboratory labor)
		{
			// test for valid type
			ILaborMeasurement measurement = labor as ILaborMeasurement;
			// now test it's actual values; change that in case before continuing the execution
			if (measurement != null)
			{
				// start the execution
				if (StartExecuting(measurement))
				{
					measurement._TogglePower();
					m_ExecuteState = CommandState.csDone;
				}
			}

			// Every path reaches this call. When the cast or StartExecuting fails, the state is
			// not set to done here.
			return StopExecuting(labor);
		}
		#endregion

	}
}
