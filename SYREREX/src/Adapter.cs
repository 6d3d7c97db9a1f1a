/*
 * Carries serialized objects between a host process and a child process over a pair of anonymous
 * pipes, and declares the abstract COM-visible Adapter base. In server mode AnonymousPipe creates
 * both pipes, starts the child with the client ends on its command line and keeps the server ends.
 * In client mode it opens the ends named by those handles. Each Write serializes and flushes one
 * object and each Read deserializes one, so both sides must read exactly the objects the other
 * writes, in the same order.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.IO.Pipes;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using log4net;
using System.Reflection;
using ZALDEDEX.IO.ELVIFEN;
using System.Windows.Forms;
using ZALDEDEX.Quantities;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAdapter))]
    [Guid("D56669FE-F4CB-49D1-91C8-A898084D2498")]
    public abstract class Adapter : AOBase, IAdapter
    {
        public bool IsOpen => false;

        public void Open() { }

        public void Close() { }
    }

    public class AnonymousPipe
    {
        // Define a logger
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Stream pipeOut;
        private readonly Stream pipeIn;

        private readonly Process clientProcess;
        /// <summary>
        /// One formatter serves both directions, so every object sent must be serializable by
        /// BinaryFormatter.
        /// </summary>
        private readonly IFormatter Formatter = new BinaryFormatter();
        public AnonymousPipe(bool isServer, string p1, string p2)
        {
            if (isServer)
            {
                // The server writes pipeOut and reads pipeIn, so the child's --in is the client
                // end of pipeOut and its --out the client end of pipeIn; p1 is the program to
                // start and p2 extra arguments.
                pipeOut = new AnonymousPipeServerStream(PipeDirection.Out, System.IO.HandleInheritability.Inheritable);
                pipeIn = new AnonymousPipeServerStream(PipeDirection.In, System.IO.HandleInheritability.Inheritable);

                clientProcess = new Process();
                clientProcess.StartInfo.FileName = p1;
                clientProcess.StartInfo.CreateNoWindow = true;
                clientProcess.StartInfo.UseShellExecute = false;
                clientProcess.StartInfo.Arguments = "--in " + ((AnonymousPipeServerStream)pipeOut).GetClientHandleAsString() + " --out " + ((AnonymousPipeServerStream)pipeIn).GetClientHandleAsString() + " " + p2;

                // Mono closes inherited handles in the child, so there the child gets the two pipes as its stdin (fd 0) and stdout (fd 1).
                bool mono = Type.GetType("Mono.Runtime") != null;
                if (mono) { clientProcess.StartInfo.RedirectStandardInput = clientProcess.StartInfo.RedirectStandardOutput = true; clientProcess.StartInfo.Arguments = "--in 0 --out 1 " + p2; }
                // After a successful start under Mono, the anonymous server streams are disposed
                // and replaced by the child's standard input and output streams.
                try { clientProcess.Start(); if (mono) { pipeOut.Dispose(); pipeIn.Dispose(); pipeOut = clientProcess.StandardInput.BaseStream; pipeIn = clientProcess.StandardOutput.BaseStream; } }
                catch (Exception ex)
                {
                    // If the child can't start, both streams end up null, so later Write and
                    // Read<T> calls return false instead of throwing.
                    Log.Error(string.Format("Can't start [{0} {1}]: {2}, {3}", p1, clientProcess.StartInfo.Arguments, ex.GetType(), ex.Message));
                    pipeIn.Dispose(); pipeIn = null;
                    pipeOut.Dispose(); pipeOut = null;
                }
            }
            else
            {
                // In client mode p1 is the handle to read from and p2 the handle to write to.
                Log.Info("Create pipe with " + p1 + "," + p2);
                try
                {
                    // Create the pipes
                    pipeIn = new AnonymousPipeClientStream(PipeDirection.In, p1);
                    pipeOut = pipeOut = new AnonymousPipeClientStream(PipeDirection.Out, p2);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Got {0} ({1})", ex.Message, ex));
                    throw;
                }
            }
        }

        public bool Write(object obj)
        {
            if (pipeOut != null) try
                {
                    Formatter.Serialize(pipeOut, obj);
                    // Flushing pushes the record through at once, so the reader is not left
                    // waiting on buffered data.
                    pipeOut.Flush();
                    return true;
                }
                catch (Exception ex) { Log.Error(string.Format("Can't write {0} - Exception {1} ({2})", obj, ex.GetType(), ex.Message)); }
            return false;
        }
        /// <summary>
        /// The overloads write left to right and stop at the first failed write through &amp;&amp;,
        /// so the reader may get only some of the objects.
        /// </summary>
        public bool Write(object o1, object o2) => Write(o1) && Write(o2);

        public bool Write(object o1, object o2, object o3) => Write(o1, o2) && Write(o3);

        public bool Write(object o1, object o2, object o3, object o4) => Write(o1, o2, o3) && Write(o4);

        public bool Write(List<object> ListOfObjects)
        {
            bool b = true;
            foreach (object obj in ListOfObjects) if (!Write(obj)) { b = false; break; }
            return b;
        }

        /// <summary>
        /// Unlike Read&lt;T&gt;, this lets exceptions through, which is how Loop.Run in the data
        /// processor notices that the pipe closed.
        /// </summary>
        public object Read() => Formatter.Deserialize(pipeIn);

        public bool Read<T>(out T obj)
        {
            obj = default;
            if (pipeIn != null) try
                {
                    // A wrong T throws InvalidCastException, which is caught and logged like any
                    // read failure, leaving obj at default.
                    obj = (T)Formatter.Deserialize(pipeIn);
                    return true;
                }
                catch (Exception ex) { Log.Error(string.Format("Can't read {0} - Exception {1} ({2})", typeof(T).ToString(), ex.GetType(), ex.Message)); }
            return false;
        }

        public bool Read<T1, T2>(out T1 o1, out T2 o2)
        {
            // o2 is set first because && may skip Read<T2>, and an out parameter must be assigned
            // on every path.
            o2 = default;
            return Read<T1>(out o1) && Read<T2>(out o2);
        }
        public bool Read<T1, T2, T3>(out T1 o1, out T2 o2, out T3 o3)
        {
            o3 = default;
            return Read<T1, T2>(out o1, out o2) && Read(out o3);
        }

        public bool Read<T1, T2, T3, T4>(out T1 o1, out T2 o2, out T3 o3, out T4 o4)
        {
            o4 = default;
            return Read<T1, T2, T3>(out o1, out o2, out o3) && Read(out o4);
        }

    }
}
