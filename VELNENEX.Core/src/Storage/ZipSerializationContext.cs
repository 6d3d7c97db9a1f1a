/*
 * Writes entries into one zip archive on a file stream, either directly through _WriteEntry or
 * through a bounded queue drained by a worker thread. In queued mode, Enqueue hands entries to
 * CompressThread. Close posts a stop entry, waits for the thread to signal that it is done, then
 * closes the zip and the file. The archive uses Zip64 and compression level 5, and all data is
 * copied through one 1 MiB buffer.
 */
using Stream = System.IO.Stream;

namespace VELNENEX.Core.Storage
{
	using System;
	using System.Collections.Generic;
	using IO = System.IO;
	using Calendar = System.Globalization.GregorianCalendar;
	using System.Threading;
	using Core.Types;
	using String = System.String;

	using Zip = ICSharpCode.SharpZipLib.Zip;
	using Core = ICSharpCode.SharpZipLib.Core;

	using Timestamp = System.DateTime;
	using Timespan = System.TimeSpan;
	using Enumerator = System.Collections.IEnumerator;
	using DictionaryEntry = System.Collections.DictionaryEntry;
	using Hashtable = System.Collections.Hashtable;
	using Text = System.Text;

	using log4net;
	using System.Reflection;

	public class ZipSerializationContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const int Shift1M = 20;
		public const int CompressionLevel = 5;
		/// <summary>
		/// A queue item. The constructor taking a stream carries one entry to write, and the
		/// parameterless one makes the stop marker that ends the worker thread.
		/// </summary>
		public class ZipEntry
		{
			public readonly bool StopThread;
			public Object Stream;
			public String FileName;
			public String Comment;
			public Timestamp CreationTime;

			public ZipEntry(Object stream, String filename, String comment=null, Timestamp creationTime=new Timestamp())
			{
				this.StopThread=false;
				this.Stream = stream;
				this.FileName = filename;
				this.Comment = comment;
				this.CreationTime = creationTime;
			}

			public ZipEntry()
			{
				this.Stream = null;
				this.StopThread=true;
			}
		}


		private Zip.ZipOutputStream outputStream;
		private IO.FileStream	_fileStream;

		/// <summary>
		/// 1 &lt;&lt; 20 = 1048576 bytes. It is shared by every copy along with outputStream, so
		/// _WriteEntry must not run on two threads at once.
		/// </summary>
		private byte[] buffer = new byte[1 << Shift1M];

		private Thread _outputThread;
		private System.Collections.Queue _queue;
		private Timestamp _startTime;
		private ManualResetEvent _event;

		public ZipSerializationContext(BinaryFileContext.OutputStream fileStream, bool useThreadAndQueue=true)
		{
			this._startTime = new Timestamp(2012, 1, 1);
			this._fileStream = fileStream.FileStream;
			this.outputStream = new Zip.ZipOutputStream(this._fileStream);
			this.outputStream.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;
			this.outputStream.SetLevel(CompressionLevel);
			if (useThreadAndQueue)
			{
				// asynchronious output mode (use a separate thread for writing blobs to prevent congestions)
				this._event = new ManualResetEvent(false);
				this._event.Reset();
				_queue = new System.Collections.Queue();
				this._outputThread = new Thread(this.CompressThread);
				_outputThread.Name = "ZipOutputThread";
				_outputThread.SetApartmentState(ApartmentState.STA);
				this._outputThread.Start();
			}
			else
			{
				_queue = null;
				_outputThread = null;
				_event = null;
			}
		}

		public void Enqueue(ZipEntry entry)
		{
			if (_queue == null)
				throw new Exception("Context started without thread and queue, enqueue not possible");
			while (true)
			{
				lock (_queue)
				{
					// At most 10 entries wait at a time. When the queue is full, the caller
					// releases the lock, sleeps 10 ms and retries.
					if (_queue.Count < 10)
					{
						_queue.Enqueue(entry);
						Monitor.Pulse(_queue);
						break;
					}
				}
				Thread.Sleep(10);
			}
		}

		public void Close()
		{
			if (_queue != null)
			{
				lock (this._queue)
				{
					this._queue.Enqueue(new ZipEntry());
					Monitor.Pulse(this._queue);
				}
				// Blocks until CompressThread has written everything queued ahead of the stop
				// marker, so the streams are not closed while it is still writing.
				_event.WaitOne();
				_queue.Clear();
			}
			this.outputStream.Close();
			this.outputStream.Dispose();

			_fileStream.Close();
			_fileStream.Dispose();
		}

		public void _WriteEntry(ZipEntry srcEntry)
		{
			Stream inStream = srcEntry.Stream as Stream;
			if (inStream == null)
			{
				return;
			}


			// Memory streams are rewound so they are read from the start; other streams are copied
			// from wherever they currently stand.
			if (inStream is IO.MemoryStream)
			{
				inStream.Position = 0;
			}
			Zip.ZipEntry e = new Zip.ZipEntry(srcEntry.FileName);
			this.outputStream.PutNextEntry(e);
			// The time is set only when it is after the fixed start; otherwise the time set by the
			// ZipEntry constructor stays.
			if (Timestamp.Compare(this._startTime, srcEntry.CreationTime) < 0)
				e.DateTime = srcEntry.CreationTime;
			e.Comment = srcEntry.Comment;
			// A copy failure is logged with the entry name and not rethrown, so the following
			// entries are still written.
			try
			{
				Core.StreamUtils.Copy(inStream, this.outputStream, buffer);
				inStream.Close();
				inStream.Dispose();
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message+" for Blob "+srcEntry.FileName);
			}
		}

		private void CompressThread()
		{
			while (true)
			{
				// Wait until an entry is posted to _queue.
				ZipEntry entry = null;
				lock (this._queue)
				{

					// Waits under the lock until Enqueue or Close pulses. The loop guards against
					// waking while the queue is still empty.
					while (_queue.Count == 0)
						System.Threading.Monitor.Wait(this._queue);
					entry = this._queue.Dequeue() as ZipEntry;
				}
				if (entry != null)
				{
					if (entry.Stream == null || entry.StopThread)
						break;
					_WriteEntry( entry);

				}
			}
			_event.Set();
		}
	}
}
