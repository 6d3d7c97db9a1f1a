namespace ZALDEDEX.Data
{
    /// <summary>
    /// A string transformer for one output format, handed to COM clients by
    /// SYREREX.StringTransformer. No member of it is called beyond the constructor.
    /// </summary>
    public class StringTransformer
    {
        public enum Format
        {
            Plain
        }

        private readonly Format format;

        public StringTransformer(Format format)
        {
            this.format = format;
        }
    }
}
