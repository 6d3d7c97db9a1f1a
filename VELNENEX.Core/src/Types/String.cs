/*
 * Adapts string-valued properties to the program's value-type framework: it converts, serializes,
 * exports, imports from several sources and copies the value held by an IValueProperty<string>,
 * and it supplies string functions that accept null input. Each instance method first casts the
 * property to IValueProperty<string>, and does nothing or returns a default result when that cast
 * fails. The binary forms use BinaryWriter's length-prefixed string layout, so _StringToByteArray,
 * _Serialize and _Deserialize agree, and a null value is written as an empty string. The _func_
 * methods treat null and empty input alike and return "", 0, -1 or false for it instead of
 * throwing.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Types
{
	public class String : Type
	{
		/// <summary>
		/// Stripped from both ends of the text in _ImportOA, but only when the target's top field
		/// matches the fixed Guid checked there.
		/// </summary>
		private const char hash = '#';

		public String(IComplexProperty parent) : base(parent, typeof(string)) { }

		public override bool
		IsString()
		{
			return true;
		}

		public static byte[]
		_StringToByteArray( string value )
		{
		MemoryStream ms = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(ms);
			// Null is written as "" so the array always starts with a length prefix; for "ab" the
			// result is the length byte 2 followed by the two UTF-8 bytes, three bytes in all.
			if ( value != null )
				writer.Write(value);
			else
				writer.Write("");
			// Flushing before ToArray moves any buffered bytes into the stream so the array is
			// complete.
			writer.Flush();
		return ms.ToArray();
		}

		public override byte[]
		_ToByteArray( object value )
		{
			// A value that is not a string becomes null through the as cast and so encodes as an
			// empty string.
			return String._StringToByteArray(value as string);
		}

		public override byte[]
		_ToArray( IPropertyBase prop )
		{
		IValueProperty<string> p = prop as IValueProperty<string>;
			if ( p != null )
				return String._StringToByteArray(p.Value);
		// Unlike _ToByteArray, a property of another type yields null here, not the bytes of an
		// empty string.
		return null;
		}

		public override string
		_ToString( IPropertyBase prop )
		{
		IValueProperty<string> p = prop as IValueProperty<string>;
			if ( p != null )
				return p.Value;
		return "";
		}

		public override string
		_ToString( IPropertyBase prop, string format, bool blankwhenzero )
		{
			// Strings take no formatting, so format and blankwhenzero are ignored.
			return _ToString(prop);
		}

		public override void
		_Export( IExportContext context, IPropertyBase prop )
		{
		IValueProperty<string> p = prop as IValueProperty<string>;
			// A null value writes nothing at all, not an empty string element.
			if ( p != null && p.Value != null )
				context.Writer.WriteString(p.Value);
		}

		public override bool
		IsEmpty( IPropertyBase prop )
		{
		IValueProperty<string> p = prop as IValueProperty<string>;
		// Counts as empty when the property is not a string property, holds null, or has zero
		// length.
		return p == null || p.Value == null || p.Value.Length <= 0;
		}

		public override bool
		_Import( IPropertyBase target, ImportContext context )
		{
		IValueProperty<string> p = target as IValueProperty<string>;
			if ( p != null )
				p._Value = context.ReadFromReaderAsString();
		// The result reports whether the reader reached end of input after the read.
		return context.Reader.EOF;
		}

		public override bool
		_RemoteImport(ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
		{
		string v = context.ReadFromReaderAsString();
			// Nothing is assigned to a property here; the text is encoded with _StringToByteArray
			// and queued against detailHead as a ValueChanged modification.
			context.Repository.PushModification(new Modification.ValueChanged(detailHead, String._StringToByteArray(v)));
		return context.Reader.EOF;
		}

		public override bool
		_ImportMDB( IPropertyBase target, string mdbfieldname, ImportMDBContext context )
		{
		IValueProperty<string> p = target as IValueProperty<string>;
			if ( p != null )
				p.Value = context.GetString(mdbfieldname);
		// Returns true even when the cast fails and nothing is assigned.
		return true;
		}

		public override bool
		_ImportOA( IPropertyBase target, ImportOAContext context, System.Collections.Generic.HashSet<ImportOAContext.ImportSymbol> followers )
		{
		IValueProperty<string> p = target as IValueProperty<string>;
			// Fails when the target is not a string property or the context cannot read a string.
			if ( p == null || context._ImportString(followers, out string v) == false )
				return false;
			// Trim removes every leading and trailing '#', so "#abc#" becomes "abc", "##a#"
			// becomes "a", and a lone "#" becomes "".
			if ( p._TopField.Equals(new Guid("0ac0ac0a-c0ac-f1ed-0102-00000000000a")) &&
				 v.StartsWith(hash.ToString()) && v.EndsWith(hash.ToString()) )
				p.Value = v.Trim(hash);
			else
				p.Value = v;
		return true;
		}

		public override void
		_Reorganize( ReorganisationContext context, IPropertyBase prop )
		{
		}

		public override void
		_Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
		{
		IValueProperty<string> p = prop as IValueProperty<string>;
			if ( p != null )
			{
				// Writing "" for null keeps a string record in the stream for _Deserialize to
				// read, so a null value comes back as "".
				if ( p.Value != null )
					output.Write(p.Value);
				else
					output.Write("");
			}
		}

		public override void
		_Deserialize( IDeserializationContext context, BinaryReader input, IPropertyBase target )
		{
		IValueProperty<string> p = target as IValueProperty<string>;
			if ( p != null )
			{
			string rv = input.ReadString();
				// In silent mode the value goes straight to _Value; otherwise SetValue receives
				// the context's notify and push-modification flags.
				if ( context.Silent )
					p._Value = rv;
				else
					p.SetValue(rv, context.NotifyValueChanged, context.PushModification);
			}
		}

		public override IPropertyBase
		_LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
		{
		IValueProperty<string> sp = source as IValueProperty<string>;
		IValueProperty<string> tp = target as IValueProperty<string>;
			if ( sp != null && tp != null )
				tp.Value = sp.Value;
		// The value is copied only when both sides are string properties; the result is null in
		// every case.
		return null;
		}


		#region functions for this value type


		public static bool
		_func_Contains( string value, IDependenceTarget target, string substr )
		{
			// An empty value gives false even for an empty substr, where string.Contains would
			// give true.
			return (string.IsNullOrEmpty(value) == false) && value.Contains(substr);
		}

		public static bool
		_func_EndsWith( string value, IDependenceTarget target, string substr )
		{
			return (string.IsNullOrEmpty(value) == false) && value.EndsWith(substr);
		}

		public static int
		_func_IndexOf( string value, IDependenceTarget target, string substr )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.IndexOf(substr);
		return -1;
		}

		public static int
		_func_LastIndexOf( string value, IDependenceTarget target, string substr )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.LastIndexOf(substr);
		return -1;
		}

		public static string
		_func_PadLeft( string value, IDependenceTarget target, int totalWidth )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.PadLeft(totalWidth);
		// An empty value still yields padding, e.g. totalWidth 3 gives three spaces.
		return "".PadLeft(totalWidth);
		}

		public static string
		_func_PadRight( string value, IDependenceTarget target, int totalWidth )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.PadRight(totalWidth);
		return "".PadRight(totalWidth);
		}

		public static string
		_func_Remove( string value, IDependenceTarget target, int start, int count )
		{
			// start and count are passed through unclamped, unlike in _func_Substring.
			if ( string.IsNullOrEmpty(value) == false )
				return value.Remove(start, count);
		return "";
		}

		public static string
		_func_Replace( string value, IDependenceTarget target, string oldValue, string newValue )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return (string.IsNullOrEmpty(oldValue) == false) ? value.Replace(oldValue, newValue) : value;
		return "";
		}

		public static bool
		_func_StartsWith( string value, IDependenceTarget target, string substr )
		{
			// An empty substr gives false here.
			return (string.IsNullOrEmpty(value) == false) && (string.IsNullOrEmpty(substr) == false) && value.StartsWith(substr);
		}

		public static string
		_func_Substring( string value, IDependenceTarget target, int start, int length )
		{
			// Out-of-range arguments are clamped: a negative start becomes 0, a start at or past
			// the end gives "", and an overlong length returns the rest, e.g. "hello" with start 3
			// and length 10 gives "lo".
			if ( string.IsNullOrEmpty(value) )
				return "";
			if ( start < 0 )
				start = 0;
			if ( value.Length <= start )
				return "";
			if ( (start + length) >= value.Length )
				return value.Substring(start);
		return value.Substring(start, length);
		}

		public static string
		_func_ToLower( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.ToLower();
		return "";
		}

		public static string
		_func_ToUpper( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.ToUpper();
		return "";
		}

		public static string
		_func_Trim( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.Trim();
		return "";
		}

		public static string
		_func_TrimEnd( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.TrimEnd();
		return "";
		}

		public static string
		_func_TrimStart( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.TrimStart();
		return "";
		}

		public static int
		_func_Length( string value, IDependenceTarget target )
		{
			if ( string.IsNullOrEmpty(value) == false )
				return value.Length;
		return 0;
		}

		/// <summary>
		/// Levenshtein edit distance; null or empty input counts as length zero, so ("", "abc")
		/// gives 3.
		/// </summary>
		public static int
		_func_Distance( string value, IDependenceTarget target, string candidate )
		{
			if ( string.IsNullOrEmpty(value) )
			{
			    if ( string.IsNullOrEmpty(candidate) == false )
				    return candidate.Length;
				return 0;
			}
			if ( string.IsNullOrEmpty(candidate) )
				return value.Length;

		int sourceLen = value.Length;
		int targetLen = candidate.Length;
		// matrix[a, b] holds the distance between the first a characters of value and the first b
		// characters of candidate.
		int[,] matrix = new int[sourceLen + 1, targetLen + 1];

			if ( sourceLen == 0 )
				return targetLen;
			if ( targetLen == 0 )
				return sourceLen;

		int i = 0;
			// The first column and row hold the distance to an empty prefix, which equals the
			// prefix length.
			while ( i <= sourceLen )
				matrix[i, 0] = i++;

		int j = 0;
			while ( j <= targetLen )
				matrix[0, j] = j++;

			for ( int a = 1; a <= sourceLen; a ++ )
			{
				for ( int b = 1; b <= targetLen; b ++ )
				{
				int cost = (candidate[b - 1] == value[a - 1]) ? 0 : 1;
					// Takes the cheapest of deletion, insertion and substitution or match;
					// "kitten" against "sitting" ends at 3.
					matrix[a, b] = Math.Min(
									Math.Min(matrix[a - 1, b] + 1, matrix[a, b - 1] + 1),
									matrix[a - 1, b - 1] + cost
								);
				}
			}
		return matrix[sourceLen, targetLen];
		}


		#endregion


		#region logging stuff

		/// <summary>
		/// One logger per declaring type.
		/// </summary>
		private static readonly log4net.ILog Log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
