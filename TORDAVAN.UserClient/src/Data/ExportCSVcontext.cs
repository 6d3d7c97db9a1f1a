/*
 * Writes a labelled text export of a measurement tree to a file, starting from a given object ID.
 * Output opens the file and sets m_TextWriter, so that WriteLine and WriteFloat write into it. It
 * emits sections in a fixed order: the Measurement block, then Point entries inside Points tags,
 * then Area entries, then Scan entries. The objects write their own lines through _ExportCSV calls
 * back into this context.
 */
namespace TORDAVAN.UserClient.Data
{
    using System;
    using System.IO;
    using System.Text;

    using VELNENEX.Core;
    using VELNENEX.Core.Types;

    using TORDAVAN.UserClient.Commands;


    /// <summary>
    /// Контекст экспорта в формат CSV
    /// </summary>
    public class ExportCSVcontext : TraverseContext
    {
        /// <summary>
        /// Column widths used by WriteFloat: labels are padded to 27 characters and values to 7.
        /// </summary>
        private int m_NameLength = 27;
        public int NameLength
        {
            get { return m_NameLength; }
        }

        private int m_PositionValueLength = 7;
        public int PositionValueLength
        {
            get { return m_PositionValueLength; }
        }

        private int m_MaxColumnCount = 8;
        public int MaxColumnCount
        {
            get { return m_MaxColumnCount; }
        }

        private string m_OutputPath;
        /// <summary>
        /// Assigned only inside Output, so WriteLine and WriteFloat are usable only while an Output
        /// call is writing.
        /// </summary>
        protected TextWriter m_TextWriter;

        #region Constructors

        public ExportCSVcontext(IRepository srcRepository, string filepath)
            : base(srcRepository)
        {
            m_OutputPath = filepath;
        }

        #endregion Constructors

        /// <summary>
        /// Запустить систему вывода результатов в формате CSV из дерева объектов, начиная с заданного объекта
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public bool Output(ObjectID objID)
        {
            bool result = false;

            // The file is overwritten, not appended to; the using block closes it when all
            // sections are written or an exception leaves.
            using (TextWriter _textWriter = m_TextWriter = new StreamWriter(m_OutputPath, false))
            {
                Measurement measurement = Repository.TryGet<Measurement>(objID);
                if (measurement != null)
                {
                    WriteLine("<Measurement>");
                    measurement._ExportCSV(this);
                    WriteLine("</Measurement>");
                }

                // The Points opening tag is written on the first Point found, so the section and
                // its closing tag appear only if the tree holds at least one Point.
                bool showElement = false;
                // Each pass walks from objID; the last delegate admits children only below
                // ListOfCommands or Measurement nodes, and the Area and Scan passes use the same
                // rule.
                Traverse<object, ExportCSVcontext>(objID,
                    (context, current) =>
                    {
                        Commands.Point point = current as Commands.Point;
                        if (point != null)
                        {
                            if (!showElement)
                            {
                                WriteLine("<Points>");
                                showElement = true;
                            }
                            point._ExportCSV(this);
                        }
                    },
                    (context, current, child) =>
                    current is ListOfCommands || current is Measurement); // spread only through the collection property
                if (showElement)
                {
                    WriteLine("</Points>");
                }

                Traverse<object, ExportCSVcontext>(objID,
                    (context, current) =>
                    {
                        Area fp = current as Area;
                        if (fp != null)
                        {
                            fp._ExportCSV(this);
                        }
                    },
                    (context, current, child) =>
                    current is ListOfCommands || current is Measurement); // spread only through the collection property

                Traverse<object, ExportCSVcontext>(objID,
                    (context, current) =>
                    {
                        Scan scan = current as Scan;
                        if (scan != null)
                        {
                            scan._ExportCSV(this);
                        }
                    },
                    (context, current, child) =>
                    current is ListOfCommands || current is Measurement); // spread only through the collection property
            }
            return result;
        }


        public void WriteFloat(string text, float fval)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(text);
            // Labels longer than NameLength are kept whole, which pushes the colon right; shorter
            // ones are padded. For example, Power with 12.5 gives Power, 22 spaces, a colon, two
            // spaces and 12.50.
            int len = builder.Length;
            if (len < NameLength)
            {
                builder.Append(' ', NameLength - len);
            }

            builder.Append(":");

            // Always two decimals, using the number format held in Type.nfi_us.
            string valueStr = fval.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
            if (valueStr.Length < PositionValueLength)
            {
                builder.Append(' ', PositionValueLength - valueStr.Length);
            }
            builder.Append(valueStr);

            this.WriteLine(builder.ToString());
        }


        public void WriteLine(string str)
        {
            m_TextWriter.WriteLine(str);
        }

        public void Close()
        {
        }

    }
}
