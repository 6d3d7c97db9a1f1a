namespace Tools.General.FastDBF
{
    /// <summary>
    /// Field types of a dBase table; the value is the type letter of the field descriptor.
    /// </summary>
    public enum DbfColumnType : byte
    {
        Character = (byte)'C',
        Number = (byte)'N',
        Float = (byte)'F',
        Date = (byte)'D',
        Boolean = (byte)'L',
        Memo = (byte)'M',
        Integer = (byte)'I',
    }
}
