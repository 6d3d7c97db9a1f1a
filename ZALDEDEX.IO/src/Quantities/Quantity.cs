using System;
using System.Globalization;

namespace ZALDEDEX.Quantities {
	/// <summary>
	/// A measured value in the unit of its kind (see <see cref="Symbol"/>).
	/// </summary>
	public class Quantity {
		public double Value { get; set; }

		/// <summary>
		/// Unit symbol of the kind of quantity; empty for a plain quantity.
		/// </summary>
		public virtual string Symbol => string.Empty;

		public static explicit operator double(Quantity quantity) => quantity.Value;

		public override string ToString() => (Value.ToString(CultureInfo.InvariantCulture) + " " + Symbol).Trim();

		/// <summary>
		/// Parses "12.5" or "12.5 °C" (invariant culture; the unit symbol, if given, must be the kind's).
		/// </summary>
		/// <exception cref="FormatException">Not a number, or a different unit.</exception>
		protected static T Parse<T>(string text) where T : Quantity, new() {
			var q = new T();
			var s = (text ?? throw new ArgumentNullException(nameof(text))).Trim();
			if (q.Symbol.Length > 0 && s.EndsWith(q.Symbol, StringComparison.Ordinal)) {
				s = s.Substring(0, s.Length - q.Symbol.Length).Trim();
			}
			q.Value = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
			return q;
		}
	}
}
