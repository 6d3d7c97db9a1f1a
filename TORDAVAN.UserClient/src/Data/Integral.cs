using System;

using VELNENEX.Core;
using log4net;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Class with only an identity; its class ID must stay stable for stored objects to resolve.
    /// </summary>
    public class Integral : VELNENEX.Core.Object
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The ID of the class represented by this object
        /// </summary>		
        public const string _ClassIDString = "ccaf10db-7bbd-4422-b440-625d614dd85c";
        /// <summary>
        /// Hides the base class ID with this type's own ID.
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString); // a good ClassID 

        public Integral(IComplexProperty parent) : base(parent) {}


    }
}
