/*
 * Exposes the repository's connection manager through a link: the dependence function looks up the
 * base repository's modification agent and hands it back as a ConnectionManager.
 */
namespace VELNENEX.Core
{

    // ==================================================================================================== //
	//                                           class ConnectionsLink                                      //
	// ==================================================================================================== //

    /// <summary>
    /// A link to the connection manager of the repository.
    /// </summary>
    public class ConnectionsLink : Link
    {
        public static readonly ObjectID _ClassID = new ObjectID("1F045858-6C8D-4952-A31C-4F1C318E91DE");

        #region Constructors

		public ConnectionsLink(IComplexProperty parent) : base(parent) { }

		#endregion
		#region Dependence functions: Connections
		public Dictionary	_func_Connections(IDependenceTarget target)
		{
			// The as cast yields null when the agent is unset or of another type;
			// ConnectionManager._Initialize registers itself as this agent.
			return _Repository.BaseRepository.ModificationAgent as ConnectionManager;
		}
		#endregion
	}
}
