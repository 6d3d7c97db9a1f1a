/*
 * Variant of GotoPosition with its own class identifier that forces Type to relative before each
 * start, so the angle targets use the fixed non-absolute offset.
 */
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Commands
{
    public class GotoPositionRelative : GotoPosition
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public new const string _ClassIDString = "7e49cb82-b06d-4491-9a97-9d94f3578d57";

        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public GotoPositionRelative(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Type is overwritten on every start, replacing any stored value, before the base start
        /// logic runs.
        /// </summary>
        public override bool StartExecuting(ILaboratory gonio)
        {
            SetTypeToRelative();

            return base.StartExecuting(gonio);
        }

        private void SetTypeToRelative()
        {
            Type = SwitchAbsoluteRelative.sarRelative;
        }
    }
}
