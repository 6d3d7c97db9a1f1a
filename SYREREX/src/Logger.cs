using System.Reflection;
using log4net;

namespace SYREREX
{
    /// <summary>
    /// The one logger of the automation objects (log4net, named after this class). Configuration is
    /// up to the host (e.g. log4net.Config.XmlConfigurator in the host's start).
    /// </summary>
    internal static class Logger
    {
        internal static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
