/*
 * Base of the change records exchanged in binary form. A tag byte names the subclass, then comes
 * the detail chain that locates the target, then the subclass payload. Create reads the tag and
 * calls the matching reader constructor, which reads the detail chain through this base
 * constructor before its own fields. Apply changes a target, and Dump renders a readable line.
 */
using System.IO;
using System;
using System.Text;
using log4net;

namespace VELNENEX.Core.Modification
{
	public class Modification
	{
		public const byte modValueChanged = 1;
		public const byte modExtend = 2;
		public const byte modAppend = 3;
		public const byte modRemove = 4;
		public const byte modMove = 5;
		public const byte modExtendResponse = 6;

		public Modification()
		{
			m_Detail = null;
		}

		public Modification(Detail detail)
		{
			m_Detail = detail;
		}

		/// <summary>
		/// Reads nodes until Detail.Create returns null. For a chain object then field, the stream
		/// holds the object node, the field node, then detailNone.
		/// </summary>
		public Modification(BinaryReader reader)
		{
			m_Detail = Detail.Create(reader);
			for (Detail detail = m_Detail; detail != null; detail = detail.Link) {
				detail.Link = Detail.Create(reader);
			}
		}

		public ObjectID ConnectionID
		{
			get
			{
				return m_ConnectionID;
			}
			set
			{
				m_ConnectionID = value;
			}
		}

		public uint SequenceNo
		{
			get
			{
				return m_SequenceNo;
			}
			internal set
			{
				m_SequenceNo = value;
			}
		}

		public Detail Detail
		{
			get
			{
				return m_Detail;
			}
		}

		/// <summary>
		/// Prepends, so the detail added last comes first: AddDetail(field) then AddDetail(obj)
		/// gives the chain obj, field. A null argument leaves the chain unchanged.
		/// </summary>
		public void AddDetail(Detail detail)
		{
			if (detail != null) {
				detail.Link = m_Detail;
				m_Detail = detail;
			}
		}

		public static Modification Create(BinaryReader reader)
		{
			Modification modification = null;
			byte type = reader.ReadByte();
			// An unknown tag returns null without reading anything more.
			switch (type) {
			case modValueChanged:
				modification = new ValueChanged(reader);
				break;
			case modExtend:
				modification = new Extend(reader);
				break;
			case modAppend:
				modification = new Append(reader);
				break;
			case modRemove:
				modification = new Remove(reader);
				break;
			case modMove:
				modification = new Move(reader);
				break;
			case modExtendResponse:
				modification = new ExtendResponse(reader);
				break;
			}
			return modification;
		}

		public virtual void Output(BinaryWriter writer) { }

		public virtual void Apply(IPropertyBase target)
		{
			throw new NotSupportedException();
		}

		public virtual void ApplyToContainer(IContainerBase target)
		{
			Apply(target);
		}

		/// <summary>
		/// Joins DoDump with each detail's Dump, separated by spaces, for example "Extend Index=2".
		/// Move and Remove do not override DoDump.
		/// </summary>
		public string Dump(IRepository repository)
		{
			var builder = new StringBuilder();
			builder.Append(DoDump());
			for (Detail detail = m_Detail; detail != null; detail = detail.Link) {
				builder.Append(" ").Append(detail.Dump(repository));
			}
			return builder.ToString();
		}

		protected virtual string DoDump()
		{
			return String.Format("Modification");
		}

		private ObjectID m_ConnectionID;
		private uint m_SequenceNo;
		protected Detail m_Detail;

		private static readonly ILog Log =
			LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	};
}
