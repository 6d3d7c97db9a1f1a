namespace TORDAVAN.UserClient.Commands
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;

    using log4net;

    using VELNENEX.Core;

    using Tools.General.ELVIFEN;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.ImportPrograms;

    /// <summary>
    /// Base of every command of a measurement program. A command runs itself on a laboratory with
    /// Execute; every Execute follows the pattern
    /// <c>if (StartExecuting(labor)) { ...; m_ExecuteState = CommandState.csDone; } return StopExecuting(labor);</c>.
    /// StartExecuting marks the command as executing and tells the laboratory which command runs,
    /// StopExecuting stores the final state (done, error or abort) and the time the command took.
    /// </summary>
    public class Command : VELNENEX.Core.Object, VELNENEX.Reports.IListOfObjects, VELNENEX.Reports.IObjectInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "7e4117e5-4711-c1a5-0100-000000000001";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly System.Guid _fieldID_State = new System.Guid("7e4117e5-4711-f1ed-0100-000000000001");
        public static readonly System.Guid _fieldID_DateTime = new System.Guid("7e4117e5-4711-f1ed-0100-000000000002");
        public static readonly System.Guid _fieldID_DoneTime = new System.Guid("7e4117e5-4711-f1ed-0100-000000000003");
        public static readonly System.Guid _fieldID_Skip = new System.Guid("7e4117e5-4711-f1ed-0100-000000000004");
        public static readonly System.Guid _fieldID_ActionKey = new System.Guid("7e4117e5-4711-f1ed-0100-000000000005");

        /// <summary>
        /// State of the running execution (a CommandState ID). StartExecuting sets csExecuting, the
        /// command sets csDone when its work is finished, StopExecuting stores it in State.
        /// </summary>
        protected ObjectID m_ExecuteState;

        /// <summary>
        /// The laboratory of the running (or last) execution.
        /// </summary>
        protected ILaboratory m_Laboratory;

        private System.DateTime m_StartTime;

        private IValueProperty<ObjectID> _m_prop_State;
        private IValueProperty<System.DateTime> _m_prop_DateTime;
        private IValueProperty<System.TimeSpan> _m_prop_DoneTime;
        private IValueProperty<bool> _m_prop_Skip;
        private IValueProperty<string> _m_prop_ActionKey;

        public Command(IComplexProperty parent) : base(parent)
        {
            m_ExecuteState = CommandState.csNotDone;
            m_Laboratory = null;
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        #region execution

        /// <summary>
        /// Runs the command on the laboratory and returns the final CommandState. The base command
        /// has no work of its own, so it only starts and stops.
        /// </summary>
        public virtual ObjectID Execute(ILaboratory labor)
        {
            if (StartExecuting(labor))
            {
                m_ExecuteState = CommandState.csDone;
            }
            return StopExecuting(labor);
        }

        /// <summary>
        /// Prepares an execution. Returns false (and leaves the command out) when there is no
        /// laboratory or the laboratory is aborting. Otherwise the state becomes csExecuting, the
        /// start time is stored in DateTime and the laboratory is told which command runs.
        /// </summary>
        public virtual bool StartExecuting(ILaboratory labor)
        {
            m_Laboratory = labor;
            _IsDone = false;
            if (labor == null)
            {
                m_ExecuteState = CommandState.csError;
                return false;
            }
            if (labor._AbortCommand())
            {
                m_ExecuteState = CommandState.csAbort;
                return false;
            }

            m_ExecuteState = CommandState.csExecuting;
            m_StartTime = System.DateTime.Now;
            DateTime = m_StartTime;
            DoneTime = System.TimeSpan.Zero;
            State = CommandState.csExecuting;

            labor._UpdateCommand(ObjectID);
            labor._WaitBeforeCommand();
            return true;
        }

        /// <summary>
        /// Ends an execution and returns its final state. An abort of the laboratory gives csAbort,
        /// a command that is still csExecuting did not finish its work and gives csError.
        /// </summary>
        public virtual ObjectID StopExecuting(ILaboratory labor)
        {
            if (labor != null && labor._AbortCommand())
            {
                m_ExecuteState = CommandState.csAbort;
            }
            else if (m_ExecuteState.IsNull() || m_ExecuteState == CommandState.csExecuting)
            {
                m_ExecuteState = CommandState.csError;
            }

            if (m_StartTime != default(System.DateTime))
            {
                DoneTime = System.DateTime.Now.Subtract(m_StartTime);
            }
            State = m_ExecuteState;
            _IsDone = m_ExecuteState == CommandState.csDone;

            if (!m_ExecuteState.Equals(CommandState.csDone))
            {
                Log.InfoFormat("{0}[{1}] stopped with state {2}", _ComplexType?.Name, Name, CommandState.GetCommandState(m_ExecuteState));
            }
            return m_ExecuteState;
        }

        /// <summary>
        /// Executes the commands of the list one after the other. It stops at the first command that
        /// does not end with csDone and returns that state. IDs that do not resolve to a command,
        /// and commands marked with Skip, are passed over. An abort of the laboratory stops the list
        /// before the next command.
        /// </summary>
        public ObjectID ExecListOfCommands(ILaboratory labor, IContainerValueProperty<ObjectID> cmdList)
        {
            ObjectID state = CommandState.csDone;
            if (cmdList == null)
                return state;

            int index = 0;
            while (state == CommandState.csDone && index < cmdList._Value.Count)
            {
                if (labor._AbortCommand())
                {
                    state = CommandState.csAbort;
                    break;
                }

                IValueProperty<ObjectID> item = cmdList._Value[index];
                Command cmd = _Repository.TryGet<Command>(item.Value);
                if (cmd != null && !cmd.Skip)
                {
                    state = cmd.Execute(labor);
                }
                index++;
            }
            return state;
        }

        /// <summary>
        /// True when the laboratory of the running execution has been asked to abort.
        /// </summary>
        public bool AbortCommand()
        {
            return m_Laboratory != null && m_Laboratory._AbortCommand();
        }

        /// <summary>
        /// Asks a waiting command to end its wait early; commands that wait override it.
        /// </summary>
        public virtual void SkipCommand()
        {
        }

        /// <summary>
        /// Clears the result of the last execution, so the command can run again.
        /// </summary>
        public virtual void Reset(HashSet<ObjectID> visited = null)
        {
            m_ExecuteState = CommandState.csNotDone;
            _IsDone = false;
            State = CommandState.csNotDone;
            DoneTime = System.TimeSpan.Zero;
        }

        /// <summary>
        /// Checks the input of the command before a run and throws an InputValidation exception
        /// when it cannot run on the laboratory. The base command needs no input.
        /// </summary>
        public virtual void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
        }

        /// <summary>
        /// The stored object of objectID in the command's repository, or null.
        /// </summary>
        public IObjectProperty TryGetObject(ObjectID objectID)
        {
            return _Repository.TryGetObject(objectID);
        }

        /// <summary>
        /// The Measurement the command belongs to, or null.
        /// </summary>
        public Measurement GetMeasurement()
        {
            return Measurement.GetMeasurement(this);
        }

        /// <summary>
        /// Set once the command finished with csDone.
        /// </summary>
        public bool _IsDone { get; set; }

        /// <summary>
        /// True while the command runs.
        /// </summary>
        public virtual bool CommandIsBusy
        {
            get { return m_ExecuteState == CommandState.csExecuting; }
        }

        /// <summary>
        /// When true, the laboratory shows only this command while it is busy.
        /// </summary>
        public virtual bool OnlyShowBusyCommand
        {
            get { return false; }
        }

        #endregion

        #region structure

        /// <summary>
        /// Properties that hold the sub-commands of this command.
        /// </summary>
        public virtual IPropertyBase[] _SubCommands
        {
            get { return new IPropertyBase[0]; }
        }

        /// <summary>
        /// The container of sub-commands, or null for a single command.
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> GetContainer()
        {
            return null;
        }

        public virtual bool IsContainerOfObjects
        {
            get { return GetContainer() != null; }
        }

        public virtual bool ChildIsContainerOfObjects
        {
            get { return false; }
        }

        public virtual IEnumerable<VELNENEX.Core.Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively)
        {
            yield break;
        }

        public virtual IEnumerable<VELNENEX.Core.Object> GetReportObjects(IObjectAccess repository, bool searchRecursively)
        {
            return GetContainedObjects(repository, searchRecursively);
        }

        /// <summary>
        /// The colour area of the program the command is in; the search goes up the parents until
        /// one (the Program) answers.
        /// </summary>
        public virtual ColorArea _func_getColorArea(IDependenceTarget target)
        {
            HashSet<ObjectID> visited = new HashSet<ObjectID> { ObjectID };
            Command parent = _Repository.TryGet<Command>(Parent);
            while (parent != null && visited.Add(parent.ObjectID))
            {
                if (parent is Program)
                    return parent._func_getColorArea(target);
                parent = _Repository.TryGet<Command>(parent.Parent);
            }
            return null;
        }

        #endregion

        #region graphics

        /// <summary>
        /// Tooltip text of the command for a chart area, or null.
        /// </summary>
        public virtual string GetInfo(RectangleF worldRect)
        {
            return null;
        }

        public virtual bool IsSingleGraphic()
        {
            return false;
        }

        public virtual bool IsGraphicGroup()
        {
            return false;
        }

        #endregion

        #region import / export hooks

        /// <summary>
        /// Takes over the values of a LIMES .ATF program line; commands that can be imported
        /// override it.
        /// </summary>
        public virtual void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
        {
        }

        /// <summary>
        /// Takes over the values of a Clipper program record.
        /// </summary>
        public virtual void _ImportClipper(ImportClipperContext context)
        {
        }

        /// <summary>
        /// Writes the command's data to a CSV export.
        /// </summary>
        public virtual void _ExportCSV(ExportCSVcontext context)
        {
        }

        /// <summary>
        /// Writes the command's data to an LSV export.
        /// </summary>
        public virtual void _ExportLSV(ExportLSVcontext context)
        {
        }

        #endregion

        #region properties

        public virtual IValueProperty<ObjectID> _prop_State
        {
            get
            {
                if (_m_prop_State == null)
                    _CreateProperty(_fieldID_State, ref _m_prop_State);
                return _m_prop_State;
            }
            set { _m_prop_State = value; }
        }

        /// <summary>
        /// CommandState of the last execution. A command that reports its state itself sets the running state with it, so that
        /// StopExecuting keeps it.
        /// </summary>
        public ObjectID State
        {
            get { return _prop_State.Value; }
            set { _prop_State.Value = value; m_ExecuteState = value; }
        }

        public virtual IValueProperty<System.DateTime> _prop_DateTime
        {
            get
            {
                if (_m_prop_DateTime == null)
                    _CreateProperty(_fieldID_DateTime, ref _m_prop_DateTime);
                return _m_prop_DateTime;
            }
            set { _m_prop_DateTime = value; }
        }

        /// <summary>
        /// Time the last execution started (or the time of the imported data).
        /// </summary>
        public System.DateTime DateTime
        {
            get { return _prop_DateTime.Value; }
            set { _prop_DateTime.Value = value; }
        }

        public virtual IValueProperty<System.TimeSpan> _prop_DoneTime
        {
            get
            {
                if (_m_prop_DoneTime == null)
                    _CreateProperty(_fieldID_DoneTime, ref _m_prop_DoneTime);
                return _m_prop_DoneTime;
            }
            set { _m_prop_DoneTime = value; }
        }

        /// <summary>
        /// Time the last execution took (or the time waited so far).
        /// </summary>
        public System.TimeSpan DoneTime
        {
            get { return _prop_DoneTime.Value; }
            set { _prop_DoneTime.Value = value; }
        }

        public virtual IValueProperty<bool> _prop_Skip
        {
            get
            {
                if (_m_prop_Skip == null)
                    _CreateProperty(_fieldID_Skip, ref _m_prop_Skip);
                return _m_prop_Skip;
            }
            set { _m_prop_Skip = value; }
        }

        /// <summary>
        /// A command marked with Skip is passed over when its list runs.
        /// </summary>
        public bool Skip
        {
            get { return _prop_Skip.Value; }
            set { _prop_Skip.Value = value; }
        }

        public virtual IValueProperty<string> _prop_ActionKey
        {
            get
            {
                if (_m_prop_ActionKey == null)
                    _CreateProperty(_fieldID_ActionKey, ref _m_prop_ActionKey);
                return _m_prop_ActionKey;
            }
            set { _m_prop_ActionKey = value; }
        }

        /// <summary>
        /// Key sent by the operator to an interactive command (e.g. "left", "ok").
        /// </summary>
        public string ActionKey
        {
            get { return _prop_ActionKey.Value; }
            set { _prop_ActionKey.Value = value; }
        }

        #endregion
    }
}
