/*
 * Cutoff type whose gradient is the log10 difference of two values divided by TestWidth.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypeFormerECE : CutoffType
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Same text as _ClassID below; the two must be changed together.
        /// </summary>
        public const string _ClassIDString = "fab8474e-fb2f-41bf-b4aa-a2fe9b5f95f9";

        public static readonly ObjectID _ClassID = new ObjectID("fab8474e-fb2f-41bf-b4aa-a2fe9b5f95f9");
        #region constructor
        public CutoffTypeFormerECE(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clamps and checks like the FMVSS variant, then divides by TestWidth. With 100 and 1000
        /// and a TestWidth of 0.5, the result is 1 / 0.5 = 2. If either value falls below _minval,
        /// the result is 0.
        /// </summary>
        public override float Gradient(float e1, float e2)
        {
            float l1 = e1 < _minval ? _logminval : (float)Math.Log10(e1);
            float l2 = e2 < _minval ? _logminval : (float)Math.Log10(e2);
            if (_logminval < l1 && _logminval < l2)
            {
                return Math.Abs(l1 - l2) / TestWidth;
            }
            return 0;
        }
        #endregion
    }
}
