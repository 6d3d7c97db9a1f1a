using System;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
    /// <summary>
    /// A reference met during an XML import whose target object did not exist yet: either the
    /// property to set (local import) or a copy of the modification path to push (remote import),
    /// with the place in the XML file for error messages.
    /// </summary>
    public class UndefinedRefInfo
    {
        private readonly IValueProperty<ObjectID> m_Property;
        private readonly Detail m_Detail;

        public UndefinedRefInfo(IValueProperty<ObjectID> property, int lineNumber, int linePosition, string readerFilename)
        {
            m_Property = property;
            LineNumber = lineNumber;
            LinePosition = linePosition;
            ReaderFilename = readerFilename;
        }

        /// <param name="detailHead">copied, because the import reuses and relinks its details</param>
        public UndefinedRefInfo(Detail detailHead, int lineNumber, int linePosition, string readerFilename)
        {
            m_Detail = detailHead != null ? (Detail)detailHead.Clone() : null;
            LineNumber = lineNumber;
            LinePosition = linePosition;
            ReaderFilename = readerFilename;
        }

        public int LineNumber { get; private set; }
        public int LinePosition { get; private set; }
        public string ReaderFilename { get; private set; }

        /// <summary> sets the reference now that its target exists </summary>
        public void Bind(IRepository repository, ObjectID refID)
        {
            if (m_Property != null)
            {
                m_Property._Value = refID;
            }
            else if (m_Detail != null)
            {
                repository.PushModification(new ValueChanged(m_Detail, refID.ToByteArray()));
            }
        }

        public string PropertyInfoText()
        {
            if (m_Property != null)
            {
                Object owner = m_Property._This;
                return owner != null ? string.Format("{0}[{1}]", owner.Name, owner.ObjectID) : "<property>";
            }
            return m_Detail != null ? m_Detail.GetType().Name : "<unknown>";
        }
    }
}
