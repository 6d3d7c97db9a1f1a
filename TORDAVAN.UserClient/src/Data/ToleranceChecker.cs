/*
 * Decides whether a stream of float readings has settled. It keeps the last tolerancecount values
 * in a ring buffer and, once the buffer has been filled, checks that their spread stays within a
 * percent tolerance of the largest value. Add drives the work: it stores the value, moves the
 * index, and calls Check or SetMinMax, and both of these refresh min, max and MidRange. With
 * sliding off, a failed check discards the buffer and restarts from the newest value.
 */
using System;
using System.Reflection;

namespace TORDAVAN.UserClient.Data
{
    public class ToleranceChecker
    {
        static private readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public float MidRange
        {
            get
            {
                return m_MidRange;
            }
        }

        private float m_MidRange;
        private float[] m_Values;
        private int m_Index;
        /// <summary>
        /// Becomes true once the buffer wraps; SetMinMax and ToleranceIndex then use the whole
        /// array instead of the first m_Index slots.
        /// </summary>
        private bool m_Full;
        private float m_Min;
        private float m_Max;
        private readonly float m_Tolerance;
        private readonly bool m_Sliding;

        /// <summary>
        /// Gives the number of values held before the first wrap, then the buffer length; after a
        /// non-sliding reset it drops back to 1.
        /// </summary>
        public int ToleranceIndex
        {
            get
            {
                if (!m_Full)
                    return m_Index;
                else
                    return m_Values.Length;
            }
        }

        /// <summary>
        /// tolerancecount must be at least 1, because the first Add writes index 0; tolerance is a
        /// percent, compared in Check.
        /// </summary>
        public ToleranceChecker(int tolerancecount, float tolerance, bool sliding)
        {
            m_Values = new float[tolerancecount];
            for (int i = 0; i < tolerancecount; i++)
                m_Values[i] = 0.0f;
            m_Tolerance = tolerance;
            m_Index = 0;
            m_MidRange = 0.0f;
            m_Full = false;
            m_Sliding = sliding;
        }

        /// <summary>
        /// Measures the spread relative to |max|, in percent: values 99, 100 and 101 give 2 / 101 *
        /// 100 ≈ 1.98, which passes a tolerance of 2. A max within 1e-10 of zero always fails.
        /// </summary>
        private bool Check()
        {
            SetMinMax();
            double max = Math.Abs(m_Max);
            if (1e-10 < max)
            {
                double diff = Math.Abs(m_Max - m_Min) / max * 100.0;
                return diff <= m_Tolerance;
            }
            return false;
        }

        /// <summary>
        /// Adds a value to the list
        /// </summary>
        /// <param name="nextValue"></param>
        /// <returns>true, if the stored values lie within the tolerance</returns>
        public bool Add(float nextValue)
        {
            bool result = false;
            m_Values[m_Index] = nextValue;
            m_Index++;
            if (m_Index == m_Values.Length)
            {
                m_Index = 0;
                m_Full = true;
            }
            // No verdict is given until the buffer has been filled once; before that, only min,
            // max and MidRange are refreshed.
            if (m_Full)
            {
                result = Check();
                // On success the buffer stays full, so the next Add overwrites the oldest value;
                // m_Sliding matters only after a failure.
                if (result)
                    return result;
                else if (!m_Sliding)
                {
                    // Restarts with the newest value as the only counted one; older slots keep
                    // their values but are ignored because n becomes m_Index, and MidRange still
                    // reflects the failed buffer. For example, with a count of 3, values 1, 2 and
                    // 10 fail a tolerance of 5, and afterwards only 10 is counted.
                    m_Full = false;
                    m_Index = 0;
                    m_Values[m_Index] = nextValue;
                    m_Index++;
                    // This step matters when tolerancecount is 1, because the single new value
                    // fills the buffer again at once.
                    if (m_Index == m_Values.Length)
                    {
                        m_Index = 0;
                        m_Full = true;
                    }
                }
            }
            else
            {
                SetMinMax();
            }
            return result;
        }

        /// <summary>
        /// MidRange is the midpoint of min and max; for the
        /// values 1, 2 and 10 it gives 5.5.
        /// </summary>
        private void SetMinMax()
        {
            // Calc median
            m_Min = Single.MaxValue;
            // Starting at the opposite extremes lets the first counted value replace both min and
            // max.
            m_Max = Single.MinValue;
            int n = m_Values.Length;
            if (!m_Full)
                n = m_Index;
            for (int i = 0; i < n; i++)
            {
                if (m_Values[i] < m_Min)
                    m_Min = m_Values[i];
                if (m_Values[i] > m_Max)
                    m_Max = m_Values[i];
            }
            if (0 < n)
                m_MidRange = (m_Min + m_Max) / 2.0f;
            else
                m_MidRange = 0;
        }
    }
}
