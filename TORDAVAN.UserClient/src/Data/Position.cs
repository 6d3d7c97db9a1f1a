/*
 * Holds an instrument position as two float angles, CH and GV, each backed by a VELNENEX value
 * property that is created on first access under its own fixed field Guid. The plain CH and GV
 * accessors read and write through those properties, and Copy, Clear and the comparison helpers
 * are built on those accessors. Comparisons use a tolerance instead of exact float equality.
 * _func_IsZero instead reads the properties through a dependence target.
 */
using VELNENEX.Core;
using System;
using Tools.General;
using Tools.Lighting;
using Tools.Math;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Instrument position as the two angles CH and GV.
    /// </summary>
    public class Position : VELNENEX.Core.Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0001-000000000001");

        public static readonly Guid _fieldID_CH = new Guid("7e4117e5-4711-f1ed-0001-000000000001");

        private IValueProperty<float> _m_prop_CH;
        public virtual IValueProperty<float> _prop_CH
        {
            get
            {
                // The ref argument lets _CreateProperty fill the backing field, so later gets
                // return the same property; assigning null through the setter makes the next get
                // call _CreateProperty again.
                if (this._m_prop_CH == null)
                    this._CreateProperty(Position._fieldID_CH, ref this._m_prop_CH);
                return this._m_prop_CH;
            }
            set => this._m_prop_CH = value;
        }

        public float CH { get => this._prop_CH.Value; set => this._prop_CH.Value = value; }

        public static readonly Guid _fieldID_GV = new Guid("7e4117e5-4711-f1ed-0001-000000000002");

        private IValueProperty<float> _m_prop_GV;
        public virtual IValueProperty<float> _prop_GV
        {
            get
            {
                if (this._m_prop_GV == null)
                    this._CreateProperty(Position._fieldID_GV, ref this._m_prop_GV);
                return this._m_prop_GV;
            }
            set => this._m_prop_GV = value;
        }

        public float GV { get => this._prop_GV.Value; set => this._prop_GV.Value = value; }

        public Position(IComplexProperty parent) : base(parent)
        {

        }

        public virtual void Copy(Data.Position pos)
        {
            // A null source leaves this position unchanged instead of throwing.
            if (pos == null)
                return;
            // Copies go through the public setters, so each one is an ordinary property write.
            CH = pos.CH;
            GV = pos.GV;
        }

        public virtual void Clear()
        {
            // No separate empty flag is kept, so a cleared position cannot be told apart from a
            // real position at 0/0.
            this.CH = 0.0f;
            this.GV = 0.0f;
        }

        /// <summary>
        /// Matches when within 0.0049751243 of h, so values that agree to about two decimals count
        /// as equal.
        /// </summary>
        public bool EqualsH(float h)
        {
            return Tools.Math.FloatComparer.AreSimilar(this.CH, h, 0.0049751243f);
        }

        public bool EqualsV(float v)
        {
            return Tools.Math.FloatComparer.AreSimilar(this.GV, v, 0.0049751243f);
        }

        public bool Equals(float h, float v)
        {
            // Both angles must match within the tolerance.
            return this.EqualsH(h) && this.EqualsV(v);
        }

        /// <summary>
        /// Reads through the dependence target, so the caller is recorded as depending on both
        /// angles; both must be under 0.01 in magnitude.
        /// </summary>
        public bool _func_IsZero(IDependenceTarget target)
        {
            return Math.Abs(this._prop_CH.GetValue(target)) < 0.01f && Math.Abs(this._prop_GV.GetValue(target)) < 0.01f;
        }

        public override string ToString()
        {
            // String interpolation formats the floats with the current culture.
            return $"CH={CH}, GV={GV}";
        }
    }
}
