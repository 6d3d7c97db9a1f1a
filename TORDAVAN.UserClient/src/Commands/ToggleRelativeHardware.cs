/*
 * Command that acts on a goniometer laboratory in one of two ways. When the laboratory is of type
 * BRARELIA and BrareliaSystemCommand is set, the command is sent through _HCGLSystemMessage.
 * Otherwise the goniometer toggles the hardware for relativePosition. BrareliaMode lets callers
 * test for the BRARELIA case without running the command.
 */
using System;
using VELNENEX.Core;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.General;
using Tools.Lighting;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// Switches the relative hardware position, or for BRARELIA laboratories sends the configured
	/// system command instead.
	/// </summary>
	public class ToggleRelativeHardware : Command


	{
		public const string _ClassIDString = @"03512114-7a3c-419f-9865-717638a61180";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		// Aggregated properties
		public virtual IValueProperty<ObjectID> _prop_relativePosition { get { if (_m_prop_relativePosition == null) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_relativePosition, ref _m_prop_relativePosition); return _m_prop_relativePosition; } set { _m_prop_relativePosition = value; } }
		/// <summary>
		/// Identifier of the relative position to toggle. Execute skips the toggle when this
		/// identifier is not valid.
		/// </summary>
		public ObjectID relativePosition { get { return _prop_relativePosition.Value; } set { _prop_relativePosition.Value = value; } }
		public static readonly Guid _fieldID_relativePosition = new Guid(@"1d928b62-3233-4bcf-bfbb-1c641aec5879");
		private IValueProperty<ObjectID> _m_prop_relativePosition;
		public virtual IValueProperty<string> _prop_BrareliaSystemCommand { get { if (_m_prop_BrareliaSystemCommand == null) _CreateProperty<IValueProperty<string>>(_fieldID_BrareliaSystemCommand, ref _m_prop_BrareliaSystemCommand); return _m_prop_BrareliaSystemCommand; } set { _m_prop_BrareliaSystemCommand = value; } }
		/// <summary>
		/// A null or empty value sends BRARELIA laboratories down the relativePosition path as
		/// well.
		/// </summary>
		public string BrareliaSystemCommand { get { return _prop_BrareliaSystemCommand.Value; } set { _prop_BrareliaSystemCommand.Value = value; } }
		public static readonly Guid _fieldID_BrareliaSystemCommand = new Guid(@"f688a5c6-2874-40d0-bf85-e94c658cdaaf");
		private IValueProperty<string> _m_prop_BrareliaSystemCommand;


		public ToggleRelativeHardware(IComplexProperty parent) : base( parent )
		{
		}
		public override void _Initialize()
		{
			base._Initialize();
		}
		public const string BrareliaMirrorCommand = "MIRROR";
		#region overrides
		public override ObjectID Execute(ILaboratory labor)
		{
			// test for valid type
			ILaborGoniometer gonio = labor as ILaborGoniometer;
			if (gonio != null)
			{
				// start the execution
				if (StartExecuting(gonio))
				{
					// On BRARELIA with a non-empty command, only the system message is sent and
					// relativePosition is ignored.
					if (gonio.IsLaboratoryType("BRARELIA") && !String.IsNullOrEmpty(BrareliaSystemCommand))
					{
						gonio._HCGLSystemMessage(BrareliaSystemCommand, false);
						m_ExecuteState = CommandState.csDone;
					}
					else if (relativePosition.IsValid()&&gonio._ToggleRelativeHardware(relativePosition))
					{
						// Done only when relativePosition is valid and the goniometer reports
						// success. Otherwise m_ExecuteState is left unchanged before
						// StopExecuting.
						m_ExecuteState = CommandState.csDone;
					}
				}
			}
			// Called on every path, including when labor is not a goniometer.
			return StopExecuting(labor);
		}
		#endregion
		#region Static methods
		public static bool BrareliaMode(ILaboratory laboratory)
		{
			// The null-conditional call yields null for a null or non-goniometer laboratory, and
			// comparing with true turns that into false.
			return (laboratory as ILaborGoniometer)?.IsLaboratoryType("BRARELIA") == true;
		}
		#endregion
	}
}
