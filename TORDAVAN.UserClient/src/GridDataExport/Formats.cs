/*
 * Every property access constructs a new export format instance, so repeated reads return distinct
 * objects.
 */
namespace TORDAVAN.UserClient.GridDataExport
{
    public static class Formats
    {
        public static IesExportFormat IES => new IesExportFormat();

        public static EulumdatExportFormat Eulumdat => new EulumdatExportFormat();

        public static LidExportFormat LID => new LidExportFormat();

        public static CsvExportFormat CSV => new CsvExportFormat();
    }
}
