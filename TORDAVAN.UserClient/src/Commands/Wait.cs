/*
 * Implements a wait command that holds Execute inside the application's message loop. The loop
 * ends when a set time passes, StopWaiting is set, or the command is aborted. _PrepareWaiting
 * subscribes to StopWaiting changes and starts a thread-pool timer. TimerTick measures elapsed
 * time, posts DoneTime and RestTime to the application thread, and stops the loop once finished.
 * _FinalizeWaiting disposes the timer and removes the subscription, so the prepare, run, finalize
 * order in Execute must be kept.
 */
namespace TORDAVAN.UserClient.Commands
{
    using System;
    using System.Reflection;
    using System.Threading;

    using log4net;

    using VELNENEX.Core;
    using VELNENEX.Core.Types;

    using TORDAVAN.General;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using DateTime = System.DateTime;
    using TimeSpan = System.TimeSpan;

    public class Wait : Command
        , IWaitCommand
    {
        // static members
        //
        public static readonly ObjectID _ClassID = new VELNENEX.Core.ObjectID("7e4117e5-4711-c1a5-0109-000000000001");
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly Guid _fieldID_WaitTime = new Guid("7e4117e5-4711-f1ed-0109-000000000001");
        public static readonly Guid _fieldID_RestTime = new Guid("ccaf0546-86eb-4317-9ef6-c750ca3588b0");
        public static readonly Guid _fieldID_StopWaiting = new Guid("3d938a35-8474-487c-859c-841ab0cd67f6");
        public static readonly Guid _fieldID_Message = new Guid("c33bedfb-7fb9-4e14-8855-3c252abe90d4");

        private TimeSpan m_doneTime;
        private DateTime m_startTime;
        protected TimeSpan m_WaitingTime;
        protected System.Threading.Timer m_WaitTimer;
        private int m_WaitingStepMsecs;
        private bool m_timerCallback_entered;
        private bool m_StopWaiting;

        private IValueProperty<TimeSpan> _m_prop_WaitTime;
        private IValueProperty<TimeSpan> _m_prop_RestTime;
        private IValueProperty<bool> _m_prop_StopWaiting;
        private IValueProperty<string> _m_prop_Message;


        public Wait(IComplexProperty parent) : base( parent)
        {
            // Tick interval and first due time, in milliseconds.
            this.m_WaitingStepMsecs = 1000;
        }

        public override void _Initialize()
        {
            base._Initialize();
        }
        
        public override ObjectID Execute(ILaboratory labor)
        {
            // _MessageLoopRun returns only after TimerTick calls _MessageLoopStop.
            if ( this.StartExecuting( labor))
            {
                this._Application._MessageLoopReset();

                this._PrepareWaiting(labor);

                this._Application._MessageLoopRun();

                this._FinalizeWaiting(labor);

                // An aborted wait still finalizes but is not marked done.
                if ( labor._AbortCommand() == false)
                {
                    this.m_ExecuteState = CommandState.csDone;
                }
            }
            return(this.StopExecuting( labor));
        }
        /// <summary>
        /// Sets the property, not the field, so the ValueChanged handler copies it into
        /// m_StopWaiting for the timer thread. That handler is attached only while waiting.
        /// </summary>
        public override void SkipCommand()
        {
            this.StopWaiting = true;

            this._Repository._Synchronize();
        }

        protected virtual void _PrepareWaiting(ILaboratory gonio)
        {
            // Both flags are cleared before subscribing, so a stop left from an earlier run cannot
            // end this one.
            this.m_StopWaiting = false;
            this.StopWaiting = false;
            this._prop_StopWaiting.ValueChanged += this._prop_StopWaiting_ValueChanged;

            this.m_timerCallback_entered = false;
            this.m_doneTime = new TimeSpan();
            this.m_startTime = DateTime.Now;

            // A zero or negative WaitTime becomes one day, so the wait then ends through
            // StopWaiting or abort.
            if(0.0 < this.WaitTime.TotalSeconds)
            {
                this.m_WaitingTime = this.WaitTime;
            }        
            else
            {
                this.m_WaitingTime = new TimeSpan(1, 0, 0, 0);
            }
            this.DoneTime = TimeSpan.Zero; 

            gonio._SetCompletionState(CompletionState.csWaiting);
            // The first tick comes one step after start, then one every step.
            this.m_WaitTimer = new System.Threading.Timer(new TimerCallback(this.TimerTick), null, this.m_WaitingStepMsecs, this.m_WaitingStepMsecs);
        }
        protected virtual void _FinalizeWaiting(ILaboratory gonio)
        {
            if (this.m_WaitTimer != null)
            {
                // The timer is stopped and disposed before the handler is detached.
                this.m_WaitTimer.Change(0, 0);
                this.m_WaitTimer.Dispose();
                this.m_WaitTimer = null;
            }
            this._prop_StopWaiting.ValueChanged -= this._prop_StopWaiting_ValueChanged;

            gonio._SetCompletionState(CompletionState.csExecuting);
        }

        private void _prop_StopWaiting_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            this.m_StopWaiting = this.StopWaiting;
        }

        private void TimerTick(object stateinfo)
        {
            // The flag skips overlapping ticks. Once a tick decides to finish, the flag stays set,
            // so later ticks do nothing.
            if(this.m_timerCallback_entered == false)
            {
                this.m_timerCallback_entered = true;

                this.m_doneTime = DateTime.Now.Subtract(this.m_startTime);
                // Finishing needs elapsed time strictly above the wait; equal values wait one more
                // tick.
                bool finishedOperation = (this.m_StopWaiting || (this.m_WaitingTime.TotalSeconds < this.m_doneTime.TotalSeconds));

                this._Application.BeginInvoke(new Action(() =>
                {
                    this.DoneTime = this.m_doneTime;
                    // Example: a 10 s wait after 3.2 s elapsed gives RestTime 10 - 3.2 + 1 = 7.8 +
                    // 1 = 8.8 s.
                    this.RestTime = this.m_WaitingTime.Subtract(this.m_doneTime).Add(new TimeSpan(0,0,1));
                }));
                
                if (finishedOperation == true
                    || this.AbortCommand() == true)
                {
                    this._Application._MessageLoopStop();
                }
                else
                {
                    this.m_timerCallback_entered = false;
                }
            }
        }

        public virtual IValueProperty<TimeSpan> _prop_WaitTime
        {
            get
            {
                if (this._m_prop_WaitTime == null)
                {
                    this._CreateProperty<IValueProperty<TimeSpan>>(_fieldID_WaitTime, ref this._m_prop_WaitTime);
                }
                return this._m_prop_WaitTime;
            }
            set
            {
                this._m_prop_WaitTime = value;
            }
        }
        public TimeSpan WaitTime
        {
            get { return this._prop_WaitTime.Value; }
            set { this._prop_WaitTime.Value = value; }
        }

        public virtual IValueProperty<TimeSpan> _prop_RestTime
        {
            get
            {
                if (this._m_prop_RestTime == null)
                {
                    this._CreateProperty<IValueProperty<TimeSpan>>(_fieldID_RestTime, ref this._m_prop_RestTime);
                }
                return this._m_prop_RestTime;
            }
            set
            {
                this._m_prop_RestTime = value;
            }
        }
        public TimeSpan RestTime
        {
            get { return this._prop_RestTime.Value; }
            set { this._prop_RestTime.Value = value; }
        }

        public virtual IValueProperty<bool> _prop_StopWaiting
        {
            get
            {
                if (this._m_prop_StopWaiting == null)
                {
                    this._CreateProperty<IValueProperty<bool>>(_fieldID_StopWaiting, ref this._m_prop_StopWaiting);
                }
                return this._m_prop_StopWaiting;
            }
            set
            {
                this._m_prop_StopWaiting = value;
            }
        }
        public bool StopWaiting
        {
            get { return this._prop_StopWaiting.Value; }
            set { this._prop_StopWaiting.Value = value; }
        }

        public virtual IValueProperty<string> _prop_Message
        {
            get
            {
                if (this._m_prop_Message == null)
                {
                    this._CreateProperty<IValueProperty<string>>(_fieldID_Message, ref this._m_prop_Message);
                }
                return this._m_prop_Message;
            }
            set
            {
                this._m_prop_Message = value;
            }
        }
        public string Message
        {
            get
            {
                // An empty or null message falls back to the command's name.
                if (string.IsNullOrEmpty(this._prop_Message.Value))
                {
                    return this._prop_Name.Value;
                }
                return this._prop_Message.Value;
            }
            set
            {
                this._prop_Message.Value = value;
            }
        }
    }
}
