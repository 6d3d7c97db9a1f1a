/*
 * Reads the goniometer unit over GPIB by triggering it and reading up to 128 characters. Data
 * validates the text against a fixed-width pattern and extracts a value and two angles. Connecting
 * takes one reading, so a unit that fails to answer makes the connection fail.
 */
using System;
using System.Text.RegularExpressions;

namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// ELVIFEN Goniometer unit.
	/// Provides the methods and properties to control the ELVIFEN Goniometer Unit.
	/// The Goniometer Unit is connected to a control computer via an GPIB interface.
	/// </summary>
	public class GoniometerUnit: Device<GoniometerUnit.Data, IGPIB>
	{
		public new class Data: ResponseData<string>
		{
            #region static/const

            // 1. "  [+-]345.678E-99,b,(bb,aa+aa,aa -(xx.xxE-xx,x,xx.xxE-xx,x)) 
			// 2. "  [+-]999.999E-88,x" - ERR/VAL/OR/OSE/OU/OH/X
            // 3. (option "  [+-]999.999E-88,x,[+-]888.888E-99,x)
			// 4. (option "  [+-]999.999E-88,x,[+-]888.888E-99,x)
			private static readonly Regex DataRE = new Regex(
				@"^  ([+-]\d\d\.\d\d\dE[+-]\d\d),(.)" + 
							 @",([+-]\d\d\d\.\d\d),([+-]\d\d\d\.\d\d)" + 
							 @"(,  ([+-]\d\d\.\d\d\dE[+-]\d\d),(.)," +
							@"  ([+-]\d\d\.\d\d\dE[+-]\d\d),(.))?");
			const string REph = @"  ([+-]\d\d\.\d\d\dE[+-]\d\d),(.)";
			const string RExy = @"([+-]\d\d\d\.\d\d)";
            #endregion
		    private float m_Value;
		    private float m_Angle1;
		    private float m_Angle2;


            public float Value => m_Value;

            public float Angle1 => m_Angle1;

            public float Angle2 => m_Angle2;

            public GonioStatus Status => throw new NotImplementedException("Status");

            /// <summary>
            /// For example, "  +12.345E-03,x,+123.45,-045.67" matches: group 1 is "+12.345E-03",
            /// and groups 3 and 4 are "+123.45" and "-045.67". Angles are rounded to two places. A
            /// mismatch throws DataFormatException, which DoMoveTo retries.
            /// </summary>
            public override void SetData(string @string)
			{
				Match match = DataRE.Match(@string);

				if (!match.Success)
					throw new DataFormatException("Goniometer does does not match expected format - [" + @string + "]");

				//--- data decoding ---
				string atString = "";

				// The raw text is stored before parsing, so the error message below can report its
				// length and contents.
				base.SetData(@string);
				
				try
				{
				    // atString records the field being parsed, so a FormatException names the
				    // field that failed.
				    atString = "Value";
				    m_Value = match.Groups[1].Value.Parse<float>();
				    atString = "Angle1";
				    m_Angle1 = (float) Math.Round(match.Groups[3].Value.Parse<float>(), 2);
				    atString = "Angle2";
				    m_Angle2 = (float) Math.Round(match.Groups[4].Value.Parse<float>(), 2);
				}
				catch (FormatException)
				{
					throw new DataFormatException(String.Format("Invalid Goniometer data at {0} - Length={1} [{2}]",
					atString, Data.Length, Data));
				}
			}

			public override string ToString()
			{
				// Drops the final character of the raw text.
				return Data.Substring(0, Data.Length-1);
			}
		}

		protected override void GetData(IGPIB adapter, Data data)
		{
			GPIB.Trigger(this);
			// The trigger must come before the read, so the reply holds a fresh sample.
			data.SetData(Read(128));
		}

		protected override void OnAfterConnect(IGPIB adapter)
		{
			base.OnAfterConnect(adapter);

			try
			{
				// A single reading serves as the presence check. Any failure is logged and
				// replaced by a generic IOException.
				GetDataGeneric();
			}
			catch (Exception e)
			{
				Log.Error(e.GetType().Name + ": " + e.Message);
				throw new IOException("No ´GoniometerUnit connected");
			}
		}
	}
}
