using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// An object that writes its data to worksheets of an Excel export. With a valid
    /// dedicatedObjectID only that object writes. Returns false when it had nothing to write.
    /// </summary>
    public interface IExcelDataSheet
    {
        bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID);
    }
}
