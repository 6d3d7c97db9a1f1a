/*
 * Copies a chosen set of blobs from numbered source zip files into one new destination zip.
 * ThreadProcedure walks files 1 to HighestFileNo. In each file it copies entries named 'B' plus a
 * blob ID, but only when the ID is in the list and the source's blob map places it in that same
 * file. Writing is synchronous, through a ZipSerializationContext made without its worker thread.
 * DoneEvent is set when the run ends, even on failure, so WaitThreadDone can block until then.
 */
using Stopwatch = System.Diagnostics.Stopwatch;

namespace VELNENEX.Core.Storage
{
	using System;
	using Threading = System.Threading;
	using IO = System.IO;
	using ICSharpCode.SharpZipLib.Zip;

	using Timestamp = System.DateTime;

	using Timespan = System.TimeSpan;
	using System.Collections.Generic;
	using log4net;
	using System.Reflection;
	using Tools.General;

	public class ThreadCopyBlobs
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private Timestamp startTime;
		private BinaryFileContext Source;
		private BinaryFileContext Destination;
		private List<BlobID> BlobIDs;
		private Threading.ManualResetEvent DoneEvent;

		public ThreadCopyBlobs(BinaryFileContext src, BinaryFileContext dst, IEnumerable<BlobID> blobs)
		{
			this.Source = src;
			this.Destination = dst;
			// Entry times after this fixed point are kept; earlier ones are replaced by the time
			// of the copy.
			this.startTime = new Timestamp(2012, 1, 1);
			this.BlobIDs = new List<BlobID>();
			foreach (BlobID id in blobs)
				this.BlobIDs.Add(id);
			DoneEvent = new Threading.ManualResetEvent(false);
		}

		public void ThreadProcedure()
		{
			// Reset first so that a repeated run makes WaitThreadDone block again until this run
			// finishes.
			DoneEvent.Reset();
			try
			{
			Log.InfoFormat("Start Copy blobs from {0} files", Source.HighestFileNo);

			ZipSerializationContext dstFile = new ZipSerializationContext(Destination.Create(), false);
			Stopwatch sweatch = Stopwatch.StartNew();
			Stopwatch swatch1 = new Stopwatch();
			int count = 0;
			long totalelapsed=0;
			for (int f = 1; f <= Source.HighestFileNo; f++)
			{
				String fileName = Source.BuildFilename(f);
				if (IO.File.Exists(fileName))
				{

					using (ZipFile srcFile = new ZipFile(fileName))
					{
						swatch1.Restart();
						long lastelapsed=swatch1.ElapsedMilliseconds;
						int n=0;

						foreach (ZipEntry srcEntry in srcFile)
						{
							try
							{
								if (srcEntry.Name.Length > 0 && srcEntry.Name[0] == 'B')
								{
									var blobid = new BlobID(srcEntry.Name.Substring(1));
									int _src_zip_no = 0;
									if (blobid.IsValid() && this.BlobIDs.Contains(blobid) && this.Source.BlobFileMap.TryGetValue(blobid, out _src_zip_no))
									{
										// An entry for a listed blob is skipped in every file
										// other than the one the map names. A blob present in
										// several files is therefore copied only from its mapped
										// file.
										if (_src_zip_no == f)
										{
											// have to copy this one !
											var s = srcFile.GetInputStream(srcEntry);
											Timestamp lastupdate;
											if (Timestamp.Compare(startTime, srcEntry.DateTime) < 0)
												lastupdate = srcEntry.DateTime;
											else
												lastupdate = Timestamp.Now;

											dstFile._WriteEntry(new ZipSerializationContext.ZipEntry(s, srcEntry.Name, srcEntry.Comment, lastupdate));
											long elapsed=swatch1.ElapsedMilliseconds;
											long chunkElapsed=elapsed-lastelapsed;
											lastelapsed=elapsed;
											totalelapsed+=chunkElapsed;
											n++;
										}
									}
								}
							}
							catch (Exception ex)
							{
								// A failing entry is logged and skipped, and the loop goes on with
								// the next entry.
								Log.Error(ex.Message);
							}
						}

						Log.Info($"{fileName}: {n} blobs in {BinaryFileAdapter.hhmmss(swatch1.ElapsedMilliseconds)}/{BinaryFileAdapter.hhmmss(totalelapsed)}");
						count+=n;

					}
				}
				else
					Log.WarnFormat("File: {0} does not exist !", fileName);
			}

			sweatch.Stop();
			Log.InfoFormat("Copied {0} blobs in {1}", count, BinaryFileAdapter.hhmmss(sweatch.ElapsedMilliseconds));

			// Closing finishes the destination zip. It is not reached if an exception escapes
			// above, but DoneEvent is still set in that case.
			dstFile.Close();
			}
			finally
			{
				DoneEvent.Set();
			}
		}

		public void WaitThreadDone()
		{
			DoneEvent.WaitOne();
		}
	}
}
