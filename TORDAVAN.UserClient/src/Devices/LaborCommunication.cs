/*
 * Keeps command-execution state for a repository object as GUID-keyed properties and drives it
 * through start, stop, reset and shutdown. Each step writes Command, SubCommand, Executing,
 * Completion, Wait or Abort through lazily created repository properties, then calls
 * _Repository._Synchronize to publish them. _ExecuteCommand sets Command and attaches a handler to
 * Completion; once Completion becomes csCompleted, the handler detaches itself and calls
 * _Reset(false), which returns to idle. _Start and _Stop launch the command found at a fixed path
 * under the repository root, or go idle when none is found. _Wartemal spaces out synchronizations
 * with short sleeps and Windows message pumping.
 */
using VELNENEX.Core;
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using VELNENEX.Forms;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using Application = System.Windows.Forms.Application;

namespace TORDAVAN.UserClient.Devices
{
  public class LaborCommunication : VELNENEX.Core.Object
  {
    public delegate void DelegateSetSelectedCommand(ObjectID selectedCommand);

    /// <summary>
    /// Raised by _Start with the current Command, only when that command is still executing or has
    /// just completed. The null-conditional call makes it harmless to have no subscribers.
    /// </summary>
    public event DelegateSetSelectedCommand SetSelectedCommand;

    public delegate void DelegateShowActivity(LaborCommunication communication);

    /// <summary>
    /// Raised only on the "still executing" path of _Start, after the repository has been
    /// synchronized.
    /// </summary>
    public event DelegateShowActivity ShowActivity;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static readonly ObjectID _ClassID = new ObjectID("13c55a7c-4fe7-409a-a20c-d89f2017ff04");

    /// <summary>
    /// Overwritten on every read of CheckGoniometer, so it only mirrors the latest lookup and never
    /// serves as a cache.
    /// </summary>
    private Command m_CheckGoniometer = null;
    /// <summary>
    /// Looks the command up again on every get. Code that reads it twice, as _Start and _Stop do,
    /// performs two lookups.
    /// </summary>
    public Command CheckGoniometer
    {
      get
      {
        // The search starts from the dictionary stored at the repository root.
        Dictionary project = _Repository.TryGet<Dictionary>(_Repository.Root);
        // The path is split on '.'. The "as" cast gives null when nothing is found or the object
        // is not a Command, and callers treat null as "no check command".
        m_CheckGoniometer = project._Find("ObmeLix.System.Processing.CheckGoniometer", '.', false) as Command;
        return m_CheckGoniometer;
      }
    }

    /// <summary>
    /// Set only by _Reset, to record whether the command being cleared was the check command.
    /// </summary>
    private bool m_DoCheckGoniometer = false;
    public bool DoCheckGoniometer
    {
      get
      {
        return m_DoCheckGoniometer;
      }
    }

    /// <summary>
    /// Stays false until SetInitDone is called; the constructor resets it.
    /// </summary>
    private bool InitDone;
    private bool _usingHCGLinput;

    public bool UsingHCGLinput
    {
      get { return _usingHCGLinput; }
      set { _usingHCGLinput = value; }
    }

    /// <summary>
    /// Needs both flags. For example, with InitDone true and ActiveConnection "", the result is
    /// false; once SetInitDone has run and ActiveConnection holds any non-empty text, it is true.
    /// </summary>
    public bool ConnectionEstablished
    {
      get
      {
        return (InitDone && !String.IsNullOrEmpty(ActiveConnection));
      }
    }

    public void SetInitDone()
    {
      InitDone = true;
    }

    /// <summary>
    /// Only the in-memory flags are set here; the repository properties are created on first
    /// access.
    /// </summary>
    public LaborCommunication(IComplexProperty parent)
      : base(parent)
    {
      InitDone = false;
      _usingHCGLinput = false;
    }

    /// <summary>
    /// Handles three cases: a command still running is re-announced and left untouched, a command
    /// that finished is re-announced, and anything else is cleared before the check command starts.
    /// </summary>
    public void _Start()
    {
      Log.InfoFormat("LaborCommunication._Start");

      // Resume case: Command, Executing and Completion already describe a running command, so no
      // state is changed and nothing new is started.
      if (Command.IsValid() && Executing.IsValid() && Completion.Equals(CompletionState.csExecuting))
      {
        SetSelectedCommand?.Invoke(Command);
        // Synchronizes before ShowActivity so handlers see the current repository state.
        _Repository._Synchronize();
        ShowActivity?.Invoke(this);
        Log.InfoFormat("LabControl.Goniometer is executing");
        return;
      }

      // A finished command leaves Executing null and Completion at csCompleted; this is the state
      // _CommandComplete produces.
      if (Command.IsValid() && Executing.IsNull() && Completion.Equals(CompletionState.csCompleted)) // Command was completed normally 
      {
        SetSelectedCommand?.Invoke(Command);
        // Completion is set to idle and synchronized before being set back to completed, so
        // completed is written again as a change from idle. These direct assignments bypass
        // _SetCompletionState, so _Application._Tumalwas is not called.
        Completion = CompletionState.csIdle;
        _Repository._Synchronize();
        Completion = CompletionState.csCompleted;
        Log.InfoFormat("LabControl.Goniometer Command is completed");
        return;
      }

      // Written only when set, so an already-null Executing causes no property write.
      if (!Executing.IsNull())
        Executing = ObjectID.Null;

      SubCommand = ObjectID.Null;
      _Repository._Synchronize();

      // Each read of CheckGoniometer performs a fresh lookup.
      if (CheckGoniometer != null)
      {
        _ExecuteCommand(CheckGoniometer.ObjectID);
      }
      else
      {
        // With no check command, Command is cleared and Completion goes to idle, so the object
        // rests in an empty idle state.
        Command = VELNENEX.Core.Standard.NullObjectID;
        _SetCompletionState(CompletionState.csIdle);
      }

      // Reached on the start-or-idle path only; the two early returns above leave Wait unchanged.
      Wait = false;
      _Repository._Synchronize();
    }

    /// <summary>
    /// Same sequence as the last part of _Start, but with no checks for a running or finished
    /// command, so it always clears Executing and SubCommand and then starts the check command or
    /// goes idle.
    /// </summary>
    public void _Stop()
    {
      Log.InfoFormat("LaborCommunication._Stop");
      if (!Executing.IsNull())
        Executing = ObjectID.Null;
      SubCommand = ObjectID.Null;
      _Repository._Synchronize();

      if (CheckGoniometer != null)
      {
        _ExecuteCommand(CheckGoniometer.ObjectID);
      }
      else
      {
        Command = VELNENEX.Core.Standard.NullObjectID;
        _SetCompletionState(CompletionState.csIdle);
      }

      Wait = false;
      _Repository._Synchronize();
    }

    /// <summary>
    /// Clears the command state and synchronizes once at the end. The abort flag chooses the final
    /// Completion: completed with Abort set, or idle with Abort cleared.
    /// </summary>
    public void _Reset(bool abort)
    {
      // Must run before Command is cleared, since it compares the current Command. For example, if
      // Command equals the check command's ObjectID, DoCheckGoniometer becomes true; after a null
      // Command it becomes false.
      m_DoCheckGoniometer = (CheckGoniometer != null) && (Command.Equals(CheckGoniometer.ObjectID));
      if (!Executing.IsNull())
        Executing = VELNENEX.Core.Standard.NullObjectID;
      if (!Command.IsNull())
        Command = VELNENEX.Core.Standard.NullObjectID;
      // An abort ends in csCompleted rather than idle. _SetCompletionState skips the write and
      // notification when Completion already has that value.
      if (abort)
      {
        Abort = true;
        _SetCompletionState(CompletionState.csCompleted);
      }
      else
      {
        Abort = false;
        _SetCompletionState(CompletionState.csIdle);
      }

      // Status is cleared together with the info fields, so nothing from the previous run stays
      // visible after a reset.
      Status = ObjectID.Null;
      Wait = false;

      ResetInfoFields();

      // This single synchronization publishes every field changed above together.
      _Repository._Synchronize();
    }

    /// <summary>
    /// Clears the run information (program, measurement, total and done time) without touching the
    /// command state or synchronizing. _Reset relies on its own later synchronization.
    /// </summary>
    public void ResetInfoFields()
    {
      Program = ObjectID.Null;
      Measurement = ObjectID.Null;
      TotalTime = VELNENEX.Core.Types.TimeSpan.Zero;
      DoneTime = VELNENEX.Core.Types.TimeSpan.Zero;
    }


    /// <summary>
    /// Moves to csShutdown first, clears any running command, publishes the state, and only then
    /// stops the application's message loop.
    /// </summary>
    public void _Shutdown()
    {
      _SetCompletionState(CompletionState.csShutdown);
      if (!Executing.IsNull())
        Executing = VELNENEX.Core.Standard.NullObjectID;
      // Abort is raised only when a command was still set, so a shutdown with no command leaves
      // Abort unchanged.
      if (!Command.IsNull())
      {
        Abort = true;
        Command = VELNENEX.Core.Standard.NullObjectID;
      }
      Wait = false;
      // Synchronizes before the message loop stops, so the shutdown state is published first.
      _Repository._Synchronize();

      _Application._MessageLoopStop();
    }

    /// <summary>
    /// Sets Executing without synchronizing; the next call to _Synchronize publishes it.
    /// </summary>
    public void _UpdateCommand(ObjectID nextCommand)
    {
      Executing = nextCommand;
    }

    /// <summary>
    /// Publishes the cleared Executing over two synchronize cycles before Completion becomes
    /// completed, then runs one more cycle. This order produces the "Executing null, Completion
    /// csCompleted" state that _Start recognizes as a finished command.
    /// </summary>
    public void _CommandComplete()
    {
      Executing = VELNENEX.Core.Standard.NullObjectID;
      _Wartemal(2);
      _SetCompletionState(CompletionState.csCompleted);
      _Wartemal(1);
    }

    /// <summary>
    /// Clears SubCommand and points Executing back at the main Command, then publishes both with
    /// one synchronize cycle.
    /// </summary>
    public void _SubCommandComplete()
    {
      SubCommand = VELNENEX.Core.Standard.NullObjectID;
      Executing = Command;
      _Wartemal(1);
    }

    /// <summary>
    /// Each pass synchronizes, sleeps 100 ms and pumps pending Windows messages. For example, a
    /// count of 2 blocks for at least 200 ms; zero or a negative count does nothing. DoEvents lets
    /// other queued handlers run while this method is still on the stack.
    /// </summary>
    public void _Wartemal(int count)
    {
      for (int i = 0; i < count; i++)
      {
        _Repository._Synchronize();
        System.Threading.Thread.Sleep(100);
        Application.DoEvents();
      }
    }

    public void _SetCompletionState(ObjectID state)
    {
      // Writing the same state again is skipped, so there is no property write and no _Tumalwas
      // call. For example, idle to idle does nothing. This method does not synchronize.
      if (!Completion.Equals(state))
      {
        Completion = state;
        _Application._Tumalwas();
      }
    }

    /// <summary>
    /// An ID that the repository cannot resolve returns early, leaving Command unchanged and no
    /// handler attached.
    /// </summary>
    public void _ExecuteCommand(ObjectID commandID)
    {
      IObjectProperty cmd = _Repository.tryGetObject(commandID);

      if (cmd is null)
      {
        return;
      }

      // The handler removes itself once completion arrives. Any earlier subscription is removed
      // first, so calling twice before completion still attaches the handler only once.
      _prop_Completion.ValueChanged -= _prop_Completion_ValueChanged;
      _prop_Completion.ValueChanged += _prop_Completion_ValueChanged;

      // Command is set only after the handler is attached, so a completion that follows is
      // handled.
      Command = commandID;
      // The log line names the resolved object's complex type and its name.
      Log.Info("Execute command: " + cmd.ObjectValue._ComplexType.Name + "[" + cmd.ObjectValue.Name + "]");
    }

    /// <summary>
    /// Runs on every Completion change but acts only on csCompleted.
    /// </summary>
    private void _prop_Completion_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
    {
      if (Completion.Equals(CompletionState.csCompleted))
      {
        // Detaches before calling _Reset, so later Completion changes, including the one _Reset
        // makes, no longer reach this handler until _ExecuteCommand attaches it again.
        _prop_Completion.ValueChanged -= _prop_Completion_ValueChanged;

        _Reset(false);
      }
    }

    #region Fields and Properties

    #region SessionID

    /// <summary>
    /// Identifies the field when its property is created through _CreateProperty; every field below
    /// follows the same pattern with its own GUID.
    /// </summary>
    public static readonly Guid _fieldID_SessionID = new Guid("0e6e8e9c-a486-4ddf-a4e1-d5a1237c8cd1");

    /// <summary>
    /// Creates the repository property on the first get and reuses it afterwards.
    /// </summary>
    public virtual IValueProperty<Guid> _prop_SessionID
    {
      get
      {
        if (_m_prop_SessionID == null)
        {
          _CreateProperty<IValueProperty<Guid>>(_fieldID_SessionID, ref _m_prop_SessionID);
        }
        return _m_prop_SessionID;
      }
      // Assigning replaces the backing property object. Assigning null makes the next get create a
      // new one through _CreateProperty.
      set { _m_prop_SessionID = value; }
    }

    private IValueProperty<Guid> _m_prop_SessionID;

    /// <summary>
    /// Reads and writes go straight through to the repository property's Value.
    /// </summary>
    public Guid SessionID
    {
      get
      {
        return _prop_SessionID.Value;
      }
      set
      {
        _prop_SessionID.Value = value;
      }
    }

    #endregion SessionID

    #region Command

    public static readonly Guid _fieldID_Command = new Guid("b5f4c724-db97-4c6e-b3ed-1589e8e1cad7");

    public virtual IValueProperty<ObjectID> _prop_Command
    {
      get
      {
        if (_m_prop_Command == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Command, ref _m_prop_Command);
        }
        return _m_prop_Command;
      }
      set { _m_prop_Command = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Command;

    /// <summary>
    /// Set by _ExecuteCommand; cleared by _Start, _Stop, _Reset and _Shutdown.
    /// </summary>
    public ObjectID Command
    {
      get
      {
        return _prop_Command.Value;
      }
      set
      {
        _prop_Command.Value = value;
      }
    }

    #endregion Command

    #region SubCommand

    public static readonly Guid _fieldID_SubCommand = new Guid("4010a762-aaa4-4193-bf57-7c66375eee70");

    public virtual IValueProperty<ObjectID> _prop_SubCommand
    {
      get
      {
        if (_m_prop_SubCommand == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_SubCommand, ref _m_prop_SubCommand);
        }
        return _m_prop_SubCommand;
      }
      set { _m_prop_SubCommand = value; }
    }

    private IValueProperty<ObjectID> _m_prop_SubCommand;

    /// <summary>
    /// Cleared at start, stop and sub-command completion; no method here sets it to a non-null
    /// value.
    /// </summary>
    public ObjectID SubCommand
    {
      get
      {
        return _prop_SubCommand.Value;
      }
      set
      {
        _prop_SubCommand.Value = value;
      }
    }

    #endregion SubCommand

    #region Executing

    public static readonly Guid _fieldID_Executing = new Guid("6e0ab6e4-09f7-4873-a016-2334f283c707");

    public virtual IValueProperty<ObjectID> _prop_Executing
    {
      get
      {
        if (_m_prop_Executing == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Executing, ref _m_prop_Executing);
        }
        return _m_prop_Executing;
      }
      set { _m_prop_Executing = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Executing;

    /// <summary>
    /// Set by _UpdateCommand, reset to Command by _SubCommandComplete, and cleared on completion,
    /// start, stop, reset and shutdown.
    /// </summary>
    public ObjectID Executing
    {
      get
      {
        return _prop_Executing.Value;
      }
      set
      {
        _prop_Executing.Value = value;
      }
    }

    #endregion Executing

    #region Abort

    public static readonly Guid _fieldID_Abort = new Guid("a9170b98-8e3e-4445-afa3-bf5f55c996ff");

    public virtual IValueProperty<bool> _prop_Abort
    {
      get
      {
        if (_m_prop_Abort == null)
        {
          _CreateProperty<IValueProperty<bool>>(_fieldID_Abort, ref _m_prop_Abort);
        }
        return _m_prop_Abort;
      }
      set { _m_prop_Abort = value; }
    }

    private IValueProperty<bool> _m_prop_Abort;

    /// <summary>
    /// True after an aborting _Reset, and after _Shutdown when a command was still set; false after
    /// a normal _Reset.
    /// </summary>
    public bool Abort
    {
      get
      {
        return _prop_Abort.Value;
      }
      set
      {
        _prop_Abort.Value = value;
      }
    }

    #endregion Abort

    #region Wait

    public static readonly Guid _fieldID_Wait = new Guid("869e4f13-139b-41b9-b97c-b678da7b4fe2");

    public virtual IValueProperty<bool> _prop_Wait
    {
      get
      {
        if (_m_prop_Wait == null)
        {
          _CreateProperty<IValueProperty<bool>>(_fieldID_Wait, ref _m_prop_Wait);
        }
        return _m_prop_Wait;
      }
      set { _m_prop_Wait = value; }
    }

    private IValueProperty<bool> _m_prop_Wait;

    /// <summary>
    /// Cleared by _Start, _Stop, _Reset and _Shutdown; nothing here sets it to true.
    /// </summary>
    public bool Wait
    {
      get
      {
        return _prop_Wait.Value;
      }
      set
      {
        _prop_Wait.Value = value;
      }
    }

    #endregion Wait

    #region Completion

    public static readonly Guid _fieldID_Completion = new Guid("d756ff2e-ad4d-4b1d-a1a8-97df08266305");

    public virtual IValueProperty<ObjectID> _prop_Completion
    {
      get
      {
        if (_m_prop_Completion == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Completion, ref _m_prop_Completion);
        }
        return _m_prop_Completion;
      }
      set { _m_prop_Completion = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Completion;

    /// <summary>
    /// Holds the CompletionState IDs used here: csIdle, csExecuting, csCompleted and csShutdown.
    /// Direct assignment skips the _Tumalwas notification that _SetCompletionState adds.
    /// </summary>
    public ObjectID Completion
    {
      get
      {
        return _prop_Completion.Value;
      }
      set
      {
        _prop_Completion.Value = value;
      }
    }

    #endregion Completion

    #region Status

    public static readonly Guid _fieldID_Status = new Guid("aad4b247-968e-40b5-b68f-b8b2b9755929");

    public virtual IValueProperty<ObjectID> _prop_Status
    {
      get
      {
        if (_m_prop_Status == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Status, ref _m_prop_Status);
        }
        return _m_prop_Status;
      }
      set { _m_prop_Status = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Status;

    /// <summary>
    /// Cleared by _Reset; LaborStatus._ToString turns such IDs into text.
    /// </summary>
    public ObjectID Status
    {
      get
      {
        return _prop_Status.Value;
      }
      set
      {
        _prop_Status.Value = value;
      }
    }

    #endregion Status

    #region Message

    public static readonly Guid _fieldID_Message = new Guid("e03fe718-db6c-40f4-8c15-f2cc30f41606");

    public virtual IValueProperty<string> _prop_Message
    {
      get
      {
        if (_m_prop_Message == null)
        {
          _CreateProperty<IValueProperty<string>>(_fieldID_Message, ref _m_prop_Message);
        }
        return _m_prop_Message;
      }
      set { _m_prop_Message = value; }
    }

    private IValueProperty<string> _m_prop_Message;

    public string Message
    {
      get
      {
        return _prop_Message.Value;
      }
      set
      {
        _prop_Message.Value = value;
      }
    }

    #endregion Message

    #region ProcessNode

    public static readonly Guid _fieldID_ProcessNode = new Guid("117487f2-0a65-49ac-8aed-de7e2eddf16c");

    public virtual IValueProperty<string> _prop_ProcessNode
    {
      get
      {
        if (_m_prop_ProcessNode == null)
        {
          _CreateProperty<IValueProperty<string>>(_fieldID_ProcessNode, ref _m_prop_ProcessNode);
        }
        return _m_prop_ProcessNode;
      }
      set { _m_prop_ProcessNode = value; }
    }

    private IValueProperty<string> _m_prop_ProcessNode;

    public string ProcessNode
    {
      get
      {
        return _prop_ProcessNode.Value;
      }
      set
      {
        _prop_ProcessNode.Value = value;
      }
    }

    #endregion ProcessNode

    #region ProcessID

    public static readonly Guid _fieldID_ProcessID = new Guid("131172a3-f3aa-4597-abfb-de69da85ddcc");

    public virtual IValueProperty<int> _prop_ProcessID
    {
      get
      {
        if (_m_prop_ProcessID == null)
        {
          _CreateProperty<IValueProperty<int>>(_fieldID_ProcessID, ref _m_prop_ProcessID);
        }
        return _m_prop_ProcessID;
      }
      set { _m_prop_ProcessID = value; }
    }

    private IValueProperty<int> _m_prop_ProcessID;

    public int ProcessID
    {
      get
      {
        return _prop_ProcessID.Value;
      }
      set
      {
        _prop_ProcessID.Value = value;
      }
    }

    #endregion ProcessID

    #region UserID

    public static readonly Guid _fieldID_UserID = new Guid("9a7e67e7-0715-450b-9cb1-1262c285ae6d");

    public virtual IValueProperty<ObjectID> _prop_UserID
    {
      get
      {
        if (_m_prop_UserID == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_UserID, ref _m_prop_UserID);
        }
        return _m_prop_UserID;
      }
      set { _m_prop_UserID = value; }
    }

    private IValueProperty<ObjectID> _m_prop_UserID;

    public ObjectID UserID
    {
      get
      {
        return _prop_UserID.Value;
      }
      set
      {
        _prop_UserID.Value = value;
      }
    }

    #endregion UserID

    #region ActiveConnection

    public static readonly Guid _fieldID_ActiveConnection = new Guid("827145c8-fbb6-4240-aa0e-a0b0d0e6dc55");

    public virtual IValueProperty<string> _prop_ActiveConnection
    {
      get
      {
        if (_m_prop_ActiveConnection == null)
        {
          _CreateProperty<IValueProperty<string>>(_fieldID_ActiveConnection, ref _m_prop_ActiveConnection);
        }
        return _m_prop_ActiveConnection;
      }
      set { _m_prop_ActiveConnection = value; }
    }

    private IValueProperty<string> _m_prop_ActiveConnection;

    /// <summary>
    /// Must be non-empty for ConnectionEstablished to report true.
    /// </summary>
    public string ActiveConnection
    {
      get
      {
        return _prop_ActiveConnection.Value;
      }
      set
      {
        _prop_ActiveConnection.Value = value;
      }
    }

    #endregion ActiveConnection

    #region Measurement

    public static readonly Guid _fieldID_Measurement = new Guid("d765a9b4-651a-42ce-873f-105b296072c7");

    public virtual IValueProperty<ObjectID> _prop_Measurement
    {
      get
      {
        if (_m_prop_Measurement == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Measurement, ref _m_prop_Measurement);
        }
        return _m_prop_Measurement;
      }
      set { _m_prop_Measurement = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Measurement;

    /// <summary>
    /// Cleared, together with Program, TotalTime and DoneTime, by ResetInfoFields.
    /// </summary>
    public ObjectID Measurement
    {
      get
      {
        return _prop_Measurement.Value;
      }
      set
      {
        _prop_Measurement.Value = value;
      }
    }

    #endregion Measurement

    #region Program

    public static readonly Guid _fieldID_Program = new Guid("37512d5b-f7f1-4f64-9d2d-fbaec536f07b");

    public virtual IValueProperty<ObjectID> _prop_Program
    {
      get
      {
        if (_m_prop_Program == null)
        {
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Program, ref _m_prop_Program);
        }
        return _m_prop_Program;
      }
      set { _m_prop_Program = value; }
    }

    private IValueProperty<ObjectID> _m_prop_Program;

    public ObjectID Program
    {
      get
      {
        return _prop_Program.Value;
      }
      set
      {
        _prop_Program.Value = value;
      }
    }

    #endregion Program

    #region TotalTime

    public static readonly Guid _fieldID_TotalTime = new Guid("9925ca67-f5cb-4245-ab1c-065695a81519");

    public virtual IValueProperty<TimeSpan> _prop_TotalTime
    {
      get
      {
        if (_m_prop_TotalTime == null)
        {
          _CreateProperty<IValueProperty<TimeSpan>>(_fieldID_TotalTime, ref _m_prop_TotalTime);
        }
        return _m_prop_TotalTime;
      }
      set { _m_prop_TotalTime = value; }
    }

    private IValueProperty<TimeSpan> _m_prop_TotalTime;

    public TimeSpan TotalTime
    {
      get
      {
        return _prop_TotalTime.Value;
      }
      set
      {
        _prop_TotalTime.Value = value;
      }
    }

    #endregion TotalTime

    #region DoneTime

    public static readonly Guid _fieldID_DoneTime = new Guid("45a9f8d0-bd52-4383-9d22-70c5e2466a92");

    public virtual IValueProperty<TimeSpan> _prop_DoneTime
    {
      get
      {
        if (_m_prop_DoneTime == null)
        {
          _CreateProperty<IValueProperty<TimeSpan>>(_fieldID_DoneTime, ref _m_prop_DoneTime);
        }
        return _m_prop_DoneTime;
      }
      set { _m_prop_DoneTime = value; }
    }

    private IValueProperty<TimeSpan> _m_prop_DoneTime;

    public TimeSpan DoneTime
    {
      get
      {
        return _prop_DoneTime.Value;
      }
      set
      {
        _prop_DoneTime.Value = value;
      }
    }

    #endregion DoneTime

    #region DebugMask

    public static readonly Guid _fieldID_DebugMask = new Guid("6df5edea-9376-4240-8736-a3761c1a7dc3");

    public virtual IValueProperty<int> _prop_DebugMask
    {
      get
      {
        if (_m_prop_DebugMask == null)
        {
          _CreateProperty<IValueProperty<int>>(_fieldID_DebugMask, ref _m_prop_DebugMask);
        }
        return _m_prop_DebugMask;
      }
      set { _m_prop_DebugMask = value; }
    }

    private IValueProperty<int> _m_prop_DebugMask;

    /// <summary>
    /// Holds a plain integer value read and written through the repository, like the other value
    /// fields.
    /// </summary>
    public int DebugMask
    {
      get
      {
        return _prop_DebugMask.Value;
      }
      set
      {
        _prop_DebugMask.Value = value;
      }
    }

    #endregion DebugMask

    #endregion
  }
}
