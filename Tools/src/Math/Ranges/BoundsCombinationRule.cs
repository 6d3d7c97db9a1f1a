namespace Tools.Math.Ranges
{
    /// <summary>How the bounds of two ranges are combined.</summary>
    public enum BoundsCombinationRule
    {
        /// <summary>Only the part that both ranges cover.</summary>
        Intersection,
        /// <summary>The span from the smallest to the largest bound of both ranges.</summary>
        Union,
        /// <summary>The bounds of the other range are ignored; the first range's bounds are kept.</summary>
        Ignore
    }
}
