/*
 * Writes a tagged text export of a measurement tree, starting from a given object ID. The opening
 * tag depends on the goniometer type of the laboratory device linked to the measurement. The
 * Measurement writes itself between that tag and its END tag. Every other command except Areas
 * then writes itself inside FP tags, and Areas come last. Commands write their lines through
 * _ExportLSV calls into WriteLine, WriteString and WriteFloat, which need the writer that Output
 * opens.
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
    /// Контекст экспорта в формат LSV
    /// </summary>
    public class ExportLSVcontext : TraverseContext
    {
        /// <summary>
        /// Используеться, если дерево не сканирования содержит автомат положения гониометра тип А
        /// </summary>
        const string lsvTag_A = "MPSWM-B";

        /// <summary>
        /// Используеться, если дерево не сканирования содержит автомат положения гониометра тип В
        /// </summary>
        const string lsvTag_B = "MPSWM";

        /// <summary>
        /// Label width for WriteString and minimum value width for WriteFloat.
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
        protected TextWriter m_TextWriter;

        #region Constructors

        public ExportLSVcontext(IRepository srcRepository, string filepath)
            : base(srcRepository)
        {
            m_OutputPath = filepath;
        }

        #endregion Constructors

        /// <summary>
        /// Запустить систему вывода результатов в формате LSV из дерева объектов, начиная с заданного объекта
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public bool Output(ObjectID objID)
        {
            bool result = false;

            // Overwrites any existing file; the using block closes it on return or on an
            // exception.
            using (TextWriter _textWriter = m_TextWriter = new StreamWriter(m_OutputPath))
            {
                // lsvTag_A is the default. It changes to lsvTag_B only if the measurement exists,
                // its LaborID resolves to an object, that object is an ILaborGoniometer and its
                // type is TypeB; any missing link keeps lsvTag_A.
                string lsvTag = lsvTag_A;

                Measurement measurement = Repository.TryGet<Measurement>(objID);

                if (measurement != null)
                {
                    var laborListObjProp = Repository.TryGetObject(measurement.LaborID);
                    if (laborListObjProp != null)
                    {
                        var laborObjWrapper = laborListObjProp.ObjectValue as TORDAVAN.UserClient.Devices.ILaborGoniometer;

                        if (laborObjWrapper != null)
                        {
                            if (laborObjWrapper.GoniometerType.Equals(Datatypes.GoniometerType.TypeB))
                            {
                                lsvTag = lsvTag_B;
                            }
                        }
                    }
                }

                // The opening and END tags are written even without a Measurement, which leaves an
                // empty block.
                WriteLine($"<{lsvTag}>");



                if (measurement != null)
                {
                    measurement._ExportLSV(this);
                }
                WriteLine($"<END {lsvTag}>");
                WriteLine("<FP>");

                // Every Command reached from objID goes into the FP section except Measurement,
                // already written above, and Area, which has its own pass afterwards.
                Traverse<object, ExportLSVcontext>(objID,
                        (context, current) =>
                        {
                            Command command = current as Command;
                            if (command != null && !(command is Measurement) && !(command is Area))
                            {
                                command._ExportLSV(this);
                            }
                        },
                        (context, current, child) =>
                            current is ListOfCommands || current is Measurement); // spread only through the collection property

                WriteLine("<END FP>");

                Traverse<object, ExportLSVcontext>(objID,
                    (context, current) =>
                    {
                        Area area = current as Area;
                        if (area != null)
                        {
                            area._ExportLSV(this);
                        }
                    },
                    (context, current, child) =>
                        current is ListOfCommands || current is Measurement); // spread only through the collection property
            }

            return result;
        }


        public void WriteFloat(string text, float fval)
        {
            // PadLeft only widens: 3.5 becomes three spaces and 3.50, while 1234567.89 keeps all
            // ten characters.
            string sval = fval.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us).PadLeft(PositionValueLength, ' ');
            WriteString(text, sval);
        }

        public void WriteString(string text, string sval)
        {

            StringBuilder builder = new StringBuilder();

            // Labels are trimmed, then cut or padded to exactly NameLength characters, so the
            // colon always sits in column 28; a 30-character label loses its last three
            // characters.
            string cleanLabel = text.Trim();

            if (NameLength < cleanLabel.Length)
            {
                builder.Append(cleanLabel.Substring(0, NameLength));
            }
            else
            {
                builder.Append(cleanLabel.PadRight(NameLength, ' '));
            }

            builder.Append(":");
            // sval is appended as given; only WriteFloat pads it.
            builder.Append(sval);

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
