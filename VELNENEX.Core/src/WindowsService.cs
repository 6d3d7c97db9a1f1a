/*
 * Hosts a ServiceApplication as a Windows service and provides Win32 helpers for controlling
 * system shutdown order. OnStart loads and starts the application on its own thread. OnStop and
 * OnShutdown hand the save-and-stop work to the application's BeginInvoke and block until that
 * work signals completion. While the work runs, a one-second timer calls
 * BlockShutdown.DuringStopCallback, which keeps asking the service manager for more time until the
 * static savecomplete flag is set or 300 seconds have passed. BlockShutdown also wraps user32 and
 * kernel32 calls for shutdown priority and shutdown block reasons, and recognises end-session
 * window messages.
 */
using System;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace VELNENEX.Core
{
    public class WindowsService : ServiceBase
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Options m_Options;

        private ServiceApplication m_Application = null;
        private Thread m_ApplicationThread = null;
        private System.Threading.Timer DuringStopTimer;

        /// <summary>
        /// The stop or shutdown delegate writes this flag, and the timer callback reads it on a
        /// thread-pool thread; volatile lets the callback see the update without locking.
        /// </summary>
        public static volatile bool savecomplete = false;
        /// <summary>
        /// The service name is "VELNENEX " plus options.Application, and events go to the
        /// Application event log; the Can* flags make the service manager deliver pause, continue,
        /// shutdown and power events to the overrides below.
        /// </summary>
        public WindowsService(Options options)
        {
            Log.InfoFormat("WindowsService.Create");
            m_Options = options;
            ServiceName = "VELNENEX " + options.Application;
            EventLog.Log = "Application";
            
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
            CanHandlePowerEvent = true;
        }

        protected override void Dispose(bool disposing)
        {
            Log.InfoFormat("WindowsService.Dispose");
            Log.Debug("base.Dispose()");
            base.Dispose(disposing);
        }

        protected override void OnStart(string[] args)
        {
            Log.InfoFormat("WindowsService.OnStart");
            Log.Debug("base.OnStart()");
            base.OnStart(args);

            // The application runs on its own thread so OnStart can return to the service manager
            // while loading and starting continue; m_Application is assigned only on that thread,
            // and OnStop and OnShutdown dereference it.
            m_ApplicationThread = new Thread(_ServerApplicationThread);
            m_ApplicationThread.Name = "ServerThread";
            m_ApplicationThread.Priority = ThreadPriority.AboveNormal;
            m_ApplicationThread.Start();
        }


        protected override void OnStop()
        {
            // The stop work is marshalled onto the application's thread and OnStop waits for it to
            // finish; meanwhile the timer's RequestAdditionalTime calls keep the service manager
            // waiting until savecomplete is set.
            var stopDone = new ManualResetEvent(false);
            m_Application.BeginInvoke(new Action(() =>
            {
                WindowsService.savecomplete = false;
                
                Log.InfoFormat("WindowsService.OnStop");
                Log.Debug("base.OnStop()");
                base.OnStop();

                Log.Debug("starting duringstopdowntimer");
                // The first tick comes after 1000 ms, then one every 1000 ms; passing this lets
                // the callback call RequestAdditionalTime on this service.
                DuringStopTimer = new System.Threading.Timer(BlockShutdown.DuringStopCallback, this, 1000, 1000);

                Log.Debug("queueing workitem");
                Log.Debug(string.Format("m_Application._OnStop({0})", !m_Options.Nosaveonexit));
                // Nosaveonexit is inverted, so the application saves unless that option is set;
                // the flag and the timer change only after this call returns.
                m_Application._OnStop(!m_Options.Nosaveonexit);
                Log.Debug("m_Application._OnStop complete");

                WindowsService.savecomplete = true;
                Log.Debug("savecomplete = true;");

                // The timer is disposed only after savecomplete is true, so a tick that fires in
                // between just logs that the save is complete.
                DuringStopTimer.Dispose(); 
                stopDone.Set();
            }));

            // Holds the service manager's OnStop call until the delegate sets the event as its
            // last step.
            stopDone.WaitOne();
            base.OnStop();

        }


        protected override void OnPause()
        {
            Log.InfoFormat("WindowsService.OnPause");
            Log.Debug("base.OnPause()");

            base.OnPause();
        }

        protected override void OnContinue()
        {
            Log.InfoFormat("WindowsService.OnContinue");
            Log.Debug("base.OnContinue()");

            base.OnContinue();
        }

        protected override void OnShutdown()
        {
            var shutdownDone = new ManualResetEvent(false);
            // Follows the same sequence as OnStop, but calls the application's _OnShutdown and
            // base.OnShutdown.
            m_Application.BeginInvoke(new Action(() =>
            {
                savecomplete = false;

                Log.InfoFormat("WindowsService.OnShutdown");
                Log.Debug("base.OnShutdown()");
                base.OnShutdown();

                Log.Debug("starting duringstopdowntimer");
                //1s Timer, initial delay 1s
                DuringStopTimer = new System.Threading.Timer(BlockShutdown.DuringStopCallback, this, 1000, 1000);

                Log.Debug("queueing workitem");
                Log.Debug(string.Format("m_Application.OnShutdown({0})", !m_Options.Nosaveonexit));
                m_Application._OnShutdown(!m_Options.Nosaveonexit);
                Log.Debug("m_Application.OnShutdown complete");

                WindowsService.savecomplete = true;
                Log.Debug("savecomplete = true;");

                DuringStopTimer.Dispose(); 
                shutdownDone.Set();
            }));

            shutdownDone.WaitOne();
            base.OnShutdown();
        }


        protected override bool OnPowerEvent(System.ServiceProcess.PowerBroadcastStatus powerStatus)
        {
            Log.InfoFormat("WindowsService.OnPowerEvent {0}", powerStatus);
            Log.Debug("base.OnPowerEvent()");

            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Runs on ServerThread: it loads the application, then starts it, and any failure ends the
        /// process with ExitCode 1064.
        /// </summary>
        private void _ServerApplicationThread()
        {
            try
            {
                // The result of _Load is cast with as, so an object of another type yields null
                // and is handled as a load failure.
                m_Application = Application._Load(m_Options) as ServiceApplication;
                if (m_Application == null)
                {
                    ExitCode = 1064;
                    string error = "ServiceApplication not loaded";
                    Log.Error(error);
                    // FailFast ends the process at once without running finally blocks, so the
                    // lines after it are not reached on this path.
                    Environment.FailFast(error);
                }
                m_Application.RunningAsWindowsService = true;
                m_Application?._Start(m_Options, null);
            }
            catch (Exception ex)
            {
                // Any exception from loading or from _Start also terminates the process; the
                // exception message goes to both the log and the FailFast message.
                ExitCode = 1064;
                string error = "Error during startup of service: " + ex.Message;
                Log.Error(error);
                Environment.FailFast(error);
            }
        }
    }

    public static class BlockShutdown
    {
        /// <summary>
        /// Each value maps to a shutdown level set in SetShutdownRange: first is 0x3FF, mid is
        /// 0x2FF and last is 0x1FF.
        /// </summary>
        public enum ShutdownRanges
        {
            first, mid, last
        }

        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_ENDSESSION = 0x0016;
        public const uint SHUTDOWN_NORETRY = 0x00000001;
        private static int totaltimeoutseconds = 300;
        /// <summary>
        /// Starts as default(DateTime), which the callback treats as not yet set; the shown code
        /// never resets it, so the timeout window counts from the first callback in the process.
        /// </summary>
        private static DateTime firstStopCallback = new DateTime();

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string reason);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        static extern bool SetProcessShutdownParameters(uint dwLevel, uint dwFlags);



        /// <summary>
        /// Timer callback that extends the service's stop deadline one tick at a time until the
        /// save finishes or the total timeout is reached.
        /// </summary>
        public static void DuringStopCallback(object state)
        {
            if (firstStopCallback == default(DateTime))
                firstStopCallback = DateTime.Now;

            // The state must be the WindowsService passed when the timer was created; any other
            // object only produces a warning.
            if (state is WindowsService)
            {
                if (!WindowsService.savecomplete)
                {
                    try
                    {
                        var now = DateTime.Now;
                        var totaltimeelapsedseconds = now.Subtract(firstStopCallback).TotalSeconds;

                        // Example: with ticks one second apart, a tick 299.6 s after the first
                        // still requests time, while one at 300.6 s only logs. Each 1100 ms
                        // request slightly outlasts the 1000 ms period, so the deadline does not
                        // lapse between ticks.
                        if (totaltimeelapsedseconds < totaltimeoutseconds)
                        {
                            Log.Info(@"DuringShutdownCallback: save is NOT complete, RequestAdditionalTime(1100)");
                            (state as WindowsService).RequestAdditionalTime(1100);
                        }
                        else
                            Log.Info(string.Format(@"DuringStopCallback is running for {0} seconds now, which is larger than the totaltimeoutseconds of {1}. No additional time will be requested!", totaltimeelapsedseconds, totaltimeoutseconds));
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from RequestAdditionalTime are logged and swallowed, so the
                        // timer keeps firing.
                        Log.Error(ex.Message + " this error is normal if no user was logged in, on the machine", ex);
                    }
                }
                else
                {
                    Log.Info(@"DuringShutdownCallback: save is complete!");
                    return;
                }
            }
            else
            {
                Log.Warn(@"state is NOT a WindowsService");
            }
        }

        /// <summary>
        /// Windows shuts processes down from higher levels to lower ones, so 0x3FF is the earliest
        /// point in the application range; SHUTDOWN_NORETRY suppresses the retry dialog. A value
        /// outside the enum leaves the shutdown parameters unchanged.
        /// </summary>
        public static void SetShutdownRange(ShutdownRanges range, bool displayretry)
        {
            const uint SHUTDOWN_NORETRY = 0x00000001;
            var flags = SHUTDOWN_NORETRY;
            uint level = 0x0;
            switch (range)
            {
                case ShutdownRanges.first:
                    level = 0x3FF;
                    flags = SHUTDOWN_NORETRY;
                    SetProcessShutdownParameters(level, flags);
                    break;
                case ShutdownRanges.mid:
                    level = 0x2FF;
                    flags = SHUTDOWN_NORETRY;
                    SetProcessShutdownParameters(level, flags);
                    break;
                case ShutdownRanges.last:
                    level = 0x1FF;
                    flags = SHUTDOWN_NORETRY;
                    SetProcessShutdownParameters(level, flags);
                    break;
            }
        }

        //Saves a call to SetShutdownRange and ensures this is first, without displaying the retry box
        public static void SetEarlyShutdown()
        {
            Log.Debug("Setting early shutdown");
            
            SetProcessShutdownParameters(0x3FF, SHUTDOWN_NORETRY);
            
            Log.Debug("Early shutdown set");
        }
        
        /// <summary>
        /// Returns true for WM_QUERYENDSESSION, which asks whether the session may end, and for
        /// WM_ENDSESSION, which reports the outcome.
        /// </summary>
        public static bool IsEndSessionMessage(Message msg)
        {
            return msg.Msg == WM_QUERYENDSESSION || msg.Msg == WM_ENDSESSION;
        }

        /// <summary>
        /// Windows shows the reason string while the block exists; the handle must be a window
        /// owned by this process. The Boolean result of the call is discarded.
        /// </summary>
        public static void CreateShutdownBlockReason(IntPtr handle, string blockreasonstring)
        {
            ShutdownBlockReasonCreate(handle, blockreasonstring);
        }
        public static void DestroyShutdownBlockReason(IntPtr handle)
        {
            ShutdownBlockReasonDestroy(handle);
        }


        /// <summary>
        /// Collects the main window handle of every process that currently has one; Refresh clears
        /// cached process data so MainWindowHandle is read again.
        /// </summary>
        public static void GetWindowHandles()
        {
            var handles = new List<IntPtr>();
            Process[] processes = Process.GetProcesses();
            foreach (Process pr in processes)
            {
                pr.Refresh();
                if (pr.MainWindowHandle != IntPtr.Zero)
                {
                    handles.Add(pr.MainWindowHandle);
                }
            }
        }
    }
}
