/*
 * Translates the two device speeds between ObjectIDs and the integer codes 0 and 1. The two
 * getSpeed overloads handle unknown input differently. An unknown ID falls back to speedFast, so
 * converting it back yields Fast. An unknown integer yields ObjectID.Null.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class DeviceSpeed : Singleton
    {
        public const string _ClassIDString = "5520cddd-f7de-42ef-997d-0862c34009b2";

        public static readonly ObjectID _ClassID = new ObjectID("5520cddd-f7de-42ef-997d-0862c34009b2");
        /// <summary>
        /// The int codes the getSpeed overloads return and accept; the switch cases 0 and 1 match
        /// them.
        /// </summary>
        public const int speedFast = 0;
        public const int speedSlow = 1;
        public static readonly ObjectID Fast = new ObjectID("95898e6e-c75f-4e59-875e-93e532097756");
        public static readonly ObjectID Slow = new ObjectID("45528198-4c24-4691-a6bb-568306b49555");

        #region constructor
        public DeviceSpeed(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region methods for base access
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion

        /// <summary>
        /// Falls back to speedFast for any ID equal to neither Fast nor Slow.
        /// </summary>
        public static int getSpeed(ObjectID speed)
        {
            if (speed.Equals(Fast))
                return speedFast;
            if (speed.Equals(Slow))
                return speedSlow;
            return speedFast;
        }

        /// <summary>
        /// Only 0 and 1 map to an ID. Any other value, such as 2 or -1, gives ObjectID.Null.
        /// </summary>
        public static ObjectID getSpeed(int speed)
        {
            switch (speed)
            {
                case 0:
                    return Fast;
                case 1:
                    return Slow;

            }
            return ObjectID.Null;
        }
    }

}
