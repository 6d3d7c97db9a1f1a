namespace ZALDEDEX.IO
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    /// Either connects out (Listen is 0) or binds, listens with a backlog of Listen and accepts one
    /// peer on first Receive or Send. One adapter holds at most one connected socket and one
    /// listener.
    /// </summary>
    public abstract class SocketAdapter<ADAPTERTYPE> : AdapterDirect<ADAPTERTYPE>, ISocketAdapter where ADAPTERTYPE : IAdapterDirect<ADAPTERTYPE>
    {
        readonly SocketType SocketType;
        readonly ProtocolType ProtocolType;
        Socket socket;
        public Socket Socket
        {
            get => socket;
            // Timeouts are copied onto each new socket here, so values set before Open still apply
            // once a socket exists.
            private set
            {
                if (object.ReferenceEquals(socket, value))
                    return;
                socket = value; if (socket == null) return;
                socket.ReceiveTimeout = ReadTimeout;
                socket.SendTimeout = WriteTimeout;
            }
        }
        Socket Listener { get; set; }
        Task<Socket> ListenerAcceptTask;
        protected SocketAdapter(Uri SocketUri, SocketType socketType, ProtocolType protocolType) : base(SocketUri)
        {
            SocketType = socketType; ProtocolType = protocolType;
        }

        /// <summary>
        /// With Success this only opens; with a failure code it first closes the current socket and
        /// then reopens. A timeout throws instead of reopening.
        /// </summary>
        void Check(SocketError socketError)
        {
            if (socketError != SocketError.Success)
            {
                // Mono reports a receive timeout on a blocking socket as WouldBlock.
                if (socketError == SocketError.TimedOut || socketError == SocketError.WouldBlock)
                {
                    throw new TimeoutException("");
                }
                try
                {
                    Console.WriteLine("Socket schließen ...");
                    Socket.Close();
                    Socket = null;
                }
                catch (Exception) { throw; }
            }
            var newSocket = new Socket(AddressFamily.InterNetwork, SocketType, ProtocolType);
            // Only IPv4 addresses are tried, because the new socket is always InterNetwork; a DNS
            // name with only IPv6 addresses ends in the IOException below.
            var addresses = Uri.HostNameType == UriHostNameType.Dns ? Dns.GetHostAddresses(Uri.Host) : new IPAddress[] { IPAddress.Parse(Uri.Host) };
            Exception lastException = null;
            try
            {
                foreach (var hostAddress in addresses)
                {
                    if (hostAddress.AddressFamily == newSocket.AddressFamily)
                    {
                        Log.Debug($"Try {hostAddress}");
                        if (Listen == 0)
                        {
                            var asyncResult = newSocket.BeginConnect(hostAddress, Uri.Port, null, newSocket);
                            // The wait result is ignored; EndConnect blocks until the connect
                            // finishes or throws, and the exception ends the loop, so no further
                            // address is tried.
                            asyncResult.AsyncWaitHandle.WaitOne(3000, true);
                            newSocket.EndConnect(asyncResult);
                            Socket = newSocket;
                            break;
                        }
                        else if (Listener == null)
                        {
                            Log.Debug("Create new Listener");
                            newSocket.Bind(new IPEndPoint(hostAddress, Uri.Port));
                            newSocket.Listen(Listen);
                            // The accept starts at once, and Receive or Send waits for it,
                            // bounded by ReadTimeout.
                            ListenerAcceptTask = newSocket.AcceptAsync(Socket);
                            Listener = newSocket;
                            break;
                        }
                        else
                        {
                            ListenerAcceptTask = Listener.AcceptAsync();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastException = e;
            }
            // Failure is judged by state, not by the caught exception, so an earlier socket or
            // listener still counts as open.
            if (Socket == null && Listener == null)
            {
                var s = (lastException == null ? "" : lastException.GetType().Name + " - " + lastException.Message);
                throw new IOException($"Can't open {GetType().Name}: {Uri}; {s}");
            }
        }

        public override void Open()
        {
            // Open on an open adapter throws; Close it first.
            if (Socket != null || Listener != null)
                throw new IOException(GetType().Name + " already open");
            Check(SocketError.Success);
        }

        public override void Close()
        {
            Log.Debug($"Close()");
            if (Socket == null && Listener == null) return;
            try
            {
                if (Socket != null)
                {
                    if (Socket.Connected)
                    {
                        Log.Debug($"Socket.Shutdown(SocketShutdown.Both)");
                        Socket.Shutdown(SocketShutdown.Both);
                    }
                    Socket.Close();
                    Socket = null;
                }
                // In listen mode the listener goes too, with a peer accepted but not yet taken.
                if (Listener != null)
                {
                    if (ListenerAcceptTask != null && ListenerAcceptTask.Status == TaskStatus.RanToCompletion)
                        ListenerAcceptTask.Result.Close();
                    ListenerAcceptTask = null;
                    Listener.Close();
                    Listener = null;
                }
            }
            catch (PlatformNotSupportedException e)
            {
                Log.Error(e.Message, e);
                throw;
            }
            catch (SocketException e)
            {
                Log.Error(e.Message, e);
                throw;
            }
        }

        public override bool IsOpen => (Socket != null) || (Listener != null);

        /// <summary>
        /// A failed send is retried once; the second failure throws IOException. After a connection
        /// reset the socket is reopened before the retry.
        /// </summary>
        public override void Send(byte[] buffer)
        {
            int repeat = 0;
            do
            {
                try
                {
                    AwaitAccept();
                    Socket.Send(buffer, 0, buffer.Length, SocketFlags.None, out var socketError);
                    if (socketError == SocketError.Success) break;
                    Console.WriteLine($">>>SocketError {socketError}");
                    if (repeat++ > 0)
                        throw new IOException($"Send(byte[]) got {socketError}");
                    if (socketError == SocketError.ConnectionReset)
                        Check(socketError);
                }
                catch (Exception e)
                {
                    Log.Error($"Caught exception \"{e.Message}\" in Send(byte[] buffer): {e.StackTrace}");
                    throw;
                }
            } while (true);

        }

        void AwaitAccept()
        {
            if (ListenerAcceptTask != null)
            {
                // In listen mode this waits for the peer; a timeout leaves the accept pending for
                // the next call.
                if (!ListenerAcceptTask.IsCompleted && !ListenerAcceptTask.Wait(ReadTimeout))
                    throw new TimeoutException("hübscher Text ..,");
                Socket = ListenerAcceptTask.Result;
                ListenerAcceptTask = null;
            }
        }

        public override int Receive(byte[] buffer, int size)
        {
            AwaitAccept();
            try
            {
                var l = Socket.Receive(buffer, 0, size, SocketFlags.None, out var socketError);
                Console.WriteLine($">>>SocketError {socketError}");
                // On an error the socket is reopened, and the byte count from the failed call is
                // still returned.
                if (socketError != SocketError.Success)
                {
                    Check(socketError);
                }
                return l;
            }
            catch (Exception e)
            {
                Log.Error($"Caught {e.GetType().Name} in Receive(byte[] buffer, int size", e);
                throw;
            }
        }

        public override bool DataAvailable => Socket == null ? false : Socket.Available > 0;

        int readTimeout;
        public override int ReadTimeout
        {
            get => readTimeout;
            set
            {
                readTimeout = value;
                if (Socket != null) Socket.ReceiveTimeout = readTimeout;
            }
        }

        int writeTimeout;
        public override int WriteTimeout
        {
            get => writeTimeout;
            set
            {
                writeTimeout = value;
                if (Socket != null) Socket.SendTimeout = writeTimeout;
            }
        }

        protected override int BytesToRead()
        {
            if (Socket != null) return Socket.Available;
            Log.Warn($"Socket is null");
            return 0;
        }

        /// <summary>
        /// Backlog size for listen mode; 0 selects connecting out. Change it only before Open,
        /// because Check reads it when opening.
        /// </summary>
        int _Listen = 0;
        public int Listen
        {
            get => _Listen;
            set
            {
                if (value == _Listen)
                    return;
                _Listen = value;
            }
        }
    }
}
