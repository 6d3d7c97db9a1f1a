/*
 * A Singleton subtype whose constructor and initialization defer entirely to the base class.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient
{
    public class LinienType :Singleton
    {
        public LinienType(IComplexProperty parent) : base(parent) {  }

        public override void _Initialize()
        {
            base._Initialize();
            
        }
    }
}
