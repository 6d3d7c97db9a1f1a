/*
 * Property type whose value names one field of a class: a Data pair of a class ObjectID and a
 * field Guid. The binary form is the two 16-byte identifiers in that order. The XML form is a
 * FieldReference element with Class and Field attributes; _Import reads it, and so does
 * _RemoteImport, which packs the same 32-byte layout into a ValueChanged. _ToString resolves the
 * identifiers against the repository into a "Class.Field" display name.
 */
using System;
using System.IO;
using System.Xml;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a reference to a field of any complex type.
	/// </summary>
	public class FieldReference : Type
	{
		/// <summary>
		/// Plain value pair. Its ToString prints the raw identifiers as ClassID.FieldID, while the
		/// type's _ToString prints names.
		/// </summary>
		public		struct	Data
		{
			public	ObjectID	ClassID;
			public	Guid		FieldID;

			public Data(ObjectID classID, Guid fieldID)
			{
				ClassID = classID;
				FieldID = fieldID;
			}

			public override string ToString()
			{
				return string.Format("{0}.{1}", ClassID, FieldID);
			}
		}

		public static readonly ObjectID		_ClassID = new ObjectID("D41909C2-B528-4C73-A813-2D4B034F7F4E");
		public static readonly ObjectID		_TypeID = new ObjectID("04BF12F7-401F-4FBA-9F41-458B4066B6D8");

		/// <summary>
		/// Attribute names shared by _Export, _Import and _RemoteImport; XML written with other
		/// names is not read back.
		/// </summary>
		public const string attrClassID = "Class";
		public const string attrFieldID = "Field";


		public	FieldReference(IComplexProperty parent)
			: base(parent, typeof(Data))
		{
		}

		/// <summary>
		/// The class is looked up in the repository, then the field in that class's field table. If
		/// both are found the result is, for example, "Order.Date"; an unknown field gives
		/// "Order.&lt;UnknownField&gt;"; an unknown class or a non-Data property gives this type's
		/// own Name followed by ".&lt;UnknownField&gt;".
		/// </summary>
		public		override	string			_ToString(IPropertyBase prop)
		{
			IValueProperty<Data>	vp = prop as IValueProperty<Data>;
			if (vp != null)
			{
				ObjectType	classType = _Repository.tryGet<ObjectType>(vp.Value.ClassID);
				if (classType != null)
				{
					ComplexField	field;
					if (classType._FieldIDTable.TryGetValue(vp.Value.FieldID, out field))
					{
						return classType.Name + "." + field.Name;
					}
					else
					{
						return classType.Name + ".<UnknownField>";
					}
				}
				else
				{
					return Name + ".<UnknownField>";
				}
			}
			return Name + ".<UnknownField>";
		}

		public		override	void			_Reorganize(ReorganisationContext context, IPropertyBase prop)
		{
		}

		/// <summary>
		/// Writes the ClassID bytes, then the FieldID bytes; _Deserialize reads them back as two
		/// 16-byte blocks in the same order.
		/// </summary>
		public		override	void			_Serialize(SerializationContext context,
															IPropertyBase prop,
															BinaryWriter output)
		{
			IValueProperty<Data>	vp = prop as IValueProperty<Data>;
			if (vp != null)
			{
				output.Write(vp.Value.ClassID.ToByteArray());
				output.Write(vp.Value.FieldID.ToByteArray());
			}
		}

		public		override	void			_Deserialize(IDeserializationContext context,
															BinaryReader input,
															IPropertyBase target)
		{
			IValueProperty<Data>	vp = target as IValueProperty<Data>;
			if (vp != null)
			{
				Data	data;
				data.ClassID = new ObjectID(input.ReadBytes(16));
				data.FieldID = new Guid(input.ReadBytes(16));
				// Silent mode bypasses SetValue, so no notification or modification flags are
				// applied.
				if (context.Silent)
				{
					vp._Value = data;
				}
				else
				{
					vp.SetValue(data, context.NotifyValueChanged, context.PushModification);
				}
			}
		}

		public		override	IPropertyBase	_LocalCopy(	LocalCopyContext context,
															IPropertyBase source,
															IRepository dstRepository,
															IPropertyBase target)
		{
			IValueProperty<Data>	vpsrc = source as IValueProperty<Data>;
			IValueProperty<Data>	vpdst = target as IValueProperty<Data>;
			if (vpsrc != null && vpdst != null)
			{
				vpdst.Value = vpsrc.Value;
			}
			return null;
		}

		/// <summary>
		/// Acts only on a FieldReference element. A missing or empty attribute becomes
		/// ObjectID.Null or Guid.Empty.
		/// </summary>
		public		override	bool			_Import(IPropertyBase target, ImportContext context)
		{
			IValueProperty<Data>	vpsrc = target as IValueProperty<Data>;
			if (vpsrc != null && context.Reader.NodeType == XmlNodeType.Element && context.Reader.Name == "FieldReference")
			{
				// A malformed identifier throws before the value is assigned; the message is
				// printed and the target keeps its previous value.
				try
				{
					Data		data;
					string		attrval = context.Reader.GetAttribute(attrClassID);
					if (!string.IsNullOrEmpty(attrval))
					{
						data.ClassID = new ObjectID(attrval);
					}
					else
					{
						data.ClassID = ObjectID.Null;
					}
					attrval = context.Reader.GetAttribute(attrFieldID);
					if (!string.IsNullOrEmpty(attrval))
					{
						data.FieldID = new Guid(attrval);
					}
					else
					{
						data.FieldID = Guid.Empty;
					}
					vpsrc._Value = data;
					context.Reader.Read();
				}
				catch (Exception e)
				{
					Console.WriteLine("Fehler FieldReference FieldID {0}", e.Message);
				}
			}
			return context.Reader.EOF;
		}

		/// <summary>
		/// Notes whether the element is empty before checking for the element; the reader is not
		/// advanced until the node has been inspected.
		/// </summary>
		public		override	bool			_RemoteImport(ImportContext context,
														Detail detailHead,
														Detail detail)
		{
			bool			isEmptyElement = context.Reader.IsEmptyElement;
			if (context.Reader.NodeType == XmlNodeType.Element && context.Reader.Name == "FieldReference")
			{
				Data			data;
				string			attrval = context.Reader.GetAttribute(attrClassID);
				if (!string.IsNullOrEmpty(attrval))
				{
					data.ClassID = new ObjectID(attrval);
				}
				else
				{
					data.ClassID = ObjectID.Null;
				}
				attrval = context.Reader.GetAttribute(attrFieldID);
				if (!string.IsNullOrEmpty(attrval))
				{
					data.FieldID = new Guid(attrval);
				}
				else
				{
					data.FieldID = Guid.Empty;
				}
				// The layout matches _Serialize: bytes 0 to 15 hold ClassID and bytes 16 to 31
				// hold FieldID.
				byte[]			valarray = new byte[32];
				Buffer.BlockCopy(data.ClassID.ToByteArray(), 0, valarray, 0, 16);
				Buffer.BlockCopy(data.FieldID.ToByteArray(), 0, valarray, 16, 16);
				context.Repository.PushModification(new ValueChanged(detailHead, valarray));
				context.Reader.Read();
			}
			return context.Reader.EOF;
		}

		/// <summary>
		/// Writes a self-closing FieldReference element with Class and Field attributes, the shape
		/// that _Import and _RemoteImport read.
		/// </summary>
		public		override	void			_Export(IExportContext context,
															IPropertyBase prop)
		{
			IValueProperty<Data>	vpsrc = prop as IValueProperty<Data>;
			if (vpsrc != null)
			{
				context.Writer.WriteStartElement("FieldReference");
				context.Writer.WriteAttributeString(attrClassID, vpsrc.Value.ClassID.ToString());
				context.Writer.WriteAttributeString(attrFieldID, vpsrc.Value.FieldID.ToString());
				context.Writer.WriteEndElement();
			}
		}
	}
}
