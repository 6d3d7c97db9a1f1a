/*
 * Adapts System.TimeSpan properties to the same value-type framework, storing and transferring a
 * duration as its Int64 tick count. Serialize, Deserialize, Export and RemoteImport clamp the
 * value to TimeSpan.MinValue..MaxValue before use. RemoteImport queues the ticks as BitConverter
 * bytes in a ValueChanged modification instead of setting a property. OA import reads an integer
 * as seconds, and the formatted _func_ToString walks a pattern of repeated letters to build each
 * part.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Types
{
	public class TimeSpan : Type
	{
		public TimeSpan(IComplexProperty parent) : base(parent, typeof(System.TimeSpan)) { }

		public override bool
		IsPrimitive()
		{
			return true;
		}

		public override void
		_Reorganize( ReorganisationContext context, IPropertyBase prop )
		{
		}
		
		public override void
		_Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
		{
		IValueProperty<System.TimeSpan> p = prop as IValueProperty<System.TimeSpan>;
			if ( p != null )
			{
			System.TimeSpan ts = p.Value;
				if ( ts < System.TimeSpan.MinValue )
					ts = System.TimeSpan.MinValue;
				else
				if ( System.TimeSpan.MaxValue < ts )
					ts = System.TimeSpan.MaxValue;
				// The eight-byte tick count is the layout _Deserialize reads back with ReadInt64.
				output.Write(ts.Ticks);
			}
		}

		public override void
		_Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
		{
		IValueProperty<System.TimeSpan> p = target as IValueProperty<System.TimeSpan>;
			if ( p != null )
			{
			System.TimeSpan ts = System.TimeSpan.FromTicks(input.ReadInt64());
				if ( ts < System.TimeSpan.MinValue )
					ts = System.TimeSpan.MinValue;
				else
				if ( System.TimeSpan.MaxValue < ts )
					ts = System.TimeSpan.MaxValue;
				// Silent mode assigns _Value directly; otherwise SetValue receives the context's
				// notify and push-modification flags.
				if ( context.Silent )
					p._Value = ts;
				else
					p.SetValue(ts, context.NotifyValueChanged, context.PushModification);
			}
		}

		public override void
		_Export( IExportContext context, IPropertyBase prop )
		{
		IValueProperty<System.TimeSpan> p = prop as IValueProperty<System.TimeSpan>;
			if ( p != null )
			{
			System.TimeSpan ts = p.Value;
				if ( ts < System.TimeSpan.MinValue )
					ts = System.TimeSpan.MinValue;
				else
				if ( System.TimeSpan.MaxValue < ts )
					ts = System.TimeSpan.MaxValue;
				// Exported as a plain tick number, which _Import reads back with
				// ReadContentAsLong.
				context.Writer.WriteValue(ts.Ticks);
			}
		}

		public override bool
		_Import( IPropertyBase target, ImportContext context )
		{
		IValueProperty<System.TimeSpan> p = target as IValueProperty<System.TimeSpan>;
			if ( p != null )
				p._Value = System.TimeSpan.FromTicks(context.Reader.ReadContentAsLong());
		return context.Reader.EOF;
		}

		public override bool
		_RemoteImport(ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
		{
		System.TimeSpan v = System.TimeSpan.FromTicks(context.Reader.ReadContentAsLong());
		System.TimeSpan ts = v;
			if ( ts < System.TimeSpan.MinValue )
				ts = System.TimeSpan.MinValue;
			else
			if ( System.TimeSpan.MaxValue < ts )
				ts = System.TimeSpan.MaxValue;
			// BitConverter gives the eight tick bytes in the machine's byte order.
			context.Repository.PushModification(new Modification.ValueChanged(detailHead, BitConverter.GetBytes(ts.Ticks)));
		return context.Reader.EOF;
		}

		public override bool
		_ImportMDB(IPropertyBase target, string mdbfieldname, ImportMDBContext context)
		{
		IValueProperty<System.TimeSpan> p = target as IValueProperty<System.TimeSpan>;
			if ( p != null )
				p.Value = context.GetTimeSpan(mdbfieldname);
		// Returns true even when the cast fails and nothing is assigned.
		return true;
		}

		public override bool
		_ImportOA( IPropertyBase target, ImportOAContext context, System.Collections.Generic.HashSet<ImportOAContext.ImportSymbol> followers )
		{
		IValueProperty<System.TimeSpan> p = target as IValueProperty<System.TimeSpan>;
			if ( p == null || context._ImportInteger(followers, out int i) == false )
				return false;
			// The integer is taken as seconds, e.g. 3661 gives 1 hour, 1 minute and 1 second.
			p.Value = new System.TimeSpan(0, 0, 0, i);	// Days , Hours , Minutes , Seconds
		return true;
		}

		public override IPropertyBase
		_LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
		{
		IValueProperty<System.TimeSpan> sp = source as IValueProperty<System.TimeSpan>;
		IValueProperty<System.TimeSpan> tp = target as IValueProperty<System.TimeSpan>;
			if ( sp != null && tp != null )
				tp.Value = sp.Value;
		return null;
		}

		public override string
		_ToString(IPropertyBase prop)
		{
		System.Text.StringBuilder res = new System.Text.StringBuilder();
		IValueProperty<System.TimeSpan> p = prop as IValueProperty<System.TimeSpan>;
			if ( p != null )
				res.AppendFormat("{0}.{1}:{2}:{3}.{4}", p.Value.Days, p.Value.Hours.ToString("00"), p.Value.Minutes.ToString("00"), p.Value.Seconds.ToString("00"), p.Value.Milliseconds.ToString("000"));
			return res.ToString();
		}

		public override string
		_ToString(IPropertyBase prop, string format, bool blankwhenzero)
		{
		IValueProperty<System.TimeSpan> p = prop as IValueProperty<System.TimeSpan>;
			if ( p != null )
				return _func_ToString(p.Value, null, format);
		return "";
		}

		public static double
		_func_Seconds( System.TimeSpan value, IDependenceTarget target )
		{
		return value.TotalSeconds;
		}

		public static string
		_func_ToString( System.TimeSpan value, IDependenceTarget target )
		{
		return value.ToString();
		}

		/// <summary>
		/// Groups each run of a repeated character into a zero-padding format of that length;
		/// "hh:mm" for 1 h 5 min emits "01", then ":", then "05", giving "01:05".
		/// </summary>
		public static string
		_func_ToString( System.TimeSpan value, IDependenceTarget target, string format )
		{
		System.Text.StringBuilder fmtTmp = new System.Text.StringBuilder();
		System.Text.StringBuilder rv = new System.Text.StringBuilder();
		// f starts below ' ', so nothing is emitted before the first character; control characters
		// in the format are dropped for the same reason, and an empty format gives "".
		char f = (char)0;

			foreach ( var c in format )
			{
				if ( c.Equals(f) )
				{
					fmtTmp.Append('0');
					continue;
				}
				if ( ' ' <= f )
					rv.Append(_TimePart(value, f, fmtTmp.ToString()));
				f = c;
				fmtTmp.Length = 0;
				fmtTmp.Append('0');
			}
			if ( ' ' <= f )
				rv.Append(_TimePart(value, f, fmtTmp.ToString()));
			return rv.ToString();
		}

		private static string
		_TimePart(System.TimeSpan date, char tpc, string format)
		{
			switch ( tpc )
			{
				case 'd': return date.Days.ToString(format);
				case 'h': return date.Hours.ToString(format);
				case 'm': return date.Minutes.ToString(format);
				case 's': return date.Seconds.ToString(format);
				// 'f' is milliseconds, so "fff" pads to three digits.
				case 'f': return date.Milliseconds.ToString(format);
			}
		// Any other character is copied literally once per character in its run, e.g. "--" gives
		// "--".
		System.Text.StringBuilder local = new System.Text.StringBuilder();
			foreach ( var c in format )
				local.Append(tpc);
		return local.ToString();
		}

		public static System.TimeSpan Zero { get { return System.TimeSpan.Zero; } }
	}
}
