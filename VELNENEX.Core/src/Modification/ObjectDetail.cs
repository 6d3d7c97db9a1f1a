/*
 * Detail node that selects an object by its ObjectID.
 */
using System;
using System.IO;
using VELNENEX.Core.Types;
using String = System.String;

namespace VELNENEX.Core.Modification
{
	public class ObjectDetail : Detail
	{
		public ObjectDetail(ObjectID objectID)
		{
			m_ObjectID = objectID;
		}

		public ObjectDetail() : this(ObjectID.Null)
		{
		}

		public ObjectDetail(BinaryReader reader)
		{
			m_ObjectID = new ObjectID(reader.ReadBytes(16));
		}

		public ObjectID ObjectID
		{
			get
			{
				return m_ObjectID;
			}
			set
			{
				m_ObjectID = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			// Same layout as the other details: the tag, the ID bytes, then the next node or
			// detailNone.
			writer.Write((byte) detailObject);
			writer.Write(m_ObjectID.ToByteArray());
			if (m_Link == null) {
				writer.Write((byte) detailNone);
			} else {
				m_Link.Output(writer);
			}
		}

		public override object Clone()
		{
			return Clone(new ObjectDetail(ObjectID));
		}

		public override string Dump(IRepository repository)
		{
			// If the repository has a header for this ID with an object value, returns the type
			// name and object name as TypeName[ObjectName]. With no repository, or no object
			// found, it falls back to the raw ObjectID.
			if (repository != null) {
				var headerObj = repository.TryGetHeader(ObjectID);
				var obj = headerObj?.ObjectValue;
				if (obj != null) {
					return obj._ComplexType.Name + "[" + obj.Name + "]";
				}
			}
			return String.Format("ObjectID={0}", m_ObjectID);
		}

		ObjectID m_ObjectID;
	};
}
