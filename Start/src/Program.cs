using System;
using System.Reflection;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using VELNENEX.Core;
using VELNENEX.Core.Setup;

namespace TORDAVAN.Start
{
    /// <summary>
    /// Starts the application that the configuration of the user (-u) names for -a on the
    /// database given by the options, e.g.
    /// TORDAVAN.Start.exe -s -basedir=DIR -initialize=initial.xml -u=Admin -a=ELVIFENBatchApplication -c="update -target=..."
    /// and saves the database at the end unless -nosaveonexit is given. Exit code 0: done,
    /// 1: a batch command failed, 2: no application was loaded.
    /// </summary>
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
        public static int Main(string[] args)
        {
            var repository = LogManager.GetRepository(Assembly.GetEntryAssembly());
            log4net.Config.BasicConfigurator.Configure(repository);

            var options = new Options(args);
            ((Hierarchy)repository).Root.Level = options.VerboseLogging ? Level.Debug : Level.Info;
            options.DumpToLog();

            Application application = Application._Load(options);
            if (application == null)
            {
                Log.ErrorFormat("Application '{0}' not loaded", options.Application);
                return 2;
            }
            application._Run(options);
            if (!options.Nosaveonexit)
            {
                application._Repository.MainRepository.Save();
            }
            var batch = application as BatchApplication;
            return batch == null || batch.Succeeded ? 0 : 1;
        }
    }
}
