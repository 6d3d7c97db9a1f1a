/*
 * Command that moves a goniometer laboratory to a position recorded by another measure command and
 * measures a point there. Execute looks up the MeasureCommand named by DeterminantCommand and asks
 * it for the position of kind PositionType. It then brings the parent Measurement into its basic
 * position. Finally it either moves a table relatively and measures at the reached position, or
 * measures directly at a stored position. Every exit after the type check goes through
 * StopExecuting.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using VELNENEX.Core;
using VELNENEX.Forms;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Commands;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Actions;
using System.Windows.Forms;
using Tools.Math;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Commands
{
    #region Classdescription
    /// <summary>
	/// This class implements the GotoMinMaxPosition.
	/// </summary>
	#endregion
    public class GotoMinMaxPosition : Command, IDependendCommand
    {
        #region Fields

        /// <summary>
        /// Slots for the property objects, each filled on first access by its _prop_ getter from
        /// the _fieldID_ GUIDs at the end of the class.
        /// </summary>
        private IValueProperty<float> m_prop_CH;
        private IValueProperty<float> m_prop_GV;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_PositionType;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_DeterminantCommand;

        #endregion

        #region Properties

        #region _prop_CH : float

        public virtual IValueProperty<float> _prop_CH
        {
            get
            {
                if (m_prop_CH == null)
                    _CreateProperty<IValueProperty<float>>(_fieldID_CH, ref m_prop_CH);
                return m_prop_CH;
            }
            set
            {
                m_prop_CH = value;
            }
        }
        public float CH { get { return _prop_CH.Value; } set { _prop_CH.Value = value; } }
        #endregion

        #region _prop_GV : float

        public virtual IValueProperty<float> _prop_GV
        {
            get
            {
                if (m_prop_GV == null)
                    _CreateProperty<IValueProperty<float>>(_fieldID_GV, ref m_prop_GV);
                return m_prop_GV;
            }
            set
            {
                m_prop_GV = value;
            }
        }
        public float GV { get { return _prop_GV.Value; } set { _prop_GV.Value = value; } }
        #endregion

        #region _prop_PositionType : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_PositionType
        {
            get
            {
                if (m_prop_PositionType == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_PositionType, ref m_prop_PositionType);
                return m_prop_PositionType;
            }
            set
            {
                m_prop_PositionType = value;
            }
        }
        public VELNENEX.Core.ObjectID PositionType { get { return _prop_PositionType.Value; } set { _prop_PositionType.Value = value; } }
        #endregion

        #region _prop_DeterminantCommand : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_DeterminantCommand
        {
            get
            {
                if (m_prop_DeterminantCommand == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_DeterminantCommand, ref m_prop_DeterminantCommand);
                return m_prop_DeterminantCommand;
            }
            set
            {
                m_prop_DeterminantCommand = value;
            }
        }
        /// <summary>
        /// ID of the MeasureCommand whose recorded position this command reuses; Execute stops
        /// early if it is not valid or does not resolve to a MeasureCommand.
        /// </summary>
        public VELNENEX.Core.ObjectID DeterminantCommand { get { return _prop_DeterminantCommand.Value; } set { _prop_DeterminantCommand.Value = value; } }
        #endregion
        #endregion

        #region Constructors

        #region Classdescription
        /// <summary>
        /// This is the GotoMinMaxPosition constructor.
        /// The first parameter is always the IObject parent.
        /// </summary>
        #endregion
        public GotoMinMaxPosition(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
		}

        #endregion
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #region Functions

        #region Public

        /// <summary>
        /// Returns csError when labor is not an ILaborGoniometer; otherwise the result comes from
        /// StopExecuting, after m_ExecuteState has been set to csDone if the run got past the
        /// position lookup.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {
            TORDAVAN.UserClient.Devices.ILaborGoniometer lab = labor as TORDAVAN.UserClient.Devices.ILaborGoniometer;
            if (lab == null) return CommandState.csError;

            // When StartExecuting returns false, nothing is moved and StopExecuting is called
            // directly.
            if (StartExecuting(lab))
            {

                if (DeterminantCommand.IsValid() == false) return StopExecuting(labor);

                var control = (_Repository.tryGet<MeasureCommand>(DeterminantCommand)) as MeasureCommand;
                if (control == null) return StopExecuting(labor);

                // PositionType selects which recorded position the measure command returns; a null
                // result ends the run without setting csDone.
                var pos = control._GetPosition(PositionType);
                if (pos == null) return StopExecuting(labor);

                // The owning Measurement, if any, first moves the lab into its basic measurement
                // position; without one, the move below starts from wherever the lab is.
                var measurement = control._FindParent<Measurement>();
                if (measurement != null)
                    measurement._BasicMeasurementPosition(lab);

                // ResultTable is tested before ResultPosition, so an object matching both takes
                // the table branch.
                if (pos is ResultTable)
                {
                    //check if we have a tilt table
                    if (lab.ActualTable.IsValid())
                    {
                        // This branch runs only when the lab reports a valid ActualTable;
                        // otherwise nothing is moved or measured, but the command still reaches
                        // csDone.
                        Log.Debug("MovingTable is valid");
                        MovingTable tilt = _Repository.BaseRepository.TryGet<MovingTable>(lab.ActualTable);

                        var table = ((ResultTable)pos);
                        Log.Debug(string.Format("Moving table to relative ({0},{1},{2})", 0, table.Y, table.Z));
                        // The move is relative, with X fixed at 0: a table result with Y 5 and Z
                        // -2 moves by (0, 5, -2).
                        lab._GotoXYZrelPosition(0, table.Y, table.Z);
                        // The measuring point comes from the actual position after the move, not
                        // from the table result; if it is not a ResultPosition, no point is
                        // measured.
                        var snp = lab._GetActualPosition() as ResultPosition;
                        if (snp != null)
                        {
                            Log.Debug(string.Format("measuring at ({0},{1})", snp.X, snp.Y));
                            lab._MeasurePoint(snp.X, snp.Y);
                        }
                    }

                }
                else if (pos is ResultPosition)
                {
                    //no tilt table
                    var snp = pos as ResultPosition;
                    // A plain ResultPosition is measured at its X and Y without any table move.
                    lab._MeasurePoint(snp.X, snp.Y);
                }
                else
                    Log.Warn(string.Format("no action planed for position of type {0}", pos.GetType()));
                m_ExecuteState = CommandState.csDone;
            }
                return StopExecuting(labor);
            }
        #endregion

        #endregion
        /// <summary>
        /// Declared after _ClassID, but as a const its value is fixed at compile time, so the
        /// static initialiser above always sees it.
        /// </summary>
        public const string _ClassIDString = "906f8564-07fc-4f07-85c4-315fcb446a18";
        public static readonly System.Guid _fieldID_CH = new System.Guid("fdc35726-f64b-4923-8214-8339dc0e327b");
        public static readonly System.Guid _fieldID_GV = new System.Guid("a0c0ed5e-fef5-4ee3-9cda-adf7a8b51462");
        public static readonly System.Guid _fieldID_PositionType = new System.Guid("cc47f65e-b711-40f6-b40a-d174c21ea9b0");
        public static readonly System.Guid _fieldID_DeterminantCommand = new System.Guid("42b6b3ab-cda4-4f7a-a883-81152e40aec9");
    }
}
