namespace VELNENEX.Reports
{
    /// <summary>
    /// An object whose results a report table lists row by row: _Length rows, and the text of
    /// column tag in row index.
    /// </summary>
    public interface IDataTable
    {
        int _Length();
        string _ToString(string tag, int index, string format, bool blankwhenzero);
    }
}
