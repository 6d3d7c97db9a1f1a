namespace Tools.Math
{
    /// <summary>Mapping of continuous positions onto an integer grid.</summary>
    public static class Discretization
    {
        /// <summary>
        /// The index of the grid cell nearest to <paramref name="value"/> on a grid of spacing
        /// <paramref name="gridStep"/>, e.g. 1.234 on a 0.01 grid gives 123.
        /// </summary>
        public static int DiscretizeGrid(float value, float gridStep)
        {
            return (int)System.Math.Round((double)value / gridStep, System.MidpointRounding.AwayFromZero);
        }
    }
}
