/*
 * Lets a user move a goniometer's moving table from a dialog. Execute takes the goniometer from
 * the laboratory and runs a blocking message loop. During that loop, each change of the ActionKey
 * property is looked up in a string table and sent to a handler. A handler can step one axis,
 * raise the step size, move to typed coordinates, or set or clear a stored offset. After every key
 * the table position is read back into the X, Y and Z properties for display. The key subscription
 * and the goniometer's tele-control mode are active only between the prepare and finalize steps
 * around the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELNENEX.Core;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using Tools.Lighting;
using Tools.General;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// command "AdjustMovingTable/x+/x-/y+/y-/z+/z-/stepsize/ok:
    /// 
    /// geht auf x,y +/- und erhöht stepsize um jeweils 1cm.
    /// Max stepsize == 5, Min stepsize==1
    ///
    /// </summary>
    /// 
    public class AdjustMovingTable : Command
    {
        /// <summary>
        /// One logger for this class, named after the declaring type found through reflection; it
        /// traces each incoming ActionKey.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// _ClassIDString is a const, so its value is already fixed here even though it is declared
        /// on the next line; new hides the base class's _ClassID.
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public const string _ClassIDString = "b7f38942-795d-4870-87e9-9965a7881a46";

        //<FieldID name="_Message" datatype="VELNENEX.ValueProperty`1[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="3677b442-f61e-438c-9a1a-547d7db28806"/>
        public readonly static Guid _fieldID_Message = new Guid("3677b442-f61e-438c-9a1a-547d7db28806");

        /// <summary>
        /// Maps lowercased action keys to handlers; filled once in the constructor and read only by
        /// _prop_ActionKey_ValueChanged.
        /// </summary>
        private Dictionary<string, AdjustMovingTableMethodDelegate> m_Methods;
        /// <summary>
        /// Handlers take no arguments and act on m_Gonio and this command's properties; the
        /// dispatcher ignores the bool they return.
        /// </summary>
        private delegate bool AdjustMovingTableMethodDelegate();

        /// <summary>
        /// Assigned in Execute from the laboratory; until then it is null, which the key handler
        /// checks before dispatching.
        /// </summary>
        private ILaborGoniometer m_Gonio;
        /// <summary>
        /// Disposed and cleared in _FinalizeAdjustMovingTable when it is set.
        /// </summary>
        protected System.Threading.Timer m_ShowPositionTimer;

        private const float m_MinStep = 1f;
        private const float m_MaxStep = 5f;

        public AdjustMovingTable(IComplexProperty parent)
            : base(parent)
        {
            m_Gonio = null;

            // Several keys share a handler: 'cancel' and 'ok' both end the message loop, and each
            // direction has a word and an axis alias. The signs, traced through the handlers:
            // 'left' and 'x-' step X by -1, and 'right' and 'x+' by +1. 'forth' and 'y+' step Y by
            // -1, and 'back' and 'y-' by +1. 'up' and 'z+' step Z by +1, and 'down' and 'z-' by
            // -1. Keys must be written lowercase here because lookups lowercase the incoming key.
            m_Methods = new CommandTable<string, AdjustMovingTableMethodDelegate>()
                { 
                    { "cancel", _StopMessageLoop },
                    { "ok", _StopMessageLoop },
                    { "left", _Xminus },
                    { "right", _Xplus },
                    { "forth", _Yminus },
                    { "back", _Yplus },
                    { "down", _Zplus },
                    { "up", _Zminus },
                    { "stepsize", _Stepsize },
                    { "moveto", _MoveTo },
                    { "x-", _Xminus },
                    { "x+", _Xplus },
                    { "y-", _Yplus }, 
                    { "y+", _Yminus },
                    { "z-", _Zplus }, 
                    { "z+", _Zminus },
                    { "zero", _Zero } ,
                    { "reset", _Reset },
                    { "save", _Save }
                };
        }

        /// <summary>
        /// Returns csError at once, without starting or stopping the command, when the laboratory
        /// is not a goniometer. Otherwise the result comes from StopExecuting after the dialog
        /// session.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            m_Gonio = labor as ILaborGoniometer;
            if (m_Gonio == null)
            {
                return CommandState.csError;
            }

            // The dialog runs only when StartExecuting accepts the goniometer; StopExecuting is
            // called in both cases.
            if (StartExecuting(m_Gonio))
            {
                _Application._MessageLoopReset();

                _PrepareAdjustMovingTable(labor);

                // _MessageLoopRun blocks until a handler such as _StopMessageLoop calls
                // _MessageLoopStop; meanwhile all work happens in the ActionKey change handler.
                _Application._MessageLoopRun();

                // Runs after the loop returns and undoes the subscription and tele-control started
                // in _PrepareAdjustMovingTable.
                _FinalizeAdjustMovingTable(labor);

                // 'ok' and 'cancel' both only stop the loop, so whether csDone is set depends
                // solely on the laboratory's abort flag.
                if (!labor._AbortCommand())
                {
                    m_ExecuteState = CommandState.csDone;
                }
            }

            return StopExecuting(labor);
        }

        /// <summary>
        /// Subscribes to ActionKey before tele-control is enabled, so no key change after the mode
        /// switch is missed.
        /// </summary>
        protected virtual void _PrepareAdjustMovingTable(ILaboratory labor)
        {
            _prop_ActionKey.ValueChanged += new ValueChangedEventHandler(_prop_ActionKey_ValueChanged);

            m_Gonio._StartStopTeleControlAdjustMovingTable(true);
            _ShowTablePosition();
            // The completion state is set last, after the first position read, so the dialog opens
            // with X, Y and Z already filled.
            labor._SetCompletionState(CompletionState.csShowDialog);
        }

        /// <summary>
        /// Dispatches one key press, and null or empty keys are ignored entirely. A key that is not
        /// in m_Methods still refreshes the position. Example: ActionKey 'X+' is lowercased to
        /// 'x+', _Xplus steps X by +1, then X, Y and Z are read again.
        /// </summary>
        private void _prop_ActionKey_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ActionKey))
            {
                Log.DebugFormat( "AdjustMovingTable: ActionKey={0}", ActionKey );

                AdjustMovingTableMethodDelegate mtd;
                // The handler's bool result is discarded, so a failed _MoveTo is not reported
                // here.
                if (m_Methods.TryGetValue(ActionKey.ToLower(), out mtd) &&
                    mtd != null && m_Gonio != null)
                {
                    mtd.Invoke();
                }
                _ShowTablePosition();
            }
        }

        /// <summary>
        /// Reverses the prepare step. It stops the timer and detaches the key handler, so later
        /// ActionKey changes no longer move the table. It then switches tele-control off and
        /// returns the laboratory to the executing state. It relies on m_Gonio having been set by
        /// Execute.
        /// </summary>
        protected virtual void _FinalizeAdjustMovingTable(ILaboratory labor)
        {
            if (m_ShowPositionTimer != null)
            {
                m_ShowPositionTimer.Dispose(); 
                m_ShowPositionTimer = null;
            }
            _prop_ActionKey.ValueChanged -= _prop_ActionKey_ValueChanged;
           
            m_Gonio._StartStopTeleControlAdjustMovingTable(false);
            labor._SetCompletionState(CompletionState.csExecuting);
        }

        /// <summary>
        /// Ends the blocking _MessageLoopRun in Execute, which then runs the finalize step.
        /// </summary>
        private bool _StopMessageLoop()
        {
            _Application._MessageLoopStop();
            return true;
        }

        /// <summary>
        /// Each stepping handler passes only an axis letter and a sign to _MoveXYZstep.
        /// </summary>
        private bool _Xminus()
        {
            m_Gonio._MoveXYZstep('X', -1);
            return true;
        }

        private bool _Xplus()
        {
            m_Gonio._MoveXYZstep('X', +1);
            return true;
        }

        private bool _Yminus()
        {
            m_Gonio._MoveXYZstep('Y', -1);
            return true;
        }

        private bool _Yplus()
        {
            m_Gonio._MoveXYZstep('Y', +1);
            return true;
        }

        /// <summary>
        /// Sends +1 on Z; reached by 'up' and 'z+'.
        /// </summary>
        private bool _Zminus()
        {
            m_Gonio._MoveXYZstep('Z', +1);
            return true;
        }

        /// <summary>
        /// Sends -1 on Z; reached by 'down' and 'z-'.
        /// </summary>
        private bool _Zplus()
        {
            m_Gonio._MoveXYZstep('Z', -1);
            return true;
        }

        /// <summary>
        /// Asks the goniometer to raise the step size by 1 on each press; this class applies no
        /// limit itself.
        /// </summary>
        private bool _Stepsize()
        {
            m_Gonio._IncreaseStepSize(1);
            return true;
        }

        /// <summary>
        /// Clears the typed target: X and Y become 0, and Z becomes 0 in relative mode or 100 in
        /// absolute mode. Only the input fields change; the table does not move until 'moveto'.
        /// </summary>
        private bool _Zero()
        {
            Xinput = 0;
            Yinput = 0;
            if (Relative)
            {
                Zinput = 0;
            }
            else
            {
                Zinput = 100;
            }
            return true;
        }

        /// <summary>
        /// Sends Xinput, Yinput and Zinput either as a relative move or as absolute coordinates, as
        /// chosen by Relative, and returns the goniometer's success flag.
        /// </summary>
        private bool _MoveTo()
        {
            if (Relative)
            {
                return m_Gonio._GotoXYZrelPosition( Xinput, Yinput, Zinput );
            }
            else
            {
                return m_Gonio._GotoXYZabsPosition( Xinput, Yinput, Zinput );
            }
        }

        /// <summary>
        /// Clears the goniometer's stored XYZ offset to zero.
        /// </summary>
        private bool _Reset()
        {
            m_Gonio._SetXYZoffset(0, 0, 0);
            return true;
        }

        /// <summary>
        /// Stores the last displayed X, Y and Z as the goniometer's offset; these are current
        /// because _ShowTablePosition refreshes them after every key.
        /// </summary>
        private bool _Save()
        {
            m_Gonio._SetXYZoffset(X,Y,Z);
            return true;
        }

        /// <summary>
        /// Reads the table position and copies it into X, Y and Z; if the result is not a
        /// ResultTable, the previous values stay as they were.
        /// </summary>
        private void _ShowTablePosition()
        {
            var p = m_Gonio._ReadTablePosition() as ResultTable;
            if (p != null)
            {
                X = p.X;
                Y = p.Y;
                Z = p.Z;
            }
        }

        //<FieldID name="_Message" datatype="VELNENEX.ValueProperty`1[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="3677b442-f61e-438c-9a1a-547d7db28806"/>
        public virtual VELNENEX.Core.IValueProperty<string> _prop_Message
        {
            // Created on first read through _CreateProperty with the field GUID, then cached; the
            // setter replaces the cached instance, and assigning null makes the next read create a
            // new one.
            get
            {
                if (_m_prop_Message == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Message, ref _m_prop_Message);

                return _m_prop_Message;
            }
            set
            {
                _m_prop_Message = value;
            }
        }
        private VELNENEX.Core.IValueProperty<string> _m_prop_Message = null;

        /// <summary>
        /// Reads and writes the Value of _prop_Message, creating the property on first access.
        /// </summary>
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

        //<FieldID name="_X" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="af2372a5-1f56-4f54-ade5-3ff88c5ef8fb"/>
        public readonly static Guid _fieldID_X = new Guid("af2372a5-1f56-4f54-ade5-3ff88c5ef8fb");

        //<FieldID name="_Y" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="54c69b4e-8e48-4af3-820d-fa9be3e2d77b"/>
        public readonly static Guid _fieldID_Y = new Guid("54c69b4e-8e48-4af3-820d-fa9be3e2d77b");

        //<FieldID name="_Z" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="2d772ae0-accb-42c4-9270-6dcc937b6153"/>
        public readonly static Guid _fieldID_Z = new Guid("2d772ae0-accb-42c4-9270-6dcc937b6153");

        //<FieldID name="_Xinput" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="c697202f-8d73-4124-bf53-4cea27fc3ec1"/>
        public readonly static Guid _fieldID_Xinput = new Guid("c697202f-8d73-4124-bf53-4cea27fc3ec1");

        //<FieldID name="_Yinput" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="7e84ccb8-ec55-43c0-b93c-84d778d58f9e"/>
        public readonly static Guid _fieldID_Yinput = new Guid("7e84ccb8-ec55-43c0-b93c-84d778d58f9e");

        //<FieldID name="_Zinput" datatype="VELNENEX.ValueProperty`1[[System.Single, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="89832984-4941-4f0e-a83d-f0003ddcc1b3"/>
        public readonly static Guid _fieldID_Zinput = new Guid("89832984-4941-4f0e-a83d-f0003ddcc1b3");

        //<FieldID name="_Xactive" datatype="VELNENEX.ValueProperty`1[[System.Boolean, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="c8d2425c-1256-4b69-ba71-609d6a02cf60"/>
        public readonly static Guid _fieldID_Xactive = new Guid("c8d2425c-1256-4b69-ba71-609d6a02cf60");

        //<FieldID name="_Yactive" datatype="VELNENEX.ValueProperty`1[[System.Boolean, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="f8bfc88a-70f9-4dde-b465-add70ce3c187"/>
        public readonly static Guid _fieldID_Yactive = new Guid("f8bfc88a-70f9-4dde-b465-add70ce3c187");

        //<FieldID name="_Zactive" datatype="VELNENEX.ValueProperty`1[[System.Boolean, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="d9ab519e-ec47-4f48-9847-b9aa63ba347b"/>
        public readonly static Guid _fieldID_Zactive = new Guid("d9ab519e-ec47-4f48-9847-b9aa63ba347b");

        //<FieldID name="_Relative" datatype="VELNENEX.ValueProperty`1[[System.Boolean, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]" guid="d4695098-70ca-486e-ad2d-e2f3938f5b48"/>
        public readonly static Guid _fieldID_Relative = new Guid("d4695098-70ca-486e-ad2d-e2f3938f5b48");

        /// <summary>
        /// Same lazy pattern as _prop_Message: created from _fieldID_X on first read and cached
        /// afterwards.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_X
        {
            get
            {
                if (_m_prop_X == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_X, ref _m_prop_X);

                return _m_prop_X;
            }
            set
            {
                _m_prop_X = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_X = null;

        /// <summary>
        /// Table X as last read by _ShowTablePosition; _Save passes it on as the X offset.
        /// </summary>
        public float X
        {
            get
            {
                return _prop_X.Value;
            }
            set
            {
                _prop_X.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Y
        {
            get
            {
                if (_m_prop_Y == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Y, ref _m_prop_Y);

                return _m_prop_Y;
            }
            set
            {
                _m_prop_Y = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Y = null;

        public float Y
        {
            get
            {
                return _prop_Y.Value;
            }
            set
            {
                _prop_Y.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Z
        {
            get
            {
                if (_m_prop_Z == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Z, ref _m_prop_Z);

                return _m_prop_Z;
            }
            set
            {
                _m_prop_Z = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Z = null;

        /// <summary>
        /// Table Z as last read by _ShowTablePosition; _Save passes it on as the Z offset.
        /// </summary>
        public float Z
        {
            get
            {
                return _prop_Z.Value;
            }
            set
            {
                _prop_Z.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Xinput
        {
            get
            {
                if (_m_prop_Xinput == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Xinput, ref _m_prop_Xinput);

                return _m_prop_Xinput;
            }
            set
            {
                _m_prop_Xinput = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Xinput = null;

        /// <summary>
        /// Typed X target for 'moveto'; 'zero' sets it to 0.
        /// </summary>
        public float Xinput
        {
            get
            {
                return _prop_Xinput.Value;
            }
            set
            {
                _prop_Xinput.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Yinput
        {
            get
            {
                if (_m_prop_Yinput == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Yinput, ref _m_prop_Yinput);

                return _m_prop_Yinput;
            }
            set
            {
                _m_prop_Yinput = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Yinput = null;

        /// <summary>
        /// Typed Y target for 'moveto'; 'zero' sets it to 0.
        /// </summary>
        public float Yinput
        {
            get
            {
                return _prop_Yinput.Value;
            }
            set
            {
                _prop_Yinput.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Zinput
        {
            get
            {
                if (_m_prop_Zinput == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Zinput, ref _m_prop_Zinput);

                return _m_prop_Zinput;
            }
            set
            {
                _m_prop_Zinput = value;
            }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Zinput = null;

        /// <summary>
        /// Typed Z target for 'moveto'; 'zero' sets it to 0 or 100 depending on Relative.
        /// </summary>
        public float Zinput
        {
            get
            {
                return _prop_Zinput.Value;
            }
            set
            {
                _prop_Zinput.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<bool> _prop_Xactive
        {
            get
            {
                if (_m_prop_Xactive == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_Xactive, ref _m_prop_Xactive);

                return _m_prop_Xactive;
            }
            set
            {
                _m_prop_Xactive = value;
            }
        }
        private VELNENEX.Core.IValueProperty<bool> _m_prop_Xactive = null;

        public bool Xactive
        {
            get
            {
                return _prop_Xactive.Value;
            }
            set
            {
                _prop_Xactive.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<bool> _prop_Yactive
        {
            get
            {
                if (_m_prop_Yactive == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_Yactive, ref _m_prop_Yactive);

                return _m_prop_Yactive;
            }
            set
            {
                _m_prop_Yactive = value;
            }
        }
        private VELNENEX.Core.IValueProperty<bool> _m_prop_Yactive = null;

        public bool Yactive
        {
            get
            {
                return _prop_Yactive.Value;
            }
            set
            {
                _prop_Yactive.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<bool> _prop_Zactive
        {
            get
            {
                if (_m_prop_Zactive == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_Zactive, ref _m_prop_Zactive);

                return _m_prop_Zactive;
            }
            set
            {
                _m_prop_Zactive = value;
            }
        }
        private VELNENEX.Core.IValueProperty<bool> _m_prop_Zactive = null;

        public bool Zactive
        {
            get
            {
                return _prop_Zactive.Value;
            }
            set
            {
                _prop_Zactive.Value = value;
            }
        }

        /// <summary>
        /// Lazily created from _fieldID_Relative like the other value properties.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_Relative
        {
            get
            {
                if (_m_prop_Relative == null)
                    _CreateProperty<VELNENEX.Core.IValueProperty<bool>>(_fieldID_Relative, ref _m_prop_Relative);

                return _m_prop_Relative;
            }
            set
            {
                _m_prop_Relative = value;
            }
        }
        private VELNENEX.Core.IValueProperty<bool> _m_prop_Relative = null;

        /// <summary>
        /// Chooses relative or absolute movement in _MoveTo and the Z default in _Zero; it is read
        /// at the moment of each key press.
        /// </summary>
        public bool Relative
        {
            get
            {
                return _prop_Relative.Value;
            }
            set
            {
                _prop_Relative.Value = value;
            }
        }
    }
}
