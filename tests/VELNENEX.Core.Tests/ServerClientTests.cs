/*
 * Tests both server setups over a saved test database. Without -host, Application._Connect opens a
 * ServerRepository on the folder itself. With -host and -port, a client application talks over TCP
 * to a ServerApplication running on a background thread. The remote test creates an object on the
 * client, reads it from the server's own repository, has the server copy it, and after the server
 * stops, reopens the folder to confirm the object was stored.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VELNENEX.Core;
using VELNENEX.Core.Storage;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ServerClientTests
    {
        /// <summary>
        /// Port 0 lets the system choose an unused loopback port, which is read back and released
        /// for the server.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void Local_server_repository_logs_in_as_admin_and_persists()
        {
            using (var db = new TestDatabase())
            {
                db.Open()._Repository.BaseRepository.Save();
                var options = new Options(new[] { "-basedir=" + db.Directory, "-u=Anybody" });
                IRepository repository = Application._Connect(options);
                Assert.IsType<ServerRepository>(repository);
                // Logging in as the unknown user Anybody still yields the Admin user.
                User admin = repository.TryGet<User>(repository.Login("Anybody", "", CancellationToken.None));
                Assert.Equal("Admin", admin.Name);

                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "ServerSide");
                repository.Save();
                // A second _Connect with the same options reads the saved files again.
                IRepository again = Application._Connect(options);
                Assert.Equal(folder.ObjectID, again._Root._Locate("ServerSide")?.ObjectID);
            }
        }

        [Fact]
        public void Remote_client_reads_and_changes_objects_of_a_tcp_server()
        {
            using (var db = new TestDatabase())
            {
                db.Open()._Repository.BaseRepository.Save();
                int port = FreePort();
                var serverOptions = new Options(new[] { "-basedir=" + db.Directory, "-host=127.0.0.1", "-port=" + port, "-u=Admin", "-a=ServerApplication" });
                var server = Application._Load(serverOptions) as ServerApplication;
                Assert.NotNull(server);
                var serverThread = new Thread(() => server._Run(serverOptions)) { IsBackground = true };
                serverThread.Start();
                try
                {
                    Application client = null;
                    var clientOptions = new Options(new[] { "-host=127.0.0.1", "-port=" + port, "-u=Admin", "-a=StandaloneApplication" });
                    // Retried every 100 ms, up to 50 times, while the server thread starts
                    // listening; a null from _Load means no connection yet.
                    for (int i = 0; i < 50 && client == null; i++)
                    {
                        Thread.Sleep(100);
                        client = Application._Load(clientOptions);
                    }
                    Assert.NotNull(client);
                    IRepository repository = client._Repository.BaseRepository;
                    Assert.IsType<ClientRepository>(repository);
                    Assert.Equal("Admin", client._User.Name);

                    Dictionary folder = repository.MainRepository.create<Dictionary>(Standard.DictionaryClassID, false);
                    folder.Name = "FromClient";
                    repository._Root.Objects.Append(Standard.ObjectClassID, folder.ObjectID);
                    // _Synchronize pushes the create and the append to the server, so the server's
                    // root is read right after it without polling.
                    repository.MainRepository._Synchronize();

                    Dictionary serverRoot = server._Repository.BaseRepository._Root;
                    Assert.Equal(folder.ObjectID, serverRoot._Locate("FromClient")?.ObjectID);

                    // a copy asked for by the client is made by the server
                    ObjectID copyID = repository.Copy(folder.ObjectID);
                    Assert.True(copyID.IsValid());
                    Assert.NotEqual(folder.ObjectID, copyID);
                    Assert.Equal("FromClient", server._Repository.BaseRepository.tryGet<Dictionary>(copyID)?.Name);
                    // A bare TCP adapter to the same port, used outside any application, is
                    // expected to return ObjectID.Null from Login.
                    Assert.Equal(ObjectID.Null, new ClientTCPAdapter(new Options(new[] { "-host=127.0.0.1", "-port=" + port })).Login("Admin", "", CancellationToken.None));
                }
                finally
                {
                    // _OnStop is queued with BeginInvoke, and the thread must end within 10 s.
                    server.BeginInvoke(new Action(() => server._OnStop(true)));
                    Assert.True(serverThread.Join(10000));
                }
                // A fresh open of the folder after the server stops shows that the server wrote
                // the client's object to disk.
                Assert.Equal("FromClient", db.Open()._Repository.BaseRepository._Root._Locate("FromClient")?.Name);
            }
        }
    }
}
