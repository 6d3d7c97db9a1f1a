namespace VELNENEX.Reports.Grid
{
    /// <summary>
    /// Header of a report grid column.
    /// </summary>
    public class Column
    {
        public string Header;

        public Column(string header)
        {
            Header = header;
        }
    }
}
