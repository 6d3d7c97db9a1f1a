namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// An object a report shows as a grid of cells.
    /// </summary>
    public interface IGrid
    {
        Content FillGrid();
    }
}
