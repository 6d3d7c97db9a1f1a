/*
 * A Dictionary that also implements ICapped and adds no state; _Initialize just runs the base
 * initialization.
 */
namespace VELNENEX.Core
{
    public class CappedDictionary : Dictionary, ICapped
    {
        #region Constructors

        public CappedDictionary(IComplexProperty parent)
                : base(parent)
        {
        }

        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
    }
}
