/*
 * Allocates a float array from the given sizes and exposes it through an indexer that reads and
 * writes cells directly; USize and VSize come from the array itself.
 */
using System;

namespace Tools.LucidInterop.LID
{
    /// <summary>Intensity samples [u, v, layer]; a matrix made from sizes has one layer.</summary>
    public class LidIntensityMatrix
    {
        private readonly float[,,] _values;

        public LidIntensityMatrix(LidSizes sizes)
        {
            if (sizes == null)
                throw new ArgumentNullException("sizes");
            // Zero sizes pass and give an empty matrix; only negative sizes are rejected.
            if (sizes.USize < 0 || sizes.VSize < 0)
                throw new ArgumentOutOfRangeException("sizes");
            _values = new float[sizes.USize, sizes.VSize, 1];
        }

        public float this[int u, int v, int layer]
        {
            get { return _values[u, v, layer]; }
            set { _values[u, v, layer] = value; }
        }

        internal int USize
        {
            // Read from the array, so later changes to the sizes object do not change it.
            get { return _values.GetLength(0); }
        }

        internal int VSize
        {
            get { return _values.GetLength(1); }
        }
    }
}
