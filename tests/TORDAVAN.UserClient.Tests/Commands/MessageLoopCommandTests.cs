using System;
using System.Diagnostics;
using System.Threading;
using Laboratory;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// The commands that work through the application's message loop
    /// (stabilisation sampling, Wait, tele control and the moving-table dialog) run the way the laboratory side
    /// runs them: on the loop thread of a ServiceApplication (012, the server side that
    /// Measurement/SetPower test with _IsServerApplication), posted to it with BeginInvoke; each
    /// command blocks in a nested loop that its timer ticks and operator keys reach.
    /// </summary>
    public class MessageLoopCommandTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();
        private readonly ServiceApplication _app;
        private readonly Thread _loop;

        public MessageLoopCommandTests()
        {
            IRepository repository = _f.Repository;
            User admin = repository.TryGet<User>(repository._Application.User);
            // the lab user's configuration names the service application (the 011 initial database lists only batch and standalone)
            var applications = admin.FindConfiguration<Dictionary>("Applications");
            var type = repository.TryGetObject(ServiceApplication._ClassID).ObjectValue;
            applications.Objects.Append(type.Class, type.ObjectID);
            _app = Application._Load(repository, admin, "ServiceApplication", "", true) as ServiceApplication;
            Assert.NotNull(_app);
            var options = new Options(new[] { "-u=Admin", "-a=ServiceApplication" });
            _loop = new Thread(() => _app._Run(options)) { IsBackground = true };
            _loop.Start();
            for (int i = 0; i < 50 && LoopThread() != _loop.ManagedThreadId; i++)
                Thread.Sleep(100);
            Assert.Equal(_loop.ManagedThreadId, LoopThread());
        }

        public void Dispose()
        {
            _app._OnStop(false);
            _loop.Join(5000);
            _f.Dispose();
        }

        /// <summary> the thread a posted call runs on (the caller's own when no loop runs); earlier posted calls are done by then </summary>
        private int LoopThread()
        {
            int thread = 0;
            var done = new ManualResetEventSlim();
            _app.BeginInvoke(new Action(() => { thread = Thread.CurrentThread.ManagedThreadId; done.Set(); }));
            Assert.True(done.Wait(5000));
            return thread;
        }

        /// <summary> posts the command to the loop; the result is read with End </summary>
        private Func<ObjectID> Start(Command command, ILaboratory lab)
        {
            ObjectID state = ObjectID.Null;
            Exception error = null;
            var done = new ManualResetEventSlim();
            _app.BeginInvoke(new Action(() =>
            {
                try { state = command.Execute(lab); }
                catch (Exception e) { error = e; }
                done.Set();
            }));
            return () =>
            {
                Assert.True(done.Wait(10000), "command did not end");
                if (error != null)
                    throw new Exception("command failed", error);
                // the service loop goes on after the command's own loop ended
                Assert.Equal(_loop.ManagedThreadId, LoopThread());
                return state;
            };
        }

        private ObjectID Run(Command command, ILaboratory lab) => Start(command, lab)();

        /// <summary> the operator's key as the dialog sends it: a change of ActionKey applied on the loop thread </summary>
        private void Key(Command command, string key) => _app.BeginInvoke(new Action(() => command.ActionKey = key));

        private static Burnin Curve(Stabilize stabilize) => BlockData.TryUnpack(stabilize.Data) as Burnin;

        private T NewStabilize<T>(ObjectID classID, double seconds) where T : Stabilize
        {
            var stabilize = _f.Create<T>(classID);
            stabilize.H = 3f; stabilize.V = 1f;
            stabilize.StabilizeTime = TimeSpan.FromSeconds(seconds);
            stabilize.SampleTime = TimeSpan.FromMilliseconds(500);
            return stabilize;
        }

        [Fact]
        public void Stabilize_samples_the_lamp_every_sample_time_until_the_stabilize_time()
        {
            var lab = LabFixture.NewLab(LabFixture.Intensity);
            var stabilize = NewStabilize<Stabilize>(Stabilize._ClassID, 2);
            var clock = Stopwatch.StartNew();
            Assert.Equal(CommandState.csDone, Run(stabilize, lab));
            Assert.True(clock.Elapsed.TotalSeconds >= 2.4, clock.Elapsed.ToString());   // first sample after 0.5 s, then 2 s of samples

            var curve = Curve(stabilize);
            Assert.Equal(5, curve.Length);                                   // 0..2 s every 0.5 s
            for (int i = 0; i < curve.Length; i++)
                Assert.Equal(LabFixture.Intensity(3f, 1f), curve[i], 2);     // I(3, 1) = 525 cd, every slot sampled
            Assert.Equal(525f, stabilize.MeasureResult, 2);
            Assert.True(stabilize.DoneTime.TotalSeconds >= 1.9, stabilize.DoneTime.ToString());
            Assert.Equal(CompletionState.csExecuting, lab.CompletionState);
        }
        private static void SetCurrent(SimulatedLaboratory lab, float current)
            => lab._SetPower(ObjectID.Null, ObjectID.Null, ObjectID.Null, 0, ObjectID.Null, ObjectID.Null, current, 12f, ObjectID.Null);

        [Fact]
        public void Tolerance_ends_a_steady_lamp_early_and_a_drifting_lamp_is_not_stable()
        {
            StabilizeInterimLEDTolerance NewInterim()
            {
                var s = NewStabilize<StabilizeInterimLEDTolerance>(StabilizeInterimLEDTolerance._ClassID, 3.5);
                // 8 samples: stable at the 5th, with slack, since a tick 1 ms early (499 ms after the first reading) makes every curve index lag one sample
                s.AdvanceTime = TimeSpan.FromMilliseconds(500);       // first stop: index 2
                s.InterimTime = TimeSpan.FromMilliseconds(1500);      // interim stop: index 4
                s.ToleranceTime = TimeSpan.FromMilliseconds(1000);    // window of 3 samples, from index 2
                s.TolerancePerc = 1f;
                return s;
            }

            // steady lamp: the first full window is within 1 % -> stable before the stabilize time
            var steady = NewInterim();
            Assert.Equal(CommandState.csDone, Run(steady, LabFixture.NewLab(LabFixture.Intensity)));
            Assert.True(steady.StabilizeCompleted);
            Assert.Equal(3, Curve(steady).ToleranceIndex);
            Assert.Equal(525f, Curve(steady).ToleranceMedian, 2);
            Assert.Equal(525f, steady.Result1, 2);
            Assert.Equal(525f, steady.InterimResult, 2);
            Assert.Equal(525f, steady.Result2, 2);

            // drifting lamp: its supply current (and so its light) rises 2 % every 0.1 s
            var lab = LabFixture.NewLab(LabFixture.Intensity);
            lab.NominalCurrent = 1f;
            SetCurrent(lab, 1f);
            var drifting = NewInterim();
            drifting.StabilizeTime = TimeSpan.FromSeconds(2.5);            // never stable: no slack needed
            var led = NewStabilize<StabilizeLED>(StabilizeLED._ClassID, 2);
            led.AdvanceTime = TimeSpan.FromMilliseconds(500);
            using (new Timer(_ => SetCurrent(lab, lab.Current * 1.02f), null, 100, 100))
            {
                Assert.Equal(CommandState.csDone, Run(drifting, lab));
                Assert.Equal(CommandState.csDone, Run(led, lab));
            }
            Assert.False(drifting.StabilizeCompleted);                  // ran its whole time
            var curve = Curve(drifting);
            Assert.True(curve[0] < curve[2] && curve[2] < curve[4]);
            // readings at the first stop, the interim stop and the end
            Assert.True(drifting.Result1 > 525f && drifting.Result1 < drifting.InterimResult, drifting.Result1 + " " + drifting.InterimResult);
            Assert.True(drifting.InterimResult <= drifting.Result2);
            // StabilizeLED: the reading at its first stop and the one at the end
            Assert.True(led.Result1 > drifting.Result2 && led.Result1 < led.Result2, led.Result1 + " " + led.Result2);
        }

        [Fact]
        public void Wait_ends_after_its_time_or_when_the_laboratory_aborts()
        {
            var lab = LabFixture.NewLab(LabFixture.Intensity);
            var wait = _f.Create<Wait>(Wait._ClassID);
            wait.WaitTime = TimeSpan.FromSeconds(1);
            var clock = Stopwatch.StartNew();
            Assert.Equal(CommandState.csDone, Run(wait, lab));
            Assert.True(clock.Elapsed.TotalSeconds >= 1, clock.Elapsed.ToString());
            Assert.True(wait.DoneTime.TotalSeconds >= 1, wait.DoneTime.ToString());   // updated on the loop
            Assert.Equal(CompletionState.csExecuting, lab.CompletionState);

            // no wait time: it waits until skipped or aborted
            var endless = _f.Create<Wait>(Wait._ClassID);
            var end = Start(endless, lab);
            for (int i = 0; i < 50 && !lab.CompletionState.Equals(CompletionState.csWaiting); i++)
                Thread.Sleep(20);
            Assert.Equal(CompletionState.csWaiting, lab.CompletionState);
            lab._SetAbort();
            Assert.Equal(CommandState.csAbort, end());
        }

        [Fact]
        public void Adjust_moving_table_moves_the_table_by_the_operator_keys_inside_tele_control()
        {
            var lab = LabFixture.NewLab(LabFixture.Intensity);
            lab._GotoXYZabsPosition(1f, 2f, 3f);
            // tele control holds the loop for the remote operator; the dialog runs inside it
            var tele = _f.Create<TeleControl>(TeleControl._ClassID);
            var endTele = Start(tele, lab);
            var adjust = _f.Create<AdjustMovingTable>(AdjustMovingTable._ClassID);
            var end = Start(adjust, lab);
            Key(adjust, "right");                                            // x + 1 (step 1)
            Key(adjust, "stepsize");                                         // step 10
            Key(adjust, "UP");                                               // z + 10
            LoopThread();                                                    // the keys are handled
            Assert.True(lab.TeleControlActive);
            Assert.Equal(CompletionState.csShowDialog, lab.CompletionState);
            Assert.Equal(new[] { 2f, 2f, 13f }, new[] { lab.TableX, lab.TableY, lab.TableZ });
            Assert.Equal(13f, adjust.Z);                                     // the dialog shows the table after each key

            _app.BeginInvoke(new Action(() => { adjust.Relative = false; adjust.Xinput = 5f; adjust.Yinput = 6f; adjust.Zinput = 7f; }));
            Key(adjust, "moveto");
            Key(adjust, "ok");
            Assert.Equal(CommandState.csDone, end());
            Assert.Equal(new[] { 5f, 6f, 7f }, new[] { lab.TableX, lab.TableY, lab.TableZ });
            Assert.Equal(new[] { 5f, 6f, 7f }, new[] { adjust.X, adjust.Y, adjust.Z });
            Assert.False(lab.TeleControlActive);
            Assert.Equal(CompletionState.csExecuting, lab.CompletionState);
            Assert.Equal(adjust.ObjectID, lab.CurrentCommand);
            tele.Stop();
            Assert.Equal(CommandState.csDone, endTele());
        }
    }
}
