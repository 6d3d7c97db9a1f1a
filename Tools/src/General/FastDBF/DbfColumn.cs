namespace Tools.General.FastDBF
{
    /// <summary>
    /// One field descriptor of a dBase table header.
    /// </summary>
    public class DbfColumn
    {
        internal DbfColumn(string name, DbfColumnType columnType, int offset, int length)
        {
            Name = name;
            ColumnType = columnType;
            Offset = offset;
            Length = length;
        }

        public string Name { get; }

        public DbfColumnType ColumnType { get; }

        /// <summary>Position of the field in the record, after the deletion flag byte.</summary>
        internal int Offset { get; }

        public int Length { get; }
    }
}
