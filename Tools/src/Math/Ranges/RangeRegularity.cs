namespace Tools.Math.Ranges
{
    /// <summary>How regular the steps of a range are.</summary>
    public enum RangeRegularity
    {
        /// <summary>All steps are equal.</summary>
        None,
        /// <summary>Only the first and/or the last step differ from the others, which are equal.</summary>
        FirstOrLastStepIrregular,
        /// <summary>Steps inside the range differ from each other.</summary>
        ArbitraryIrregularity,
        /// <summary>A step is zero or negative, so the positions do not ascend.</summary>
        TotallyErratic
    }
}
