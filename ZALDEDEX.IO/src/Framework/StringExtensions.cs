using System;
using System.Globalization;
using System.Text;

namespace ZALDEDEX.IO {
	public static class StringExtensions {
		/// <summary>
		/// The string as a quoted C# literal, control chars escaped, e.g. "a\r\n" for a CR LF ending.
		/// </summary>
		public static string ToLiteral(this string s) {
			if (s == null) return "null";
			var sb = new StringBuilder("\"");
			foreach (var c in s) {
				switch (c) {
				case '\"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\0': sb.Append("\\0"); break;
				case '\a': sb.Append("\\a"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\v': sb.Append("\\v"); break;
				default:
					if (char.IsControl(c)) sb.AppendFormat("\\x{0:X2}", (int)c);
					else sb.Append(c);
					break;
				}
			}
			return sb.Append('"').ToString();
		}

		/// <summary>
		/// Removes every trailing occurrence of trim, e.g. "A??".TrimEnd("?") gives "A".
		/// </summary>
		public static string TrimEnd(this string s, string trim) {
			if (string.IsNullOrEmpty(trim)) return s;
			while (s.EndsWith(trim, StringComparison.Ordinal)) s = s.Substring(0, s.Length - trim.Length);
			return s;
		}

		/// <summary>
		/// Removes every leading occurrence of trim.
		/// </summary>
		public static string TrimStart(this string s, string trim) {
			if (string.IsNullOrEmpty(trim)) return s;
			while (s.StartsWith(trim, StringComparison.Ordinal)) s = s.Substring(trim.Length);
			return s;
		}

		/// <summary>
		/// Parses with the invariant culture (see <see cref="Util.ChangeType"/>).
		/// </summary>
		/// <exception cref="FormatException">The text doesn't fit T.</exception>
		public static T Parse<T>(this string s) {
			return (T)Util.ChangeType(s, typeof(T));
		}

		/// <summary>
		/// Formats with the invariant culture.
		/// </summary>
		public static string ToStringIC(this IFormattable value) {
			return value.ToString(null, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Drops the lower-case letters: "VOLTage:DC" gives the SCPI short form "VOLT:DC".
		/// </summary>
		public static string FilterLowerCase(this string s) {
			var sb = new StringBuilder();
			foreach (var c in s) {
				if (!char.IsLower(c)) sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
