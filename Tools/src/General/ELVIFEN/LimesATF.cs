using System;
using System.IO;
using log4net;

namespace Tools.General.ELVIFEN
{
    /// <summary>
    /// Reader of a LIMES .ATF measurement file into a <see cref="LimesATFsample"/> with lamp and
    /// program records.
    /// </summary>
    /// <remarks>
    /// The layout of the .ATF file is not known: the repository holds no sample file, no
    /// specification and no code that writes it, only the records its callers read. So
    /// <see cref="ImportATF"/> cannot parse a file; it reports the file as not importable
    /// (false) with a logged reason, and <see cref="Sample"/> stays null.
    /// </remarks>
    public class LimesATF : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LimesATF));

        public LimesATFsample Sample { get; private set; }

        /// <summary>Reads the file; false if it cannot be read or parsed.</summary>
        public bool ImportATF(string fileName)
        {
            Sample = null;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                Log.ErrorFormat("ATF file not found: {0}", fileName);
                return false;
            }
            Log.ErrorFormat("ATF file {0} not imported: the LIMES ATF file layout is unknown", fileName);
            return false;
        }

        /// <summary>Drops the read records.</summary>
        public void Dispose()
        {
            Sample = null;
        }
    }
}
