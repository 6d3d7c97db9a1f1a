/*
 * Writes the grid data of an Area as a binary file: an ASCII header of key=value lines giving the
 * element type and the row and column counts, one zero byte, then each cell as 4 bytes. Output
 * returns false without opening a file when the ID does not resolve to an Area or its data does
 * not unpack as GridData. It also returns false when any exception is thrown while writing.
 */
namespace TORDAVAN.UserClient.Data
{
    using System;
    using System.IO;
    using System.Text;

    using VELNENEX.Core;
    using VELNENEX.Core.Types;
    
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data.Blocks;
    /// <summary>
    /// Контекст экспорта в формат PF
    /// </summary>
    public class ExportPFcontext : TraverseContext
    {
        private readonly string m_OutputPath;

        #region Constructors

        public ExportPFcontext(IRepository srcRepository, string filepath)
            : base(srcRepository)
        {
            m_OutputPath = filepath;
        }

        #endregion Constructors

        /// <summary>
        /// Запустить систему вывода результатов в формате PF из дерева объектов, начиная с заданного объекта
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public bool Output(ObjectID objID)
        {
            IObjectProperty clnObjProp = Repository.TryGetObject(objID);
            Area area = (clnObjProp?.ObjectValue) as Area;
            if (area == null)
            {
                return false;
            }
            GridData data = BlockData.TryUnpack(area.Data, area.Scope) as GridData;
            if (data == null)
            {
                return false;
            }

            try
            {
                StringBuilder headerStringBuilder = new StringBuilder();
                headerStringBuilder.AppendLine("Typ=Pic98::TPlane<float>");
                headerStringBuilder.AppendLine("Lines=" + data.YCount);
                headerStringBuilder.AppendLine("Columns=" + data.XCount);
                headerStringBuilder.AppendLine("FirstLine=0");
                headerStringBuilder.AppendLine("FirstColumn=0");
                byte[] headerData = Encoding.ASCII.GetBytes(headerStringBuilder.ToString());
                // FileMode.Create overwrites an existing file.
                using (Stream stream = new FileStream(m_OutputPath, FileMode.Create))
                {
                    stream.Write(headerData, 0, headerData.Length);
                    // The zero byte ends the header text before the binary cells begin.
                    stream.WriteByte(0);
                    for (int y = 0; y < data.YCount; y++)
                    {

                        for (int x = 0; x < data.XCount; x++)
                        {
                            // Rows are written last row first: with YCount 3, y=0 writes row 2 and
                            // y=2 writes row 0. Within a row, columns go left to right, each in
                            // BitConverter's machine byte order.
                            stream.Write(BitConverter.GetBytes(data[data.YCount - y - 1, x]), 0, 4);
                        }

                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
        }
    }
}
