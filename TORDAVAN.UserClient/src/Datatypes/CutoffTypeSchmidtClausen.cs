/*
 * Cutoff type whose gradient is the relative difference of two values divided by log-e of 10 and
 * by TestWidth.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypeSchmidtClausen : CutoffType
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public const string _ClassIDString = "e16fb201-de71-4254-93c1-f334446fd308";

        public static readonly ObjectID _ClassID = new ObjectID("e16fb201-de71-4254-93c1-f334446fd308");
        #region constructor
        public CutoffTypeSchmidtClausen(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        public override float Gradient(float e1, float e2)
        {
            double d = this.TestWidth;
            // Math.Log(10, Math.E) is ln 10, about 2.3026. With e1 = 10, e2 = 30 and TestWidth 1,
            // the result is 20 / 20 / 2.3026, about 0.434. A TestWidth of 0 or a zero sum leaves
            // the float division at infinity or NaN.
            double gradient = (1.0 / Math.Log(10, Math.E)) * (1.0 / d) * (Math.Abs(e1 - e2) / (0.5 * (e1 + e2)));
            return (float)gradient;
        }
        #endregion
    }
}
