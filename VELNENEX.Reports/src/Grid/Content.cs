namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// The cells of a report grid: column headers and rows.
    /// </summary>
    public class Content
    {
        public Column[] Columns;
        public Row[] Rows;

        public Content(int columnCount, int rowCount)
        {
            Columns = new Column[columnCount];
            Rows = new Row[rowCount];
        }
    }
}
