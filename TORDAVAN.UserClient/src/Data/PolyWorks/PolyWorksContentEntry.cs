/*
 * Holds one CSV data row as object name, control name and numeric value, and parses such rows.
 * FromLine splits a line with SplitOutsideQuotes, strips spaces and quotes from the first two
 * fields and parses the third as a number. The static splitter and field count are shared by every
 * parse and by PolyWorksCSV's first-line check.
 */
using System;
using System.Linq;
using System.Reflection;

namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksContentEntry
	{
		#region Static

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public static string ElementSplitter
		{
			get { return _elementSplitter; }
			set { _elementSplitter = value; }
		}
		private static string _elementSplitter = ",";

		/// <summary>
		/// Minimum field count for a row to be parsed; fields past the third are ignored.
		/// </summary>
		public static int ExpectedElementCount
		{
			get { return _expectedElementCount; }
			set { _expectedElementCount = value; }
		}
		private static int _expectedElementCount = 3;
		#endregion

		#region Properties
		private string _objectName;
		public string ObjectName
		{
			get { return _objectName; }
			set { _objectName = value; }
		}

		private string _control;
		public string Control
		{
			get { return _control; }
			set { _control = value; }
		}
		private double _measurementValue;
		public double MeasurementValue
		{
			get { return _measurementValue; }
			set { _measurementValue = value; }
		}
		#endregion Properties
		/// <summary>
		/// Example output: "Wheel Front Left" - X: 2534.1
		/// </summary>
		public override string ToString()
		{
			return $"\"{ObjectName}\" - {Control}: {MeasurementValue}";
		}

		public PolyWorksContentEntry()
		{ }

		public PolyWorksContentEntry(string objectName, string control, double value)
		{
			this.ObjectName = objectName;
			this.Control = control;
			this.MeasurementValue = value;
		}

		#region Methods

		/// <summary>
		/// creates a Content entry from a line
		/// the Structure of the csv file is shown below:
		/// *** Point Set Register Report
		/// *** Project File ...\5_0grad-(17-21).pwrk
		/// *** Export Date 11/13/2019 10:12:23 AM
		///
		///BEGIN
		///"KS_Fortlaufende_Datenbank_050° (+0,8)" , "Scheinwerfereinstellung" ,  -4.337300
		///"KS_Fortlaufende_Datenbank_050° (+0,8)" , "Scheinwerfereinstellung" ,  -1.088300
		///
		/// 
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		internal static PolyWorksContentEntry FromLine(string line)
		{
			PolyWorksContentEntry retval = null;
			try
			{
				Log.Debug($"PolyWorksContentEntry FromLine({line})");
				// Empty fields are kept and separators inside quotes are ignored, so positions stay
				// aligned with the three columns.
				var elements = SplitOutsideQuotes(line, PolyWorksContentEntry.ElementSplitter);
				if (elements.Length >= PolyWorksContentEntry.ExpectedElementCount)
				{
					// Rows whose first field contains Statistics return null, as do rows with too
					// few fields.
					if (!elements[0].Contains("Statistics"))
					{
						var i = 0;
						// Trim runs before Trim('"'), so spaces around the quotes are removed
						// while spaces inside them stay. Example: "Wheel Front Left" , "X" ,
						// 2534.1 yields Wheel Front Left, X and 2534.1.
						var objectname = elements[i++].Trim().Trim('"');
						var control = elements[i++].Trim().Trim('"');
						Log.Debug($"parsing elements[{i}]=" + elements[i]);
						// Parsed as decimal and then converted to double; any exception here is
						// caught below, and the row yields null.
						double value = (double)ELVIFEN.Tools.Data.Parsing.FindParse<decimal>(elements[i++]);
						retval = new PolyWorksContentEntry(objectname, control, value);
					}
				}
				else
				{
					Log.Info(string.Format("found {0} elements", elements.Length));
					for (int i = 0; i < elements.Length; i++)
					{
						Log.Info(string.Format("element[{0}] = {1}", i, elements[i]));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error in PolyWorksContentEntry FromLine" + ex.Message, ex);
			}
			return retval;
		}

		/// <summary>
		/// Each double quote toggles the quoted state and stays in its field. A trailing separator
		/// gives a trailing empty field, and an unclosed quote keeps the rest of the line in one
		/// field. A null or empty splitter returns the whole line. Example: "a,b",c gives "a,b" and
		/// c.
		/// </summary>
		private static string[] SplitOutsideQuotes(string line, string splitter)
		{
			var parts = new System.Collections.Generic.List<string>();
			var inQuotes = false;
			var start = 0;
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '"')
				{
					inQuotes = !inQuotes;
				}
				else if (!inQuotes && !string.IsNullOrEmpty(splitter) && string.CompareOrdinal(line, i, splitter, 0, splitter.Length) == 0)
				{
					parts.Add(line.Substring(start, i - start));
					start = i + splitter.Length;
					// Set one before the next field's start, so the loop's increment lands on it,
					// past a separator of any length.
					i = start - 1;
				}
			}
			// The text after the last separator is always added, so the result has at least one
			// element.
			parts.Add(line.Substring(start));
			return parts.ToArray();
		}
		#endregion Methods
	}
}
