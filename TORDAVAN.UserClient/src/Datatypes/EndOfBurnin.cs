/*
 * Holds two fixed ObjectIDs, endBurninAtEndOfBurnin and endBurninIfToleranceOk, as the selectable
 * values; the class keeps no state of its own beyond its Singleton base.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class EndOfBurnin : Singleton
    {
        public EndOfBurnin(IComplexProperty parent) : base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        public static readonly ObjectID endBurninAtEndOfBurnin =
            new ObjectID("8d8cbcfe-d249-4419-a541-0e6bd687351a"); // endBurninAtEndOfBurnin
        public static readonly ObjectID endBurninIfToleranceOk =
            new ObjectID("5e476d85-05b2-4c1d-a5e6-cdea7d124242"); // endBurninIfToleranceOk
    }
}
