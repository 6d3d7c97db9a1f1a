/*
 * Defines a command type that adds to Command only a constructor passing the parent through, a
 * fixed class identifier and an OnlyShowBusyCommand override that reports true.
 */
using VELNENEX.Core;
using VELNENEX.IO;
using TORDAVAN.General;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;

using System.Security.Cryptography.X509Certificates;



using static TORDAVAN.UserClient.VirtualGoniometer.MatchRatings;
using static TORDAVAN.General.Result;

using ELVIFEN.Camera.Calibration;


#pragma warning disable 1591

namespace TORDAVAN.UserClient.Commands
{
    public class HCGLcommand : Command
    {
        #region Private attributes
        /// <summary>
        /// Logger named after the declaring type, found by reflection on the current method.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Public override attributes
        /// <summary>
        /// Reports true for every instance, whatever its state.
        /// </summary>
        public override bool OnlyShowBusyCommand
        {
           get{ return true;}
        }
        #endregion

        #region Constructors
        public HCGLcommand(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region Reflection Code
        /// <summary>
        /// Identifier string from which _ClassID is built once, when the type is initialised.
        /// </summary>
        public const string _ClassIDString = "6327de7b-1107-491a-8c37-d91d4fb4260e";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);

        #endregion Reflection Code
    }
}
