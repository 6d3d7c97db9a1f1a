/*
 * Runs an AlarmTimer inside a server application loaded from the test database and waits for it to
 * trigger a Save action. The test detects the save as an extra *.VELNENEX file in the database
 * directory.
 */
using System;
using System.IO;
using System.Threading;
using VELNENEX.Core;
using VELNENEX.Core.Actions;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class AlarmTimerTests
    {
        [Fact]
        public void Alarm_timer_of_a_server_activates_its_save_action_when_due()
        {
            using (var db = new TestDatabase())
            {
                // Saved first so that the server application loaded next finds the database on
                // disk.
                db.Open()._Repository.BaseRepository.Save();
                var server = Application._Load(new Options(new[] { "-basedir=" + db.Directory, "-u=Admin", "-a=ServerApplication" }));
                Assert.True(server._IsServerApplication);
                IRepository repository = server._Repository.BaseRepository;

                Save save = repository.create<Save>(Save._ClassID, false);
                AlarmTimer timer = repository.create<AlarmTimer>(AlarmTimer._ClassID, false);
                timer.Sunday = timer.Monday = timer.Tuesday = timer.Wednesday = timer.Thursday = timer.Friday = timer.Saturday = true;
                timer.Action = save.ObjectID;
                // The timer is enabled on every weekday and due one second from now, so it fires
                // within the wait below.
                timer.Time = DateTime.Now.TimeOfDay + TimeSpan.FromSeconds(1);
                timer.Enabled = true;
                int archives = Directory.GetFiles(db.Directory, "*.VELNENEX").Length;
                timer._InitPhase2();

                // Polls every 100 ms for at most 100 rounds, about ten seconds, and ends early
                // once the archive count rises.
                for (int i = 0; i < 100 && Directory.GetFiles(db.Directory, "*.VELNENEX").Length == archives; i++)
                    Thread.Sleep(100);
                // The timer is stopped whether or not the save happened, before the outcome is
                // asserted.
                timer._Stop();
                Assert.True(Directory.GetFiles(db.Directory, "*.VELNENEX").Length > archives);
            }
        }
    }
}
