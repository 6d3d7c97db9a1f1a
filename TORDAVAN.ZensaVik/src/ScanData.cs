/*
 * Holds a fixed-size array of scan points filled in order, then post-processes them and answers
 * interpolated queries. The methods rely on this order: Clear, Add or Set points, Reset, Reverse,
 * Fill, then _Get or _Get_E. Reset picks the horizontal or vertical axis from the first-to-last
 * spread, and Reverse makes that axis increase. Fill interpolates across invalid points and
 * records the smallest positive valid value, which AtLeastLowest uses to snap small results.
 */
namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Globalization;
    using System.Reflection;

    using log4net;

    using TORDAVAN.General;

    using Tools.General;

    /// <summary>
    /// This class handles data collected by scanning control patterns/charts.
    /// So far only rectangular scans are used. The coordinate of the driving axes should
    /// increase with the array index.
    /// </summary>
    public class ScanData
    {
        #region internal data
        protected int I;
        protected int J;
        protected int M;
        protected int N;

        /// <summary>
        /// One sample: position H/V, measured value E, an integer R stored as given, an invalid
        /// flag and elapsed milliseconds; _ResetArray sets R to Int32.MinValue.
        /// </summary>
        public struct PointType
        {
            public double H;
            public double V;
            public float E;
            public int R;
            public bool InValid;
            public int elapsed;
        }

        private enum AnalyzeState
        {
            SearchMaximum,
            SearchLandingPoint
        }

        protected PointType[] PointArray;

        /// <summary>
        /// Set by Reset, cleared by Clear or by a Reset with fewer than two points; _Get_E and
        /// Reverse check horizontal first.
        /// </summary>
        protected bool horizontal;
        protected bool vertical;

        // ensure no zeroes within a scan to avoid exceptions
        protected float _lowestValueAboveZero;
        #endregion

        #region Constructor

        /// <summary>
        /// A non-positive count leaves PointArray null and M at 0, so Add and Set store nothing.
        /// </summary>
        public ScanData(int anzahl)
        {
            horizontal = false;
            vertical = false;
            _lowestValueAboveZero = 0;
            if (0 < anzahl)
            {
                M = anzahl;
                PointArray = new PointType[anzahl];
            }
            else
            {
                M = 0;
            }
        }
        #endregion

        #region get the measured value at given coordinates

        /// <summary>
        /// Wraps the interpolated value in a ResultPoint carrying the queried h and v.
        /// </summary>
        public virtual Tools.General.Result _Get(float h, float v)
        {
            return new ResultPoint(1, 0, TORDAVAN.General.Result.ResultUnit.NoValue, h, v, _Get_E(h, v));
        }

        /// <summary>
        /// Finds the first point J whose coordinate plus 0.005 exceeds the query and interpolates
        /// between points J-1 and J. Example: H 0/2 with E 10/20 and h=0.5 gives 12.5. A query
        /// before the first point extrapolates, so h=-1 gives 5. Past the last point, with fewer
        /// than two points, or with no axis set, the result stays 0.
        /// </summary>
        public float _Get_E(float h, float v)
        {
            float result = 0;
            if (horizontal)
            {
                J = 1;
                while (J < I)
                {
                    // The 0.005 tolerance puts a query lying exactly on point J into the segment
                    // J-1..J.
                    if (h < PointArray[J].H + 0.005)
                    {
                        result = PointArray[J - 1].E;             // Bereich innerhalb Intervall J-1...J, leider wird kopiert
                        var hdiv = (PointArray[J].H - PointArray[J - 1].H);
                        // When two points share a position, the division is skipped and E of point
                        // J-1 is returned unchanged.
                        if (0.00000000000000000001 < Math.Abs(hdiv))
                        {
                            var hproz = (float)((h - PointArray[J - 1].H) / hdiv);
                            result += hproz * (PointArray[J].E - PointArray[J - 1].E);
                        }
                        J = I;
                    }
                    else
                    {
                        J++;
                    }
                }
            }
            else if (vertical)
            {
                J = 1;
                while (J < I)
                {
                    if (v < PointArray[J].V + 0.005)
                    {
                        result = PointArray[J - 1].E;             // Bereich innerhalb Intervall J-1...J, leider wird kopiert
                        var vdiv = (PointArray[J].V - PointArray[J - 1].V);
                        if (0.00000000000000000001 < Math.Abs(vdiv))
                        {
                            var vproz = (float)((v - PointArray[J - 1].V) / vdiv);
                            result += vproz * (PointArray[J].E - PointArray[J - 1].E);
                        }
                        J = I;
                    }
                    else
                    {
                        J++;
                    }

                }
            }

            // The result is snapped with the lowest value computed by the last Fill.
            return AtLeastLowest(result);
        }

        #endregion

        #region Handle Data
        public virtual void Add(Tools.General.Result result, int r, bool invalid, int elapsedMsec = 0)
        {
            if (result is ResultPoint oneDresult)
            {
                if (I < M)
                {
                    PointArray[I].H = oneDresult.X;
                    PointArray[I].V = oneDresult.Y;
                    PointArray[I].E = oneDresult.E;
                    PointArray[I].R = r;
                    PointArray[I].InValid = invalid;
                    PointArray[I].elapsed = elapsedMsec;
                    I++;
                }
            }
        }

        /// <summary>
        /// Same as Add, but accepts only ResultPointDouble.
        /// </summary>
        public virtual void AddDouble(Tools.General.Result result, int r, bool invalid, int elapsedMsec = 0)
        {
            if (result is ResultPointDouble oneDresult)
            {
                if (I < M)
                {
                    PointArray[I].H = oneDresult.X;
                    PointArray[I].V = oneDresult.Y;
                    PointArray[I].E = oneDresult.E;
                    PointArray[I].R = r;
                    PointArray[I].InValid = invalid;
                    PointArray[I].elapsed = elapsedMsec;
                    I++;
                }
            }
        }

        public virtual void Set(Tools.General.Result result, int r, int elapsedMsec, int index = 0)
        {
            if (result is ResultPoint oneDresult)
            {
                if (0 <= index && index < M)
                {
                    I = index;
                    PointArray[I].H = oneDresult.X;
                    PointArray[I].V = oneDresult.Y;
                    PointArray[I].E = oneDresult.E;
                    PointArray[I].R = r;
                    PointArray[I].elapsed = elapsedMsec;
                    I++;
                }
            }
        }

        /// <summary>
        /// Same as Set, but for ResultPointDouble; the invalid flag is not written here either.
        /// </summary>
        public virtual void SetDouble(Tools.General.Result result, int r, int elapsedMsec, int index = 0)
        {
            if (result is ResultPointDouble oneDresult)
            {
                if (0 <= index && index < M)
                {
                    I = index;
                    PointArray[I].H = oneDresult.X;
                    PointArray[I].V = oneDresult.Y;
                    PointArray[I].E = oneDresult.E;
                    PointArray[I].R = r;
                    PointArray[I].elapsed = elapsedMsec;
                    I++;
                }
            }
        }

        /// <summary>
        /// With two or more points, the axis with the larger first-to-last spread is chosen, and a
        /// tie goes to vertical. First (0,5) and last (10,6) give spreads 10 and 1, so horizontal.
        /// Stored points are kept.
        /// </summary>
        public virtual bool Reset()
        {
            if (1 < I)
            {
                var hdiv = Math.Abs(PointArray[I - 1].H - PointArray[0].H);
                var vdiv = Math.Abs(PointArray[I - 1].V - PointArray[0].V);

                if (vdiv < hdiv)
                {
                    horizontal = true;
                }
                else
                {
                    vertical = true;
                }
                return true;
            }
            horizontal = false;
            vertical = false;
            J = 0;
            return false;
        }

        // -------------------------------------------
        // Tausche zwei Elemente-------------------------
        protected void _Swap<T>(ref T a, ref T b)
        {
            T Tausch = a;
            a = b;
            b = Tausch;
        }

        // -------------------------------------------
        // Tausche PointTyp data-------------------------
        protected void _Swap(ref PointType a, ref PointType b)
        {
            _Swap<double>(ref a.H, ref b.H);
            _Swap<double>(ref a.V, ref b.V);
            _Swap<float>(ref a.E, ref b.E);
            _Swap<int>(ref a.R, ref b.R);
            _Swap<bool>(ref a.InValid, ref b.InValid);
            _Swap<int>(ref a.elapsed, ref b.elapsed);
        }

        /// <summary>
        /// for the interpolation to work corrently, the data in the array need to be 
        /// ordered by increasing horizontal or vertical axis. But sometimes we have decreasing order.
        /// In such a case we reverse the hole array.
        /// </summary>
        /// <param name="doWriteLog"></param>
        public virtual void Reverse(bool doWriteLog)
        {
            // Only the axis chosen by Reset is checked, and only a scan whose last point lies
            // below its first is reversed. Ends are swapped toward the middle: with I=5, pairs 0/4
            // and 1/3 swap and 2 stays.
            if (1 < I)
            {
                if (horizontal && (PointArray[I - 1].H < PointArray[0].H))
                {
                    J = 0;
                    N = I - 1;
                    while (J < N)
                    {
                        _Swap(ref PointArray[J], ref PointArray[N]);       // Tausche Elemente J,N
                        J++;
                        N--;
                    }
                    return;
                }

                if (vertical && (PointArray[I - 1].V < PointArray[0].V))
                {
                    J = 0;
                    N = I - 1;
                    while (J < N)
                    {
                        _Swap(ref PointArray[J], ref PointArray[N]);     // Tausche Elemente J,N
                        J++;
                        N--;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the axis flags and all stored points; _lowestValueAboveZero keeps its value until
        /// the next Fill.
        /// </summary>
        public void Clear()
        {
            horizontal = false;
            vertical = false;
            _ResetArray();
        }

        protected virtual void _ResetArray()
        {
            I = 0;
            while (I < M)
            {
                PointArray[I].H = 0;
                PointArray[I].V = 0;
                PointArray[I].E = 0;
                PointArray[I].R = Int32.MinValue;
                PointArray[I].InValid = false;
                PointArray[I].elapsed = 0;
                I++;
            }
            I = 0;
            J = 0;
        }

        /// <summary>
        /// The values of a scan can contain invalid data. Thsi is often the case at night measurements.
        /// This method uses the last and the next valid value to interpolate missing data between these two ossitions
        /// </summary>
        public virtual void Fill()
        {
            // The first pass finds the smallest positive E among valid points, or 0 if there is
            // none. The second replaces each run of invalid points by a straight line from the
            // last valid point before it to the next valid one after it. A run at the start begins
            // at 0, and a trailing run keeps its values. The invalid flags stay set.
            if (I <= 0)
            {
                _lowestValueAboveZero = 0;
                return;
            }

            int Z = 0;
            _lowestValueAboveZero = float.MaxValue;
            while (Z < I)
            {
                if (!PointArray[Z].InValid)
                {
                    if (0 < PointArray[Z].E)
                    {
                        if (PointArray[Z].E < _lowestValueAboveZero)
                        {
                            _lowestValueAboveZero = PointArray[Z].E;
                        }
                    }
                }
                Z++;
            }
            if (_lowestValueAboveZero == float.MaxValue)
            {
                _lowestValueAboveZero = 0;
            }

            Z = 0;
            // Seeding invalid from point 0 means a leading invalid run never records SValid, which
            // stays -1, so interpolation starts from 0.
            var invalid = PointArray[Z].InValid;
            var SValid = -1;
            while (Z < I)
            {
                if (!PointArray[Z].InValid)
                {
                    // wir haben zum letzten ungültigen Wert einen gültigen Wert gefunden
                    if (invalid)
                    {
                        float startwert;
                        if (0 <= SValid)
                        {
                            // wir haben einen letzten gültigen Wert gehabt
                            startwert = PointArray[SValid].E;
                        }
                        else
                        {
                            // wir hatten noch keinen gültigen Wert, also starten wir bei Null Zustrahlung
                            startwert = 0;
                        }
                        // jetzt brauchen wir die Steigung vom gültigen Wert zum letzten gültigen Wert
                        float gradient = PointArray[Z].E - startwert;
                        for (int i = SValid + 1; i < Z; i++)
                        {
                            // Example: valid 10 at 0, invalid at 1 and 2, valid 40 at 3 gives
                            // SValid 0 and gradient 30, so the invalid points become 20 and 30.
                            PointArray[i].E = AtLeastLowest(startwert + gradient * (i - SValid) / (Z - SValid));
                        }
                        invalid = false;
                    }
                }
                else
                {
                    // wir haben einen ungültigen Wert, also setzen wir uns zurück                
                    if (!invalid)
                    {
                        // wir hatten diesen Wert noch nicht als ungültig erkannt, wir merken uns den letzten gültigen Wert
                        SValid = Z - 1;
                        // damit wir im else weiter machen können beim Finden des gültigen Wertes
                        invalid = true;
                    }
                    // ansonsten machen wir hier halt nichts insbesondere keinen Wert verändern, den die Schleife später weiter benötigt!
                }
                Z++;
            }
        }

        /// <summary>
        /// Values above the lowest pass through, values below half of it become 0, and the rest
        /// become the lowest. With a lowest of 4: 5 stays 5, 3 becomes 4, 1.5 becomes 0. With a
        /// lowest of 0, positive values pass and any other value gives 0.
        /// </summary>
        private float AtLeastLowest(float value)
        {
            if (_lowestValueAboveZero < value)
            {
                return value;
            }
            if (value < _lowestValueAboveZero / 2)
            {
                return 0;
            }
            return _lowestValueAboveZero;
        }
        #endregion

        #region Helper
        /// <summary>
        /// The header and footer go out at Debug level and each point at Info level; the header
        /// labels the capacity M as "N". The loop reuses field N as its counter.
        /// </summary>
        public virtual void Dump()
        {
            Log.DebugFormat("-->>-- Scan-Data ----- N={0}, I={1}", M.ToString(), I.ToString());
            N = 0;
            while (N < I)
            {
                Log.InfoFormat("{0}.:{1}/{2}={3}({4})", N.ToString(), PointArray[N].H.ToString("0.00", CultureInfo.InvariantCulture),
                    PointArray[N].V.ToString("0.00", CultureInfo.InvariantCulture),
                    PointArray[N].E.ToString("0.0000", CultureInfo.InvariantCulture),
                    PointArray[N].R.ToString());
                N++;
            }
            Log.DebugFormat("--<<-- Scan-Data ----- N={0}, I={1}", M.ToString(), I.ToString());
        }
        #endregion
        
        #region logging
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);        
        #endregion
    }
}
