/*
 * Command that resets the GOCL parameters held by the laboratory's goniometer. Execute acts only
 * when the laboratory implements IGoniometerLab and its goniometer implements IHaveGOCLParameter.
 * In that case it calls ResetGOCLParameters and reports csDone.
 */
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.GOCL;
using VELNENEX.Core;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace TORDAVAN.UserClient.Commands
{
    #region Classdescription
    /// <summary>
	/// This class implements the GOCLSetZeroHeadlampPosition.
	/// </summary>
	#endregion
    public class GOCLSetZeroHeadlampPosition : Command
    {
        #region Constructors
        /// <summary>
        /// Class ID string from which _ClassID is built below.
        /// </summary>
        public const string _ClassIDString = "f3f0e19b-bf55-42ec-bb80-ef2969015b4e";
        #region Classdescription
        /// <summary>
        /// This is the GOCLSetZeroHeadlampPosition constructor.
        /// The first parameter is always the IObject parent.
        /// </summary>
        #endregion
        public GOCLSetZeroHeadlampPosition(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
		}
        #endregion

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #region Functions

        #region Public

        /// <summary>
        /// If either type check fails, the method returns csNotDone without touching any device.
        /// Nothing here catches exceptions, so a failure inside ResetGOCLParameters reaches the
        /// caller.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {
            if (labor is IGoniometerLab)
            {
                var l = labor as IGoniometerLab;
                var gonio = l.GetGoniometer();
                if (gonio is IHaveGOCLParameter)
                {
                    var go_gonio = gonio as IHaveGOCLParameter;
                    go_gonio.ResetGOCLParameters();
                    return CommandState.csDone;
                }
            }
            return CommandState.csNotDone;
        }
        #endregion

        #endregion
    }
}
