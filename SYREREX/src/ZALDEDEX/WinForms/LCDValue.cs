/*
 * Draws one float as seven-segment digits. DisplayText turns the value into the characters to
 * show. It tries a sign place plus fixed-point text from Fit, then a mantissa with an exponent,
 * and shows dashes when neither form fits. OnPaint gives each character except '.' an equal share
 * of the width and lights its segments from SegmentMap through DrawDigit. A decimal point becomes
 * a dot on the place before it, and the unit text is drawn at the right. Every property setter
 * calls Invalidate, so a change repaints the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ColorScheme = SYREREX.ColorScheme;
using Exponent = SYREREX.Exponent;

namespace ZALDEDEX.WinForms
{
    /// <summary>
    /// Seven segment display of one value with sign, fixed or floating decimal point, optional
    /// exponent and a unit.
    /// </summary>
    public class LCDValue : UserControl
    {
        private float m_Value;
        private ColorScheme m_ColorScheme = ColorScheme.Red;
        private int m_Digits = 6;
        /// <summary>
        /// A negative value lets Fit choose the number of decimals.
        /// </summary>
        private int m_FixedDecimal = -1;
        private Units m_Unit = Units.None;
        private Exponent m_ShowExponent = Exponent.None;
        private SignDrawing m_ShowSign = SignDrawing.Negative;

        /// <summary>
        /// Has an entry for every Units member, so UnitText reads it without a check.
        /// </summary>
        private static readonly Dictionary<Units, string> UnitTexts = new Dictionary<Units, string>
        {
            { Units.None, "" }, { Units.lx, "lx" }, { Units.cd, "cd" }, { Units.cdm2, "cd/m²" }, { Units.lm, "lm" },
            { Units.W, "W" }, { Units.V, "V" }, { Units.A, "A" }, { Units.degC, "°C" }, { Units.deg, "°" }, { Units.percent, "%" }
        };

        public LCDValue()
        {
            // Painting is done only in OnPaint and is double buffered. ResizeRedraw repaints the
            // whole control on a resize, because the digit widths depend on Width.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public float Value { get { return m_Value; } set { m_Value = value; Invalidate(); } }
        public ColorScheme ColorScheme { get { return m_ColorScheme; } set { m_ColorScheme = value; Invalidate(); } }
        /// <summary>number of digit places (without sign, decimal point and unit)</summary>
        public int Digits { get { return m_Digits; } set { m_Digits = Math.Max(1, value); Invalidate(); } }
        /// <summary>number of decimals; negative: as many as fit</summary>
        public int FixedDecimal { get { return m_FixedDecimal; } set { m_FixedDecimal = value; Invalidate(); } }
        public Units Unit { get { return m_Unit; } set { m_Unit = value; Invalidate(); } }
        /// <summary>exponent places used when the value does not fit the digits</summary>
        public Exponent ShowExponent { get { return m_ShowExponent; } set { m_ShowExponent = value; Invalidate(); } }
        public SignDrawing ShowSign { get { return m_ShowSign; } set { m_ShowSign = value; Invalidate(); } }

        public string UnitText => UnitTexts[m_Unit];

        /// <summary>
        /// The characters the display shows: sign, digits with decimal point, 'E' and exponent.
        /// A value that fits in no form shows dashes on every digit place.
        /// </summary>
        public string DisplayText
        {
            get
            {
                double v = m_Value;
                // With SignDrawing.None the sign string is empty, so no place is kept for a sign.
                string sign = m_ShowSign == SignDrawing.Always ? (v < 0 ? "-" : "+")
                            : m_ShowSign == SignDrawing.Negative ? (v < 0 ? "-" : " ") : "";
                // NaN or infinity shows dashes. With Digits 6 and a negative sign setting this
                // gives " ------".
                if (double.IsNaN(v) || double.IsInfinity(v)) return sign + new string('-', m_Digits);
                double a = Math.Abs(v);
                string s = Fit(a, m_Digits);
                if (s != null) return sign + s;

                // The low four bits of ShowExponent give the number of exponent places. The bit
                // worth 16 asks for a signed exponent.
                int expDigits = (int)m_ShowExponent & 15;
                bool expSign = ((int)m_ShowExponent & 16) != 0;
                // The exponent form is only tried when places are left over for the mantissa.
                if (expDigits > 0 && m_Digits > expDigits)
                {
                    int e = (int)Math.Floor(Math.Log10(a));
                    // Example with Digits 6, 2 exponent places, a signed exponent and the value
                    // 1234567. Fit fails because the value needs 7 integer places. Then e is 6,
                    // the mantissa is fitted to 4 places as "1.235", and the text becomes "
                    // 1.235E+06".
                    double mant = a / Math.Pow(10, e);
                    string ms = Fit(mant, m_Digits - expDigits);
                    // Rounding can push the mantissa up to 10. For example, 9.9996 fitted to 4
                    // places gives "10.00", so e is raised by one and 0.99996 is fitted again as
                    // "1.000".
                    if (ms != null && ms.StartsWith("10")) { e++; ms = Fit(a / Math.Pow(10, e), m_Digits - expDigits); }
                    string es = Math.Abs(e).ToString(CultureInfo.InvariantCulture);
                    // The exponent must fit its places, and a negative exponent also needs the
                    // signed form. Otherwise the code falls through to dashes.
                    if (ms != null && es.Length <= expDigits && (e >= 0 || expSign))
                        return sign + ms + "E" + (expSign ? (e < 0 ? "-" : "+") : "") + es.PadLeft(expDigits, '0');
                }
                return sign + new string('-', m_Digits);
            }
        }

        /// <summary>
        /// a as fixed point text with at most digits digit places, or null if it does not fit.
        /// </summary>
        private string Fit(double a, int digits)
        {
            if (m_FixedDecimal >= 0)
            {
                // With FixedDecimal 2 and 4 digits, 123.456 formats as "123.46". That is 5 digits
                // without the point, so Fit returns null.
                string s = a.ToString("F" + m_FixedDecimal, CultureInfo.InvariantCulture);
                return s.Replace(".", "").Length <= digits ? s : null;
            }
            // A value below 1 still needs one place for the leading 0.
            int intDigits = a < 1 ? 1 : (int)Math.Floor(Math.Log10(a)) + 1;
            // Starts with the most decimals and drops one at a time, because rounding can add an
            // integer digit. With 3 digits, 99.96 gives "100.0", which is too long, and then
            // "100".
            for (int dec = digits - intDigits; dec >= 0; dec--)
            {
                string s = a.ToString("F" + dec, CultureInfo.InvariantCulture);
                if (s.Replace(".", "").Length <= digits) return s;
            }
            return null;
        }

        /// <summary>
        /// The off colour is used for unlit segments. In the default case it equals the background,
        /// so unlit segments cannot be seen.
        /// </summary>
        private void GetColors(out Color background, out Color on, out Color off)
        {
            switch (m_ColorScheme)
            {
                case ColorScheme.Red: background = Color.Black; on = Color.Red; off = Color.FromArgb(48, 0, 0); break;
                case ColorScheme.Green: background = Color.Black; on = Color.Lime; off = Color.FromArgb(0, 48, 0); break;
                case ColorScheme.Amber: background = Color.Black; on = Color.Orange; off = Color.FromArgb(56, 36, 0); break;
                case ColorScheme.Grey: background = Color.FromArgb(190, 196, 180); on = Color.FromArgb(30, 30, 30); off = Color.FromArgb(176, 182, 166); break;
                default: background = BackColor; on = ForeColor; off = BackColor; break;
            }
        }

        // segments a..g as bits 0..6
        private static readonly Dictionary<char, int> SegmentMap = new Dictionary<char, int>
        {
            { '0', 0x3F }, { '1', 0x06 }, { '2', 0x5B }, { '3', 0x4F }, { '4', 0x66 }, { '5', 0x6D }, { '6', 0x7D },
            { '7', 0x07 }, { '8', 0x7F }, { '9', 0x6F }, { '-', 0x40 }, { '+', 0x40 }, { 'E', 0x79 }, { ' ', 0x00 }
        };

        protected override void OnPaint(PaintEventArgs e)
        {
            GetColors(out Color background, out Color on, out Color off);
            Graphics g = e.Graphics;
            g.Clear(background);
            string text = DisplayText;
            string unit = UnitText;

            int places = 0;
            // Points are not counted, because each one is drawn inside the place before it.
            foreach (char c in text) if (c != '.') places++;
            float unitWidth = unit.Length > 0 ? Height * 0.6f : 0;
            // Example: Width 200, Height 40, unit "lx" and 9 places. The unit takes 24, so each
            // place is (200-24-4)/9, about 19.1 wide, and the segment thickness is min(19.1,
            // 32)/8, about 2.4.
            float w = Math.Max(1, (Width - unitWidth - 4) / Math.Max(1, places));
            float h = Height - 8;
            float thick = Math.Max(1, Math.Min(w, h) / 8);
            float x = 2;
            using (var onBrush = new SolidBrush(on))
            using (var offBrush = new SolidBrush(off))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == '.') continue;
                    // A character missing from the map is drawn with every segment off.
                    int bits = SegmentMap.ContainsKey(c) ? SegmentMap[c] : 0;
                    DrawDigit(g, x + w * 0.1f, 4, w * 0.8f, h, thick, bits, onBrush, offBrush);
                    // '+' uses the middle segment from the map and adds a vertical bar across it.
                    if (c == '+') g.FillRectangle(onBrush, x + w * 0.5f - thick / 2, 4 + h * 0.3f, thick, h * 0.4f);
                    if (i + 1 < text.Length && text[i + 1] == '.')
                        g.FillRectangle(onBrush, x + w - thick * 1.2f, 4 + h - thick, thick, thick);
                    x += w;
                }
                // The unit is drawn after the last place and lined up with the bottom edge. Its
                // font is at least 6 pixels.
                if (unit.Length > 0)
                    using (var font = new Font(Font.FontFamily, Math.Max(6, Height * 0.25f), GraphicsUnit.Pixel))
                        g.DrawString(unit, font, onBrush, x + 2, Height - font.Height - 4);
            }
        }

        /// <summary>
        /// Builds the rectangles of segments a to g within the place. Bit i of bits lights seg[i].
        /// </summary>
        private static void DrawDigit(Graphics g, float x, float y, float w, float h, float t, int bits, Brush on, Brush off)
        {
            float hh = h / 2;
            RectangleF[] seg =
            {
                new RectangleF(x + t, y, w - 2 * t, t),                 // a
                new RectangleF(x + w - t, y + t, t, hh - t),            // b
                new RectangleF(x + w - t, y + hh, t, hh - t),           // c
                new RectangleF(x + t, y + h - t, w - 2 * t, t),         // d
                new RectangleF(x, y + hh, t, hh - t),                   // e
                new RectangleF(x, y + t, t, hh - t),                    // f
                new RectangleF(x + t, y + hh - t / 2, w - 2 * t, t),    // g
            };
            // Unlit segments are painted with the off brush, so the outline of the whole digit
            // stays visible.
            for (int i = 0; i < 7; i++)
                g.FillRectangle((bits & (1 << i)) != 0 ? on : off, seg[i]);
        }
    }
}
