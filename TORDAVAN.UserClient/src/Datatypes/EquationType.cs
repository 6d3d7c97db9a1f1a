/*
 * Provides two fixed ObjectIDs, eqtLessOrEqual and eqtGreaterOrEqual, as the selectable comparison
 * kinds; the class stores nothing, and _Initialize only defers to the base.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class EquationType : Singleton
    {
        public EquationType(IComplexProperty parent) : base(parent)
        {
        }
        
        public override void _Initialize()
        {
            base._Initialize();
        }

        // Enums
        
        public static readonly ObjectID eqtLessOrEqual = new ObjectID("25e97951-19fe-40b0-8585-25cbedd07546");
        public static readonly ObjectID eqtGreaterOrEqual = new ObjectID("287886ca-536b-4f20-87f0-f5f0e6e5e265");
    }
}
