/*
 * Declares a framework object type whose only content is the base constructor, a class logger and
 * a fixed class identifier, held both as an ObjectID and as the same text in a string constant.
 */
using System;
using System.Reflection;
using log4net;
using VELNENEX.Core;
namespace TORDAVAN.UserClient.Calculation
{
    public class Integral : VELNENEX.Core.Object
    {
        public Integral(IComplexProperty parent) : base(parent)
        {
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("ccaf10db-7bbd-4422-b440-625d614dd85c");

        public const string _ClassIDString = "ccaf10db-7bbd-4422-b440-625d614dd85c";
    }
}
