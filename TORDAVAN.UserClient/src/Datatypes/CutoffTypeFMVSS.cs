/*
 * Cutoff type whose gradient is the absolute difference of the base-10 logarithms of two values.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypeFMVSS : CutoffType
    {
        #region fields
        public static readonly ObjectID _ClassID = new ObjectID("ac414f4c-5eb6-4ec2-ad55-9f169524c1ae");
        #endregion

        #region constructor
        public CutoffTypeFMVSS(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Values below _minval are replaced by _logminval before the logs are compared. Both logs
        /// must be strictly above _logminval, so a clamped value gives 0. For example, 100 and 1000
        /// give |2 - 3| = 1.
        /// </summary>
        public override float Gradient(float e1, float e2)
        {

            float l1 = e1 < _minval ? _logminval : (float)Math.Log10(e1);
            float l2 = e2 < _minval ? _logminval : (float)Math.Log10(e2);
            if (_logminval < l1 && _logminval < l2)
            {
                return Math.Abs(l1 - l2);
            }

            return 0;
        }
        #endregion
    }
}
