using System;
using log4net;

namespace VELNENEX.Core
{
    /// <summary>
    /// Database server: creates the ConnectionManager in the temporary store, opens its TCP
    /// servers (ConnectionManager.Start) and processes the client requests on the loop thread.
    /// </summary>
    public class ServerApplication : ServiceApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public new static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000272");

        public ServerApplication(IComplexProperty parent) : base(parent)
        {
        }

        public override void _Start(Options options, Application parentApplication)
        {
            IRepository repository = _Repository.BaseRepository;
            ConnectionManager manager = repository.LocalTempRepository.create<ConnectionManager>(ConnectionManager._ClassID, false);
            manager.ACL = repository.tryGet<User>(repository.Root)._ACL_RW_World_R;
            manager.RequestPresent += sender => BeginInvoke(new Action(manager.ProcessRequests));
            manager.Start(options);
            Log.InfoFormat("ServerApplication: listening on {0}:{1}", options.Host, options.Port);
            base._Start(options, parentApplication);
        }
    }
}
