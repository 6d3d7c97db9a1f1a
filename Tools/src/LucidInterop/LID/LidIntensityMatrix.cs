using System;

namespace Tools.LucidInterop.LID
{
    /// <summary>Intensity samples [u, v, layer]; a matrix made from sizes has one layer.</summary>
    public class LidIntensityMatrix
    {
        private readonly float[,,] _values;

        public LidIntensityMatrix(LidSizes sizes)
            : this(sizes, 1)
        {
        }

        public LidIntensityMatrix(LidSizes sizes, int layers)
        {
            if (sizes == null)
                throw new ArgumentNullException("sizes");
            if (sizes.USize < 0 || sizes.VSize < 0 || layers < 1)
                throw new ArgumentOutOfRangeException("sizes");
            _values = new float[sizes.USize, sizes.VSize, layers];
        }

        public float this[int u, int v, int layer]
        {
            get { return _values[u, v, layer]; }
            set { _values[u, v, layer] = value; }
        }

        public int USize
        {
            get { return _values.GetLength(0); }
        }

        public int VSize
        {
            get { return _values.GetLength(1); }
        }

        public int Layers
        {
            get { return _values.GetLength(2); }
        }
    }
}
