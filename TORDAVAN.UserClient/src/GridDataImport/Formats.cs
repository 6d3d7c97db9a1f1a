namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Gives access to all import formats provided by this library.
    /// </summary>
    public static class Formats
    {
        /// <summary>
        /// Gets an import format that automatically detects grid data format from file extension.
        /// </summary>
        public static AutoDetectImportFormat AutoDetect => new AutoDetectImportFormat();

        /// <summary>
        /// IESNA Photometry File.
        /// </summary>
        public static IesImportFormat IES => new IesImportFormat();

        /// <summary>
        /// Goniophotometer text data file
        /// </summary>
        public static LvkImportFormat LVK => new LvkImportFormat();

        /// <summary>
        /// Goniophotometer 32-bit binary data file
        /// </summary>
        public static KrsImportFormat KRS => new KrsImportFormat();

        /// <summary>
        /// Eulumdat photometric file
        /// </summary>
        public static EulumdatImportFormat Eulumdat => new EulumdatImportFormat();
    }
}
