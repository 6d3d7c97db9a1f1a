/*
 * Maps double values onto the property type system: binary serialization as BinaryWriter's 8-byte
 * double, XML export and import, remote import as a pushed ValueChanged, OA import and local copy.
 * Text output uses the nfi_us number format. The static _func_ methods are numeric conversions and
 * rounding helpers that take the value plus an IDependenceTarget.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Tools.General;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
	/// <summary>
	///		Represents a value of Type System.Double.
	/// </summary>
	public class Double : Type
	{
		public Double(IComplexProperty parent)
			: base(parent, typeof(double))
		{
		}

		public		override	bool			IsPrimitive()
		{
			return true;
		}

		/// <summary>
		/// Writes the value as text formatted with nfi_us, not with the current culture.
		/// </summary>
		public		override	void			_Export(IExportContext context,
															IPropertyBase prop)
		{
			IValueProperty<double> dprop = prop as IValueProperty<double>;
			context.Writer.WriteValue(dprop.Value.ToString(nfi_us));
		}

		public		override	bool			_Import(IPropertyBase target, ImportContext context)
		{
			IValueProperty<double>	dvp = target as IValueProperty<double>;
			if (dvp != null)
			{
				// A malformed number is reported on the console with its line, position and file.
				// The target then keeps its previous value, and the import carries on.
				try
				{
					dvp._Value = context.Reader.ReadContentAsDouble();
				}
				catch (FormatException)
				{
					Console.WriteLine("ERROR: FormatException import double : Line:{0}, Pos:{1}, File:{2}", context.Reader.LineNumber, context.Reader.LinePosition, context.Reader.BaseURI);
				}
			}
			return context.Reader.EOF;
		}

		/// <summary>
		/// Unlike _Import, this has no FormatException handling; the payload is the 8 bytes from
		/// BitConverter.GetBytes.
		/// </summary>
		public		override	bool			_RemoteImport(ImportContext context,
																Detail detailHead,
																Detail detail)
		{
			double	val = context.Reader.ReadContentAsDouble();
			context.Repository.PushModification(new ValueChanged(detailHead, BitConverter.GetBytes(val)));
			return context.Reader.EOF;
		}

		public		override	bool			_ImportOA(	IPropertyBase target,
																ImportOAContext context,
																HashSet<ImportOAContext.ImportSymbol> followers)
		{
			IValueProperty<double>	dvp = target as IValueProperty<double>;
			if (dvp != null && context._ImportDouble(followers, out double val))
			{
				dvp.Value = val;
				return true;
			}
			return false;
		}

		public		override	void			_Reorganize(ReorganisationContext context, IPropertyBase prop)
		{
		}

		public		override	void			_Serialize(SerializationContext context,
																IPropertyBase prop,
																BinaryWriter output)
		{
			IValueProperty<double> dvp = prop as IValueProperty<double>;
			if (dvp != null)
			{
			 output.Write(dvp.Value);
			}
		}

		public		override	void			_Deserialize(IDeserializationContext context,
																BinaryReader input,
																IPropertyBase target)
		{
			IValueProperty<double> dvp = target as IValueProperty<double>;
			if (dvp != null)
			{
				double d = input.ReadDouble();
				// Silent mode bypasses SetValue, so no notification or modification flags are
				// applied.
				if (context.Silent)
				{
					dvp._Value = d;
				}
				else
				{
					dvp.SetValue(d, context.NotifyValueChanged, context.PushModification);
				}
			}
		}

		public		override	IPropertyBase	_LocalCopy(	LocalCopyContext context,
																IPropertyBase source,
																IRepository dstRepository,
																IPropertyBase target)
		{
			IValueProperty<double>	dvpsrc = source as IValueProperty<double>;
			IValueProperty<double>	dvpdst = target as IValueProperty<double>;
			if (dvpsrc != null && dvpdst != null)
			{
				dvpdst.Value = dvpsrc.Value;
			}
			return null;
		}

		/// <summary>
		/// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public		static	int				_func_Int(	double value, IDependenceTarget target)
		{
			return (int)value;
		}

		/// <summary>
		/// Narrowing to float keeps only about seven significant digits.
		/// </summary>
		public		static	float			_func_Float(	double value, IDependenceTarget target)
		{
			return (float)value;
		}

		public		static	double			_func_Abs(double value, IDependenceTarget target)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// Truncate drops the fraction toward zero: -2.5 gives -2, whereas _func_Floor gives -3.
		/// </summary>
		public		static	double			_func_Trunc(double value, IDependenceTarget target)
		{
			return Math.Truncate(value);
		}

		/// <summary>
		/// Math.Round with no mode rounds halves to the even neighbour: 2.5 gives 2 and 3.5 gives
		/// 4.
		/// </summary>
		public		static	double			_func_Round(double value, IDependenceTarget target)
		{
			return Math.Round(value);
		}

		/// <summary>
		/// Rounds up: -2.5 gives -2 and 2.1 gives 3.
		/// </summary>
		public		static	double			_func_Ceiling(double value, IDependenceTarget target)
		{
			return Math.Ceiling(value);
		}

		public		static	double			_func_Floor(double value, IDependenceTarget target)
		{
			return Math.Floor(value);
		}

		/// <summary>
		/// A negative input yields NaN rather than an exception.
		/// </summary>
		public		static	double			_func_Sqrt(double value, IDependenceTarget target)
		{
			return Math.Sqrt(value);
		}

		public		static	string			_func_ToString(	double value,
																		IDependenceTarget target,
																		string format)
		{
			// The format first goes through Util.AutoFloatFormat together with the value, and the
			// result is then applied with nfi_us.
			format = Util.AutoFloatFormat(value, format);
			return value.ToString(format, nfi_us);
		}
	}
}
