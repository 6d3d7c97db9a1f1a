/*
 * Starts a TCP server on a background thread over a saved test database and connects two clients
 * to it. Each change made through client a is pushed with _Synchronize, and client b is polled
 * with Eventually, which also synchronizes b, until the change shows or the polling gives up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// Change propagation: a change made by one client of a TCP server travels as a
    /// Modification (ValueChanged, Append, Remove) to the server and from there, as a
    /// ModificationAdvise, to another client that has read the object.
    /// </summary>
    public class ModificationPropagationTests
    {
        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port, which is read back and
        /// released so the server can bind it.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static Application Client(int port)
        {
            Application client = null;
            var options = new Options(new[] { "-host=127.0.0.1", "-port=" + port, "-u=Admin", "-a=StandaloneApplication" });
            // The server thread may not be listening yet, so loading is retried every 100 ms up to
            // 50 times; a null from _Load counts as no connection yet.
            for (int i = 0; i < 50 && client == null; i++)
            {
                Thread.Sleep(100);
                client = Application._Load(options);
            }
            Assert.NotNull(client);
            return client;
        }

        /// <summary> synchronizes the client until the condition holds (at most about 5 s) </summary>
        static bool Eventually(IRepository repository, Func<bool> condition)
        {
            for (int i = 0; i < 50; i++)
            {
                repository.MainRepository._Synchronize();
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void Change_of_one_client_reaches_another_client()
        {
            using (var db = new TestDatabase())
            {
                // Saving first writes the database files that the server then loads from -basedir.
                db.Open()._Repository.BaseRepository.Save();
                int port = FreePort();
                var serverOptions = new Options(new[] { "-basedir=" + db.Directory, "-host=127.0.0.1", "-port=" + port, "-u=Admin", "-a=ServerApplication" });
                var server = Application._Load(serverOptions) as ServerApplication;
                Assert.NotNull(server);
                // _Run blocks, so it runs on a background thread that cannot keep the test process
                // alive if the join below times out.
                var serverThread = new Thread(() => server._Run(serverOptions)) { IsBackground = true };
                serverThread.Start();
                try
                {
                    IRepository a = Client(port)._Repository.BaseRepository;
                    IRepository b = Client(port)._Repository.BaseRepository;

                    // The low-level create gives a free object; appending its ID to the root's
                    // Objects is what places it under the root for b to locate.
                    Dictionary shared = a.MainRepository.create<Dictionary>(Standard.DictionaryClassID, false);
                    shared.Name = "Shared";
                    a._Root.Objects.Append(Standard.ObjectClassID, shared.ObjectID);
                    a.MainRepository._Synchronize();

                    Dictionary seenByB = null;
                    Assert.True(Eventually(b, () => (seenByB = b._Root._Locate("Shared") as Dictionary) != null));
                    // b holds its own instance, so every later check reads b's copy and passes
                    // only after the change has come through the server.
                    Assert.NotSame(shared, seenByB);

                    // value change
                    shared.Name = "Renamed";
                    a.MainRepository._Synchronize();
                    Assert.True(Eventually(b, () => seenByB.Name == "Renamed"));

                    // container append and remove
                    Dictionary child = a.MainRepository.create<Dictionary>(Standard.DictionaryClassID, false);
                    child.Name = "Child";
                    shared.Objects.Append(Standard.ObjectClassID, child.ObjectID);
                    a.MainRepository._Synchronize();
                    Assert.True(Eventually(b, () => seenByB.Objects.Count == 1 && seenByB._Locate("Child")?.ObjectID == child.ObjectID));

                    // Index 0 is the only entry, so b's container must drop back to zero entries.
                    shared.Objects.Remove(0);
                    a.MainRepository._Synchronize();
                    Assert.True(Eventually(b, () => seenByB.Objects.Count == 0));
                }
                finally
                {
                    // _OnStop is queued through BeginInvoke rather than called on the test thread,
                    // and the server thread must end within 10 s.
                    server.BeginInvoke(new Action(() => server._OnStop(true)));
                    Assert.True(serverThread.Join(10000));
                }
            }
        }
    }
}
