namespace ZALDEDEX.Data
{
    /// <summary>
    /// A data table, handed to COM clients by SYREREX.DataTable. No member of it is called.
    /// </summary>
    public class Table
    {
    }
}
