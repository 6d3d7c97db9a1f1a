using System;
using System.Reflection;
using VELNENEX.Core;
using VELNENEX.Forms;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Commands;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Actions;
using System.Windows.Forms;
using Tools.Math;
using VELNENEX.Forms.Actions;

namespace TORDAVAN.UserClient.Commands
{
    #region Classdescription
    /// <summary>
    /// This class implements the FlickerMeasurement.
    /// </summary>
    #endregion
    public class FlickerMeasurement : Measurement
    {
        #region Constructors
        public const string _ClassIDString = "8bc4d50b-6cfd-4732-91e4-e232f1ebf1f4";
        #region Classdescription
        /// <summary>
        /// This is the FlickerMeasurement constructor.
        /// The first parameter is always the IObject parent.
        /// </summary>
        #endregion
        public FlickerMeasurement(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
        }

        #endregion

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #region Functions

        #region Public

        /// <summary>
        /// Creating is called after the composite values are done.
        /// </summary>
        /// <param name="reason">reason for the creation of the object.<br></br>
        /// <seealso cref="_Restoring"/>
        ///  <seealso cref="_Replicating" />
        ///  <seealso cref="_Creating" />
	    /// </param>	
        public override void _Creating(VELNENEX.Core.ComplexValue._CreateReason reason)
        {
            // The base class runs first so that the inherited properties exist before this method
            // sets them.
            base._Creating(reason);
            // Only a fresh creation sets up defaults and child commands; restoring or replicating
            // keeps the values already stored.
            if (reason != VELNENEX.Core.ComplexValue._CreateReason.New)
                return;

            
            Channel = new ObjectID("3a6cee53-947f-46a0-89d6-7fe24d1adc55");
            Control = TORDAVAN.UserClient.Datatypes.SwitchCurrentVoltage.sllVoltage;
            // The flicker command, stabilization step and bulb are created in this order; if any
            // create returns null the method stops, leaving the earlier children linked and
            // skipping _Synchronize.
            var fc = _Repository.Create<FlickerCommand>(FlickerCommand._ClassID);
            if (fc == null) return;
            fc.Name = "Flicker Command";
            // Children take this measurement's ACL and group, so access to them follows the
            // parent.
            fc.ACL = ACL;
            fc.Group = Group;
            Program = fc.ObjectID;

            //add a stabilization command
            var st = _Repository.Create<Stabilize>(TORDAVAN.UserClient.Commands.Stabilize._ClassID);
            if (st == null) return;
            st.Name = "Stabilize";
            st.ACL = ACL;
            st.Group = Group;
            // Stabilization sample time of two seconds.
            st.SampleTime = new TimeSpan(0,0,2);
            Stabilize = st.ObjectID;

            //add a bulb
            var bulb = _Repository.Create<Bulb>(TORDAVAN.UserClient.Data.Bulb._ClassID);
            if (bulb == null) return;
            bulb.Name = "Bulb";
            bulb.ACL = ACL;
            bulb.Group = Group;
            Bulb = bulb.ObjectID;

            // Runs only when all three children were created and linked.
            _Synchronize();
        }

        #endregion

        #endregion
    }
}
