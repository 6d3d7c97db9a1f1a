/*
 * Runs the application message loop as a command on a goniometer laboratory. Execute resets the
 * loop, clears the Executing marker on the laboratory's communication object, and then enters the
 * loop. Stop calls _MessageLoopStop, and once _MessageLoopRun returns, Execute marks itself
 * csDone.
 */
using VELNENEX.Core;
using log4net;
using System.Reflection;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.General;
using System.Windows.Forms;
using TORDAVAN.UserClient.Data;
using Tools.General;
using Tools.Math;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.Commands
{
	public class TeleControl : Command
	{
		public const string _ClassIDString = @"d306146e-b459-48cb-a4c9-ac0cc191654c";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		public override bool CommandIsBusy
		{
			// Always reports not busy, whatever the execution state.
			get { return false; }
		}


		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public TeleControl(IComplexProperty parent) : base( parent )
		{
		}
		#region overrides
		public override ObjectID Execute(ILaboratory labor)
		{
			// test for valid type
			ILaborGoniometer gonio = labor as ILaborGoniometer;
			if (gonio == null)
			{
				return CommandState.csError;
			}
			// start the execution
			if (StartExecuting(gonio))
			{
				_Application._MessageLoopReset();
				if (gonio.Communication.IsValid())
				{
					LaborCommunication com = _Repository.TryGet<LaborCommunication>(m_Laboratory.Communication);
					// The lookup uses m_Laboratory.Communication, and a missing object is simply
					// skipped.
					if (com != null) com.Executing = ObjectID.Null;
				}
				_Application._MessageLoopRun();
				m_ExecuteState = CommandState.csDone;
			}
			return StopExecuting(labor);
		}

		public void Stop()
		{
			_Application._MessageLoopStop();
		}

		#endregion
	}
}
