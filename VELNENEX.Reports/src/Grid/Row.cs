namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// A report grid row: its header and one cell per column (null where the slot is empty).
    /// </summary>
    public class Row
    {
        public string Header;
        public Cell[] Cells;

        public Row(string header, int columnCount)
        {
            Header = header;
            Cells = new Cell[columnCount];
        }
    }
}
