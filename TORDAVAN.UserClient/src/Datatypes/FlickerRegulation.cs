/*
 * Lists the selectable flicker regulations as fixed ObjectIDs: EnergyStarRegulation,
 * IEC61547Regulation and IEC63158Regulation, plus the class's own _ClassID. The class keeps no
 * values of its own; callers pick one of these IDs and compare against it.
 */
using log4net;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerRegulation : Singleton
    {
        public const string _ClassIDString = "c7aad6fc-81cf-4d07-bd5a-a25e7bfbd7ab";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FlickerRegulation(IComplexProperty parent) : base(parent)
        {
        }
        
        // Enums
        
        public static readonly ObjectID EnergyStarRegulation =
            new ObjectID("7b94c6ea-6a9c-490b-9749-24adc3039a26");
        public static readonly ObjectID IEC61547Regulation =
            new ObjectID("bf230c1b-bb17-4573-b663-c84b1547dcdc"); // IEC 61547
        public static readonly ObjectID IEC63158Regulation =
            new ObjectID("8a1ad66f-0a84-4e12-907e-ffa820b1a2a1"); // IEC 63158
        public static readonly ObjectID _ClassID = new ObjectID("c7aad6fc-81cf-4d07-bd5a-a25e7bfbd7ab");
    }
}
