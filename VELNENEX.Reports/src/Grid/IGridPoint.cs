namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// An object shown as one cell of a report grid at its horizontal and vertical position.
    /// </summary>
    public interface IGridPoint
    {
        bool ShowInGrid();
        float HPosition { get; }
        float VPosition { get; }
    }
}
