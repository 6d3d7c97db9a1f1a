/*
 * Cutoff type whose gradient is the relative difference of two values, with the base offset set to
 * half the test width.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypeECE : CutoffType
    {
        #region fields
        public static readonly ObjectID _ClassID = new ObjectID("80aaee3f-c041-41d0-997f-c8306d69fecb");
        #endregion

        #region protected attributes
        /// <summary>
        /// Half of TestWidth, so a TestWidth of 0.2 gives an offset of 0.1.
        /// </summary>
        protected override float BaseOffset => TestWidth / 2;
        #endregion

        #region constructor
        public CutoffTypeECE(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// |e2 - e1| / (e2 + e1), so 10 and 30 give 20 / 40 = 0.5. A zero or negative value in
        /// either argument returns 0, which also keeps the sum from being 0.
        /// </summary>
        public override float Gradient(float e1, float e2)
        {
            if (0 < e1 && 0 < e2)
            {
                return Math.Abs(e2 - e1) / (e2 + e1);
            }
            return 0;
        }
        #endregion
    }
}
