using System;
using ClosedXML.Excel;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Excel export of report data into one workbook (ClosedXML). Every exported object opens a
    /// worksheet with NewWorkSheet, fills it and closes it with CloseWorkSheet; Save writes the file.
    /// </summary>
    public class ExportExcelContext : IDisposable
    {
        private readonly XLWorkbook m_Workbook;
        private IXLWorksheet m_Current;

        public ExportExcelContext(string fileName)
        {
            FileName = fileName;
            m_Workbook = new XLWorkbook();
        }

        public string FileName { get; }

        /// <summary>
        /// Opens a worksheet for name (cut to Excel's 31 characters, characters Excel does not allow
        /// replaced). With overwrite a sheet of that name is replaced; otherwise the new sheet gets a
        /// numbered name ("name (2)").
        /// </summary>
        public IXLWorksheet NewWorkSheet(string name, bool overwrite = true)
        {
            string sheetName = _SheetName(string.IsNullOrWhiteSpace(name) ? "Sheet" : name, 31);
            if (m_Workbook.Worksheets.Contains(sheetName))
            {
                if (overwrite)
                {
                    m_Workbook.Worksheets.Delete(sheetName);
                }
                else
                {
                    int number = 2;
                    string numbered;
                    do
                    {
                        string suffix = " (" + number + ")";
                        numbered = _SheetName(sheetName, 31 - suffix.Length) + suffix;
                        number++;
                    }
                    while (m_Workbook.Worksheets.Contains(numbered));
                    sheetName = numbered;
                }
            }
            m_Current = m_Workbook.Worksheets.Add(sheetName);
            return m_Current;
        }

        /// <summary>
        /// Ends the current worksheet: the columns are fitted to their contents.
        /// </summary>
        public void CloseWorkSheet()
        {
            if (m_Current != null)
            {
                m_Current.Columns().AdjustToContents();
                m_Current = null;
            }
        }

        public void Save()
        {
            CloseWorkSheet();
            m_Workbook.SaveAs(FileName);
        }

        public void Dispose()
        {
            m_Workbook.Dispose();
        }

        private static string _SheetName(string name, int maxLength)
        {
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if ("[]:*?/\\".IndexOf(chars[i]) >= 0)
                    chars[i] = '_';
            }
            string result = new string(chars);
            return result.Length > maxLength ? result.Substring(0, maxLength) : result;
        }
    }
}
