/*
 * Defines a byte-oriented read/write contract over an adapter, with two implementations of it. The
 * direct form forwards every call to an adapter that serves one endpoint. The bus form holds a
 * fixed address and passes it with each call, so several connections can share one bus adapter.
 * Callers work only through the abstract Connection members and need not know which form they
 * hold.
 */
using System.Reflection;
using System;
using ZALDEDEX.IO;

namespace ZALDEDEX.IO {
	public abstract class Connection {
		/// <summary>
		/// Evaluated in Connection's static initializer, so both connection kinds log under the
		/// Connection logger.
		/// </summary>
		protected readonly static log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public abstract IAdapter Adapter { get; }
        public abstract void Write(byte[] buffer, int count);
        public abstract int Read(byte[] buffer, int count);
        public abstract int ReadByte();
        public abstract string ReadTo(string EOD);
        public abstract int ReadTimeout { get; set; }
        public abstract int WriteTimeout { get; set; }
    }
    public abstract class ConnectionDirect : Connection { }
    public sealed class ConnectionDirect<ADAPTER> : ConnectionDirect where ADAPTER : IAdapterDirect<ADAPTER> {
        private readonly ADAPTER adapter;
        /// <summary>
        /// The cast throws InvalidCastException when the object implements
        /// IAdapterDirect&lt;ADAPTER&gt; but is not itself an ADAPTER.
        /// </summary>
        public ConnectionDirect(IAdapterDirect<ADAPTER> Adapter) => adapter = (ADAPTER)Adapter;
        public override IAdapter Adapter => (IAdapter)adapter;
        public override void Write(byte[] buffer, int count) {
            try {
                adapter.Write(buffer, count);
            } catch(Exception e) {
                Log.Error($"Caught exyception \"{e.Message}\" in Write(byte[] buffer, int count): {e.StackTrace}");
            }
        }
        public override int Read(byte[] buffer, int count) => adapter.Read(buffer, count);
        public override int ReadByte() => adapter.ReadByte();
        public override string ReadTo(string EOD) => adapter.ReadTo(EOD);
        public override int ReadTimeout { get => adapter.ReadTimeout; set => adapter.ReadTimeout = value; }
        public override int WriteTimeout { get => adapter.WriteTimeout; set => adapter.WriteTimeout = value; }
    }
    public abstract class ConnectionBus : Connection { }
    public sealed class ConnectionBus<ADAPTER, ADRTYP> : ConnectionBus where ADAPTER : IAdapterBus<ADAPTER, ADRTYP> where ADRTYP : IAddress {
        private readonly IAdapterBus<ADAPTER, ADRTYP> adapter;
        private readonly ADRTYP address;
        public ADRTYP Address => address;
        /// <summary>
        /// The address is fixed here; every later call is routed to that device on the shared
        /// adapter.
        /// </summary>
        public ConnectionBus(IAdapterBus<ADAPTER, ADRTYP> Adapter, ADRTYP Address) {
            adapter = Adapter;
            address = Address;
        }
        public override IAdapter Adapter => adapter;
        public override void Write(byte[] buffer, int count) => adapter.Write(address, buffer, count);
        public override int Read(byte[] buffer, int count) => adapter.Read(address, buffer, count);
        public override int ReadByte() => adapter.ReadByte(address);
        public override string ReadTo(string EOD) => adapter.ReadTo(address, EOD);
        /// <summary>
        /// Timeouts are read and written through the adapter, keyed by this connection's address.
        /// </summary>
        public override int ReadTimeout { get => adapter.GetReadTimeout(address); set => adapter.SetReadTimeout(address, value); }
        public override int WriteTimeout { get => adapter.GetWriteTimeout(address); set => adapter.SetWriteTimeout(address, value); }
    }
}
