/*
 * Maps System.DateTime values onto the property type system: binary serialization as the Int64
 * from ToBinary, XML export and import, remote import that turns XML content into a pushed
 * ValueChanged modification, MDB and OA import, local copy and text formatting. Each instance
 * method first casts the property to IValueProperty<System.DateTime> and does nothing, or returns
 * a fallback, when the cast fails. The static MinDateTime is a cut-off: for values not later than
 * it, the formatting methods return null instead of text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a date and time value.
	///		It is serialized as Int64.
	/// </summary>
	public class DateTime : Type
	{
		/// <summary>
		/// Display cut-off: _ToString and both _func_ToString overloads return null unless the
		/// value is strictly later than this, so a value equal to it also yields null.
		/// </summary>
		public static System.DateTime	MinDateTime = System.DateTime.Parse("2000-01-01T00:00:00.00+00:00");

		public DateTime(IComplexProperty parent)
			: base(parent, typeof(System.DateTime))
		{
		}

		public		override	bool			IsPrimitive()
		{
			return true;
		}

		public		override	void			_Reorganize(ReorganisationContext context, IPropertyBase prop)
		{
		}

		/// <summary>
		/// Writes one Int64 per value; ToBinary keeps both the ticks and the Kind, so _Deserialize
		/// can restore them with FromBinary.
		/// </summary>
		public		override	void			_Serialize(SerializationContext context,
																IPropertyBase prop,
																BinaryWriter output)
		{
			IValueProperty<System.DateTime>	dtvp = prop as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				if (dtvp.Value < System.DateTime.MinValue)
				{
					output.Write(System.DateTime.MinValue.ToBinary());
				}
				else if (dtvp.Value > System.DateTime.MaxValue)
				{
					output.Write(System.DateTime.MaxValue.ToBinary());
				}
				else
				{
					output.Write(dtvp.Value.ToBinary());
				}
			}
		}

		/// <summary>
		/// Reads exactly the 8 bytes that _Serialize wrote, so the stream must already be
		/// positioned at this property's value.
		/// </summary>
		public		override	void			_Deserialize(IDeserializationContext context,
																BinaryReader input,
																IPropertyBase target)
		{
			IValueProperty<System.DateTime>	dtvp = target as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				long				binval = input.ReadInt64();
				System.DateTime		val = System.DateTime.FromBinary(binval);
				if (val < System.DateTime.MinValue)
				{
					val = System.DateTime.MinValue;
				}
				else if (val > System.DateTime.MaxValue)
				{
					val = System.DateTime.MaxValue;
				}
				// Silent mode assigns _Value directly; otherwise SetValue runs with the context's
				// flags for change notification and for pushing a modification.
				if (context.Silent)
				{
					dtvp._Value = val;
				}
				else
				{
					dtvp.SetValue(val, context.NotifyValueChanged, context.PushModification);
				}
			}
		}

		public		override	void			_Export(IExportContext context,
															IPropertyBase prop)
		{
			IValueProperty<System.DateTime>	dtvp = prop as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				if (dtvp.Value < System.DateTime.MinValue)
				{
					context.Writer.WriteValue(System.DateTime.MinValue);
				}
				else if (dtvp.Value > System.DateTime.MaxValue)
				{
					context.Writer.WriteValue(System.DateTime.MaxValue);
				}
				else
				{
					context.Writer.WriteValue(dtvp.Value);
				}
			}
		}

		/// <summary>
		/// ReadContentAsDateTime parses the current text content as an XML date-time; the reader's
		/// EOF state is returned so the caller knows whether input remains.
		/// </summary>
		public		override	bool			_Import(IPropertyBase target, ImportContext context)
		{
			IValueProperty<System.DateTime>		dtvp = target as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				dtvp._Value = context.Reader.ReadContentAsDateTime();
			}
			return context.Reader.EOF;
		}

		/// <summary>
		/// Touches no property: the parsed value is encoded with ToBinary, as in _Serialize, and
		/// those 8 bytes are pushed into the repository as a ValueChanged on detailHead.
		/// </summary>
		public		override	bool			_RemoteImport(ImportContext context,
																Detail detailHead,
																Detail detail)
		{
			System.DateTime	val = context.Reader.ReadContentAsDateTime();
			long			binval;
			if (val < System.DateTime.MinValue)
			{
				binval = System.DateTime.MinValue.ToBinary();
			}
			else if (val > System.DateTime.MaxValue)
			{
				binval = System.DateTime.MaxValue.ToBinary();
			}
			else
			{
				binval = val.ToBinary();
			}
			context.Repository.PushModification(new ValueChanged(detailHead, BitConverter.GetBytes(binval)));
			return context.Reader.EOF;
		}

		/// <summary>
		/// Returns true whatever the target is, so a target that is not a DateTime property is
		/// passed over without any signal.
		/// </summary>
		public		override	bool			_ImportMDB(	IPropertyBase target,
																string mdbfieldname,
																ImportMDBContext context)
		{
			IValueProperty<System.DateTime>		dtvp = target as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				dtvp.Value = context.GetDateTime(mdbfieldname);
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the target is a DateTime property and the context could read a
		/// date-time; otherwise the target stays unchanged.
		/// </summary>
		public		override	bool			_ImportOA(	IPropertyBase target,
																ImportOAContext context,
																HashSet<ImportOAContext.ImportSymbol> followers)
		{
			IValueProperty<System.DateTime>		dtvp = target as IValueProperty<System.DateTime>;
			if (dtvp != null && context._ImportDateTime(followers, out System.DateTime val))
			{
				dtvp.Value = val;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies through the Value setter rather than _Value, and always returns null.
		/// </summary>
		public		override	IPropertyBase	_LocalCopy(	LocalCopyContext context,
																IPropertyBase source,
																IRepository dstRepository,
																IPropertyBase target)
		{
			IValueProperty<System.DateTime>	dtvpsrc = source as IValueProperty<System.DateTime>;
			IValueProperty<System.DateTime>	dtvpdst = target as IValueProperty<System.DateTime>;
			if (dtvpsrc != null && dtvpdst != null)
			{
				dtvpdst.Value = dtvpsrc.Value;
			}
			return null;
		}

		/// <summary>
		/// Shows the date part only, in the current culture's short date form.
		/// </summary>
		public		override	string			_ToString(IPropertyBase prop)
		{
			IValueProperty<System.DateTime>	dtvp = prop as IValueProperty<System.DateTime>;
			if (dtvp != null)
			{
				if (MinDateTime < dtvp.Value)
				{
					return string.Format("{0}", dtvp.Value.ToShortDateString());
				}
				else
				{
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike _ToString, this includes the time: the short date, a space, then the short time.
		/// </summary>
		public		static	string			_func_ToString(System.DateTime value,
																IDependenceTarget target)
		{
			if (MinDateTime < value)
			{
				return value.ToShortDateString() + " " + value.ToShortTimeString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// format goes straight to System.DateTime.ToString, so any standard or custom date format
		/// string applies, e.g. "yyyy-MM-dd".
		/// </summary>
		public		static	string			_func_ToString(	System.DateTime value,
																IDependenceTarget target,
																string format)
		{
			if (MinDateTime < value)
			{
				return value.ToString(format);
			}
			else
			{
				return null;
			}
		}

	}
}
