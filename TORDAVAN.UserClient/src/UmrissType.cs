/*
 * A Singleton subtype that hands its parent to the base and runs only base initialization.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient
{
    public class UmrissType : Singleton
    {
        public UmrissType(IComplexProperty parent) : base(parent) {  }

        public override void _Initialize()
        {
            base._Initialize();           

        }
    }
}
