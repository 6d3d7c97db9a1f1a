namespace TORDAVAN.ZensaVik
{
    using System;

    using TORDAVAN.General;

    /// <summary>
    /// Scan buffer of a colour meter: besides the position and Y (kept as E by the base class) it
    /// holds the tristimulus X and Z and the colour temperature of every point, and interpolates
    /// all four along the scan axis the same way as the base class interpolates E.
    /// </summary>
    public class ScanDataColor : ScanData
    {
        private readonly float[] m_X;
        private readonly float[] m_Z;
        private readonly float[] m_T;

        public ScanDataColor(int anzahl) : base(anzahl)
        {
            m_X = new float[M];
            m_Z = new float[M];
            m_T = new float[M];
        }

        public override void Add(Tools.General.Result result, int r, bool invalid, int elapsedMsec = 0)
        {
            int index = I;
            base.Add(result, r, invalid, elapsedMsec);
            _m_Store(result as ResultColor, index);
        }

        public override void Set(Tools.General.Result result, int r, int elapsedMsec, int index = 0)
        {
            base.Set(result, r, elapsedMsec, index);
            _m_Store(result as ResultColor, index);
        }

        public override void Reverse(bool doWriteLog)
        {
            // the same test as the base class, which reverses the points when it holds
            bool reverse = 1 < I && ((horizontal && PointArray[I - 1].H < PointArray[0].H)
                                  || (vertical && PointArray[I - 1].V < PointArray[0].V));
            base.Reverse(doWriteLog);
            if (reverse)
            {
                Array.Reverse(m_X, 0, I);
                Array.Reverse(m_Z, 0, I);
                Array.Reverse(m_T, 0, I);
            }
        }

        protected override void _ResetArray()
        {
            base._ResetArray();
            if (m_X == null)
                return;
            Array.Clear(m_X, 0, M);
            Array.Clear(m_Z, 0, M);
            Array.Clear(m_T, 0, M);
        }

        /// <summary>
        /// Tristimulus X, Y, Z and colour temperature at the given position.
        /// </summary>
        public void _Get_XYZT(float h, float v, out float x, out float y, out float z, out float t)
        {
            y = _Get_E(h, v);
            x = _m_Interpolate(m_X, h, v);
            z = _m_Interpolate(m_Z, h, v);
            t = _m_Interpolate(m_T, h, v);
        }

        private void _m_Store(ResultColor color, int index)
        {
            if (color == null || index < 0 || M <= index)
                return;
            m_X[index] = color.XC;
            m_Z[index] = color.ZC;
            m_T[index] = color.TC;
        }

        /// <summary>
        /// Linear between the two points around the position on the scan axis (the first point
        /// whose coordinate the position does not exceed by more than 0.005, and the one before).
        /// </summary>
        private float _m_Interpolate(float[] values, float h, float v)
        {
            if (!horizontal && !vertical)
                return 0;
            for (int j = 1; j < I; j++)
            {
                double at = horizontal ? h : v;
                double p0 = horizontal ? PointArray[j - 1].H : PointArray[j - 1].V;
                double p1 = horizontal ? PointArray[j].H : PointArray[j].V;
                if (at < p1 + 0.005)
                {
                    float result = values[j - 1];
                    if (0.00000000000000000001 < Math.Abs(p1 - p0))
                        result += (float)((at - p0) / (p1 - p0)) * (values[j] - values[j - 1]);
                    return result;
                }
            }
            return 0;
        }
    }
}
