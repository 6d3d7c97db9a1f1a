using System;
using System.Collections.Generic;
using System.Drawing;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using VELNENEX.IO;
using VELNENEX.Reports;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Defines different cutoff criteria.
    /// </summary>
    public class CutoffType : Singleton, IEquatable<CutoffType>
    {
        #region ClassID's for all Cutoff types
        //ClassID's
        public const string _ClassIDString = "4096a721-8cbf-470a-b965-3138e44d897f";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly ObjectID ECE_FMVSS = new ObjectID("86b097fd-e6bd-43ac-80fa-e4e84aec96c9");
        public static readonly ObjectID FormerECE = new ObjectID("4dec719a-18b2-466e-8720-5966ea3c32fb");
        public static readonly ObjectID SchmidtClausen = new ObjectID("5027a38a-8654-4625-bb5a-4f2a200a30bf");
        public static readonly ObjectID FrenchFormula = new ObjectID("85a6552d-07ed-435d-bb78-dfdedf0d36dd");
        public static readonly ObjectID Pollack = new ObjectID("989a5d21-e66c-4f43-9f42-cd806f4bec96");
        public static readonly ObjectID ISO4182 = new ObjectID("51750750-8e31-4007-96d7-b0b68b3e331a");
        #endregion


        #region Properties
        #region TestWidth
        public float TestWidth
        {
            get { return _testWidth; }
            set { _testWidth = value; }
        } private float _testWidth;
        #endregion
        #endregion

        #region Logo?Info members
        // some fields to speed up computation
        // min and logmin values to use before log10()
        protected float _minval;
        protected float _logminval;


        #endregion


        #region Constructor
        public CutoffType(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion


        #region Other methods
        /// <summary>
        /// compute a "BaseOffset" used in Function.
        /// </summary>
        protected virtual float BaseOffset { get { return 0.0f; } }

        /// <summary>
        /// computation via function
        /// </summary>
        /// <returns>visibility value</returns>
        public virtual float Maximum(ScanData scan, float testWidth, out float xp, out float yp)
        {
            // compute the function
            _InitMinValues(scan);
            // Function is a lazy iterator, so nothing it does, including the TestWidth update,
            // happens until the result is enumerated.
            var ret = Function(scan, testWidth);

            // find max, the point and the value
            var maxVal = 0.0f;
            // Starts at zero, so if no gradient is positive the result is 0 at position 0, not at
            // scan.From; the strict < keeps the first of equal maxima.
            var maxPos = 0.0f;
            foreach (PointF p in ret)
                if (maxVal < p.Y)
                {
                    maxVal = p.Y;
                    maxPos = p.X;
                }

            // save the scan position and return the maximum
            if (scan.IsVertical)
            {
                // A vertical scan has its fixed coordinate in X, so the found position goes to Y.
                xp = scan.At;
                yp = maxPos;
            }
            else
            {
                xp = maxPos;
                yp = scan.At;
            }
            return maxVal;
        }

        /// <summary>
        /// computation via function
        /// </summary>
        /// <returns>visibility function</returns>
        public virtual IEnumerable<PointF> Function(ScanData scan, float testWidth)
        {
            _InitMinValues(scan);

            // The width is floored at 0.1 and stored in TestWidth as a side effect of each
            // enumeration.
            TestWidth = Math.Max(testWidth, 0.1f);
            var baseOffset = BaseOffset;
            // Sampling starts BaseOffset before From, while np adds it back, so the reported X
            // stays on the grid From, From+Step, and so on, rounded to two decimals.
            var pos = scan.From - baseOffset;
            for (var I = 0; I < scan.Length; I++)
            {
                // compute position of values
                var v1 = scan.GetClosestValueAt(pos);
                // Each point compares the value at pos with the one TestWidth further on, e.g. 2
                // then 5 gives 3.
                var v2 = scan.GetClosestValueAt(pos + TestWidth);
                var np = Math.Round(pos + baseOffset, 2);

                // compute and store visibility value
                yield return new PointF((float)np, Gradient(v1, v2));

                // next scan point
                pos += scan.Step;
            }

            yield break;
        }

        // some shared init code for Maximum and Function...
        protected void _InitMinValues(ScanData scan)
        {
            if (scan == null)
            {
                // A null scan keeps the minimum values from the previous call.
                return;
            }
            _minval = scan.LowestValueAboveZero();
            // Keeps Log10 finite: a lowest value of 0.000005 becomes 0.0001, giving -4.
            if (_minval <= 0.00001f)
                _minval = 0.0001f;
            _logminval = (float)Math.Log10(_minval);
        }

        /// <summary>
        /// Rising brightness along the scan gives a positive value; derived types may override
        /// this.
        /// </summary>
        public virtual float Gradient(float e1, float e2) { return e2 - e1; }

        #endregion Other methods



        #region Static methods
        /// <summary>
        /// returns a name for a cutoff criteria ID
        /// </summary>
        /// <param name="typeID">ID of cutoff criteria</param>
        /// <returns>name</returns>
        public static string GetCutoffType(ObjectID typeID)
        {
            if (typeID.Equals(ObjectID.Null))
                return "<null>";

            // Every non-null ID, including the IDs above, yields "<unknown>".
            return "<unknown>";
        }
        #endregion


        #region Generic type members
        public bool Equals(CutoffType other)
        {
            if (base.ObjectID == other.ObjectID)
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            // The type test also rejects null.
            return (obj is CutoffType) && Equals((CutoffType)obj);
        }
        public static bool operator ==(CutoffType obj1, CutoffType obj2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)obj1 == null) || ((object)obj2 == null))
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(CutoffType obj1, CutoffType obj2)
        {
            return !(obj1 == obj2);
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
    //END public class CutoffType : Singleton, IEquatable<CutoffType>
}
//END namespace TORDAVAN.UserClient.Datatypes
