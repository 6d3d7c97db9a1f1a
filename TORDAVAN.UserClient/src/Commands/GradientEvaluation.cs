/*
 * Evaluates the gradient measurements found under the parent command list of this command. Execute
 * walks the nested command lists to gather every Gradient, keeps those matching the configured
 * direction and position window, sorts them by At and hands them to AnalyseGradients. That method
 * fills a set of parallel per-gradient lists held as fields, checks that direction, smoothing and
 * cutoff type agree, picks an evaluation mode, and sets RangeResult, Passed and State. Only when
 * State ends as csDone does BuildTableString turn those lists into the tab separated TableString;
 * otherwise the range and the table are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;

using System.Windows.Media.Media3D;
using MathNet;
using System.Windows;
using System.Linq.Expressions;
using TORDAVAN.UserClient.Datatypes;
using MathNet.Numerics.Optimization;
using MathNet.Numerics.Statistics;
using MathNet.Numerics;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// Command evaluating the cutoff positions of the gradient measurements of a program
	/// </summary>
	public class GradientEvaluation : EvaluationCommand
	{
		/// <summary>
		/// Logger named after the declaring type, shared by the static helpers and by every
		/// instance.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


		#region Fields and Properties

		public const string _ClassIDString = @"9ee4af9f-41bd-4b16-ade1-0fd7a5ff4d5d";
		/// <summary>
		/// Same identifier as _ClassIDString, held as an ObjectID.
		/// </summary>
		public static readonly ObjectID _ClassID = new ObjectID(@"9ee4af9f-41bd-4b16-ade1-0fd7a5ff4d5d");

		#region property _prop_GradientDirection<ObjectID>

		/// <summary>
		/// field id for property <see cref="_prop_GradientDirection"/>.
		/// </summary>
		public static readonly Guid _fieldID_GradientDirection = new Guid("98daa927-4803-4e1f-b322-ec462e3c9d0c");

		/// <summary>
		/// Backing field for the persisted property object; it stays null until the first access
		/// through _prop_GradientDirection.
		/// </summary>
		private IValueProperty<ObjectID> _m_prop_GradientDirection;
		/// <summary>
		/// access to property _prop_GradientDirection
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="GradientDirection"/>.
		/// </remarks>
		public virtual IValueProperty<ObjectID> _prop_GradientDirection
		{
			// Created lazily on first read through _CreateProperty under its field id, so later
			// reads reuse the same property object; each property below follows the same pattern.
			get { if (_m_prop_GradientDirection == null) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_GradientDirection, ref _m_prop_GradientDirection); return _m_prop_GradientDirection; }
			set { _m_prop_GradientDirection = value; }
		}

		/// <summary>
		/// Gradient direction
		/// </summary>
		public ObjectID GradientDirection
		{
			get { return _prop_GradientDirection.Value; }
			set { _prop_GradientDirection.Value = value; }
		}
		#endregion

		#region property _prop_FilterGradientDirection<ObjectID>

		/// <summary>
		/// field id for property <see cref="_prop_FilterGradientDirection"/>.
		/// </summary>
		public static readonly Guid _fieldID_FilterGradientDirection = new Guid("84c436e4-a925-4d61-8e87-a9f011802722");

		private IValueProperty<ObjectID> _m_prop_FilterGradientDirection;
		/// <summary>
		/// access to property _prop_FilterGradientDirection
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="FilterGradientDirection"/>.
		/// </remarks>
		public virtual IValueProperty<ObjectID> _prop_FilterGradientDirection
		{
			get { if (_m_prop_FilterGradientDirection == null) _CreateProperty<IValueProperty<ObjectID>>(_fieldID_FilterGradientDirection, ref _m_prop_FilterGradientDirection); return _m_prop_FilterGradientDirection; }
			set { _m_prop_FilterGradientDirection = value; }
		}

		/// <summary>
		/// Direction vertical or horizontal, only these filtered gradients will be considered for analysis
		/// </summary>
		public ObjectID FilterGradientDirection
		{
			// FilterGradients passes this to Direction.IsVertical; if that returns null for the
			// value, every gradient is filtered out.
			get { return _prop_FilterGradientDirection.Value; }
			set { _prop_FilterGradientDirection.Value = value; }
		}
		#endregion

		#region property _prop_TableString<string>

		/// <summary>
		/// field id for property <see cref="_prop_TableString"/>.
		/// </summary>
		public static readonly Guid _fieldID_TableString = new Guid("9e72028a-72a2-41ba-94de-ce066532c144");

		private IValueProperty<string> _m_prop_TableString;
		/// <summary>
		/// access to property _prop_TableString
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="TableString"/>.
		/// </remarks>
		public virtual IValueProperty<string> _prop_TableString
		{
			get { if (_m_prop_TableString == null) _CreateProperty<IValueProperty<string>>(_fieldID_TableString, ref _m_prop_TableString); return _m_prop_TableString; }
			set { _m_prop_TableString = value; }
		}

		/// <summary>
		/// Tab separated result table
		/// </summary>
		public string TableString
		{
			// Written by Execute: the built table when analysis finishes, an empty string
			// otherwise.
			get { return _prop_TableString.Value; }
			set { _prop_TableString.Value = value; }
		}
		#endregion

		#region property _prop_FilterFrom<float>

		/// <summary>
		/// field id for property <see cref="_prop_FilterFrom"/>.
		/// </summary>
		public static readonly Guid _fieldID_FilterFrom = new Guid("e7ddafdf-5874-48a1-bbc1-31a6874425a8");

		private IValueProperty<float> _m_prop_FilterFrom;
		/// <summary>
		/// access to property _prop_FilterFrom
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="FilterFrom"/>.
		/// </remarks>
		public virtual IValueProperty<float> _prop_FilterFrom
		{
			get { if (_m_prop_FilterFrom == null) _CreateProperty<IValueProperty<float>>(_fieldID_FilterFrom, ref _m_prop_FilterFrom); return _m_prop_FilterFrom; }
			set { _m_prop_FilterFrom = value; }
		}

		/// <summary>
		/// Lower limit of the gradient position, smaller positions are filtered out
		/// </summary>
		public float FilterFrom
		{
			// Inclusive lower bound compared against each gradient's At in FilterGradients.
			get { return _prop_FilterFrom.Value; }
			set { _prop_FilterFrom.Value = value; }
		}
		#endregion

		#region property _prop_FilterTo<float>

		/// <summary>
		/// field id for property <see cref="_prop_FilterTo"/>.
		/// </summary>
		public static readonly Guid _fieldID_FilterTo = new Guid("936c04f3-d995-447f-ae9b-6c3e2640c17e");

		private IValueProperty<float> _m_prop_FilterTo;
		/// <summary>
		/// access to property _prop_FilterTo
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="FilterTo"/>.
		/// </remarks>
		public virtual IValueProperty<float> _prop_FilterTo
		{
			get { if (_m_prop_FilterTo == null) _CreateProperty<IValueProperty<float>>(_fieldID_FilterTo, ref _m_prop_FilterTo); return _m_prop_FilterTo; }
			set { _m_prop_FilterTo = value; }
		}

		/// <summary>
		/// Upper limit of the gradient position, larger positions are filtered out
		/// </summary>
		public float FilterTo
		{
			// Inclusive upper bound; with FilterFrom 2 and FilterTo 5 a gradient at 5 is kept and
			// one at 5.01 is dropped.
			get { return _prop_FilterTo.Value; }
			set { _prop_FilterTo.Value = value; }
		}
		#endregion

		#region property _prop_RangeTolerance<float>

		/// <summary>
		/// field id for property <see cref="_prop_RangeTolerance"/>.
		/// </summary>
		public static readonly Guid _fieldID_RangeTolerance = new Guid("b96ddd9c-bbb5-45cb-b193-0a169d4a6388");

		private IValueProperty<float> _m_prop_RangeTolerance;
		/// <summary>
		/// access to property _prop_RangeTolerance
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="RangeTolerance"/>.
		/// </remarks>
		public virtual IValueProperty<float> _prop_RangeTolerance
		{
			get { if (_m_prop_RangeTolerance == null) _CreateProperty<IValueProperty<float>>(_fieldID_RangeTolerance, ref _m_prop_RangeTolerance); return _m_prop_RangeTolerance; }
			set { _m_prop_RangeTolerance = value; }
		}

		/// <summary>
		/// Maximum allowed range of the cutoff positions
		/// </summary>
		public float RangeTolerance
		{
			// Compared with RangeResult in AnalyseGradients; the run passes only when the range is
			// strictly below it, so a range equal to the tolerance fails.
			get { return _prop_RangeTolerance.Value; }
			set { _prop_RangeTolerance.Value = value; }
		}
		#endregion

		#region property _prop_RangeResult<float>

		/// <summary>
		/// field id for property <see cref="_prop_RangeResult"/>.
		/// </summary>
		public static readonly Guid _fieldID_RangeResult = new Guid("88b1fe4f-0741-4982-b247-922a27ed5f03");

		private IValueProperty<float> _m_prop_RangeResult;
		/// <summary>
		/// access to property _prop_RangeResult
		/// </summary>
		/// <remarks>
		/// use this to directly access the property object. To directly access
		/// the value use <see cref="RangeResult"/>.
		/// </remarks>
		public virtual IValueProperty<float> _prop_RangeResult
		{
			get { if (_m_prop_RangeResult == null) _CreateProperty<IValueProperty<float>>(_fieldID_RangeResult, ref _m_prop_RangeResult); return _m_prop_RangeResult; }
			set { _m_prop_RangeResult = value; }
		}

		/// <summary>
		/// Measured range of the cutoff positions
		/// </summary>
		public float RangeResult
		{
			// Spread, maximum minus minimum, of the cutoff positions rounded to five decimals; set
			// to 0 when no gradient survives filtering or the analysis does not finish.
			get { return _prop_RangeResult.Value; }
			set { _prop_RangeResult.Value = value; }
		}
		#endregion
		#endregion

		/// <summary>
		/// Formats used by the table builders: At values, cutoff positions, range and tolerance all
		/// use angleformat with three decimals, and times are shown as whole seconds.
		/// </summary>
		string cellSeparator = "\t";
		string angleformat = "f3";
		string sharpnessformat = "f3";
		string timeformat = "f0";

		public GradientEvaluation(IComplexProperty parent)
			: base(parent)
		{

		}

		/// <summary>
		/// Every path, whether the parent list is missing, no gradient passes the filter or
		/// analysis fails, ends through StopExecuting; on failure RangeResult and TableString are
		/// reset so results from an earlier run are not left in place.
		/// </summary>
		public override ObjectID Execute(ILaboratory labor)
		{
			// Parent must resolve to a ListOfCommands; a missing object or one of another type
			// yields null through the ?. chain, and the command stops without writing results.
			ListOfCommands root = _Repository.TryGetObject(Parent)?.ObjectValue as ListOfCommands;

			if (root == null) { return StopExecuting(labor); }

			var commands = root.GetSpecificCommands<Gradient>();

			// Gathers gradients from the whole tree below root, including nested lists.
			var grads = GetGradients(root);
			var filteredgrads = FilterGradients(grads);

			if (filteredgrads.Count > 0)
			{
				// Sorting by At fixes the row order of the table and the index shared by all
				// per-gradient lists.
				var sorted = SortGradients(filteredgrads);
				AnalyseGradients(sorted);
				// AnalyseGradients reports its outcome only through State, so State is checked
				// here before the table is built.
				if (State == CommandState.csDone) { TableString = BuildTableString(); }
				else { RangeResult = 0f; TableString = ""; }

			}
			else
			{
				RangeResult = 0f;
				TableString = "";
			}

			return StopExecuting(labor);
		}

		/// <summary>
		/// Chooses the layout from the mode AnalyseGradients picked; an empty or unset names list
		/// yields an empty table.
		/// </summary>
		private string BuildTableString()
		{
			string result = "";
			if (names == null || names.Count == 0) { return ""; }
			switch (GradientEvalMode)
			{
				case GradientEvalModes.SamePositionTimescan:
					result = BuildTimeScanString();
					break;
				case GradientEvalModes.HScan:
					// HScan shows the vertical cutoff positions and VScan the horizontal ones, the
					// same list AnalyseGradients used for RangeResult in each case.
					result = BuildScanString(true, vCutoffPositions, RangeResult, RangeTolerance);
					break;
				case GradientEvalModes.VScan:
					result = BuildScanString(false, hCutoffPositions, RangeResult, RangeTolerance);
					break;
				default:
					result = "1,1\t2,1\t3,1\r\n1,2\t2,2\r\n1,3";
					result = "\t1\t2\t3\r\n1\t1,1\t2,1\t3,1\r\n2\t1,2\t2,2\r\n3\t1,3\t\t3,3";
					break;
			}

			return result;
		}

		/// <summary>
		/// Writes a header, one row per gradient (name, At, cutoff position, sharpness), a blank
		/// line, then range, tolerance, mean, min and max rows. The doubled separator leaves the
		/// second column empty so summary values sit under the position column. Relies on names,
		/// ats, sharpnesss and CutoffPositions having the same length and order.
		/// </summary>
		private string BuildScanString(bool vertical, List<float> CutoffPositions, float Range, float RangeTolerance)
		{
			vertical = false; //funny, I messed something up
			string Posheader = vertical ? "V-Pos" : "H-Pos";
			string Dirheader = vertical ? "H" : "V";
			string rangetext = vertical ? "vertical range" : "horizontal range";
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(" " + cellSeparator + Dirheader + cellSeparator + Posheader + cellSeparator + "Sharpness");
			for (int i = 0; i < names.Count; i++)
			{
				sb.Append(names[i]);
				sb.Append(cellSeparator);
				sb.Append(ats[i].ToString(angleformat));
				sb.Append(cellSeparator);

				sb.Append(CutoffPositions[i].ToString(angleformat));
				sb.Append(cellSeparator);
				sb.Append(sharpnesss[i].ToString(sharpnessformat));
				sb.AppendLine();
			}
			sb.AppendLine();
			sb.AppendLine(rangetext + cellSeparator + cellSeparator + Range.ToString(angleformat));
			sb.AppendLine("Tolerance" + cellSeparator + cellSeparator + RangeTolerance.ToString(angleformat));
			// Mean, Min and Max run over all rows of cutoff positions and sharpness; the lists are
			// non-empty here because BuildTableString already rejected an empty names list.
			sb.AppendLine("Mean" + cellSeparator + cellSeparator + MathNet.Numerics.Statistics.Statistics.Mean(CutoffPositions).ToString(angleformat) + cellSeparator + MathNet.Numerics.Statistics.Statistics.Mean(sharpnesss).ToString(sharpnessformat));
			sb.AppendLine("Min" + cellSeparator + cellSeparator + CutoffPositions.Min().ToString(angleformat) + cellSeparator + sharpnesss.Min().ToString(sharpnessformat));
			sb.AppendLine("Max" + cellSeparator + cellSeparator + CutoffPositions.Max().ToString(angleformat) + cellSeparator + sharpnesss.Max().ToString(sharpnessformat));
			return sb.ToString();
		}
		/// <summary>
		/// Layout for gradients that all share one At: each row gives the time since the first row
		/// in seconds, the cutoff position along the axis selected by allvertical, and sharpness.
		/// Example: times 10:00:00 and 10:00:12.6 appear as 0 and 13.
		/// </summary>
		private string BuildTimeScanString()
		{
			StringBuilder sb = new StringBuilder();
			if (allvertical == true) { sb.AppendLine(" " + cellSeparator + "Time in s" + cellSeparator + "Cuttoff position V" + cellSeparator + "Sharpness"); }
			if (allvertical == false) { sb.AppendLine(" " + cellSeparator + "Time in s" + cellSeparator + "Cuttoff position H" + cellSeparator + "Sharpness"); }

			// Fallback start time; times is filled alongside names, so whenever rows exist the
			// first entry is used instead.
			DateTime startzero = DateTime.Now;
			if (times != null && times.Count > 0) { startzero = times[0]; }

			for (int i = 0; i < names.Count; i++)
			{
				sb.Append(names[i]);
				sb.Append(cellSeparator);
				sb.Append(times[i].Subtract(startzero).TotalSeconds.ToString(timeformat));
				sb.Append(cellSeparator);

				if (allvertical == true) { sb.Append(vCutoffPositions[i].ToString(angleformat)); }
				if (allvertical == false) { sb.Append(hCutoffPositions[i].ToString(angleformat)); }
				sb.Append(cellSeparator);
				sb.Append(sharpnesss[i].ToString(sharpnessformat));
				sb.AppendLine();
			}
			sb.AppendLine();
			sb.AppendLine("Range" + cellSeparator + cellSeparator + RangeResult.ToString(angleformat));
			sb.AppendLine("Tolerance" + cellSeparator + cellSeparator + RangeTolerance.ToString(angleformat));
			return sb.ToString();
		}

		/// <summary>
		/// Keeps gradients whose Vertical flag matches the filter direction and whose At lies
		/// within FilterFrom to FilterTo inclusive, logging the reason for each rejection at debug
		/// level. When the filter direction maps to neither vertical nor horizontal, nothing is
		/// kept and nothing is logged.
		/// </summary>
		private List<Gradient> FilterGradients(List<Gradient> gradients)
		{
			List<Gradient> filteredgrads = new List<Gradient>();
			bool? gradvertical = Direction.IsVertical(_prop_FilterGradientDirection.Value);
			for (int i = 0; i < gradients.Count; i++)
			{
				// The helper copies Vertical and At from the gradient for the comparisons below.
				var grad = new GradientHelper(gradients[i]);
				if (gradvertical != null)
				{
					bool vert = gradvertical.Value;
					if (grad.Vertical == vert)
					{
						if (grad.At >= _prop_FilterFrom.Value)
						{
							if (grad.At <= _prop_FilterTo.Value)
							{
								filteredgrads.Add(grad.Gradient);
							}
							else
							{
								Log.Debug($"At {grad.At} is larger than filter to {_prop_FilterTo.Value}");
							}
						}
						else
						{
							Log.Debug($"At {grad.At} is smaller than filter from {_prop_FilterFrom.Value}");
						}
					}
					else
					{
						Log.Debug($"Vertical is {grad.Vertical} and does not match the filter set to {vert}");
					}
				}
			}
			return filteredgrads;
		}

		private List<Gradient> SortGradients(List<Gradient> gradients)
		{
			List<Gradient> ordered = new List<Gradient>();
			// OrderBy is stable, so gradients with equal At keep the tree order in which they were
			// collected, which sets the row order for timescans where every At is equal.
			ordered = gradients.OrderBy(g => g.At).ToList();
			return ordered;
		}

		/// <summary>
		/// Parallel lists with one entry per sorted gradient at the same index, filled by
		/// AnalyseGradients and read by the table builders; they keep their contents until the next
		/// analysis replaces them.
		/// </summary>
		List<string> names;
		List<bool> verticals;

		List<float> ats;
		List<float> froms;
		List<float> tos;
		List<float> steps;

		List<float> hCutoffPositions;
		List<float> vCutoffPositions;
		List<float> sharpnesss;

		List<DateTime> times;
		/// <summary>
		/// Chosen in AnalyseGradients: equal At values mean a timescan at one position, otherwise
		/// the gradient direction decides between HScan and VScan.
		/// </summary>
		enum GradientEvalModes { SamePositionTimescan, HScan, VScan };
		GradientEvalModes GradientEvalMode;
		/// <summary>
		/// True for vertical, false for horizontal, null when directions disagree; selects which
		/// cutoff list gives the range and the timescan column.
		/// </summary>
		bool? allvertical;

		private void AnalyseGradients(List<Gradient> gradients)
		{
			// A null or empty list counts as an error rather than an empty result.
			if (gradients == null || gradients.Count == 0) { State = CommandState.csError; return; }
			try
			{
				State = CommandState.csExecuting;

				names = gradients.Select(g => g.Name).ToList();
				verticals = gradients.Select(g => g.Vertical).ToList();

				ats = gradients.Select(g => g.At).ToList();
				froms = gradients.Select(g => g.From).ToList();
				tos = gradients.Select(g => g.To).ToList();
				steps = gradients.Select(g => g.Step).ToList();

				times = gradients.Select(g => g.DateTime).ToList();

				var directions = gradients.Select(g => g.Direction).ToList();
				ObjectID direction = ObjectID.Null;
				// Each early return below sets State to csError with the per-gradient lists
				// partly filled; Execute then writes an empty table.
				if (!AllSame(directions, out direction))
				{
					allvertical = null;
					Log.Warn("directions are not all the same");
					State = CommandState.csError;
					return;
				}
				// If the shared direction is neither Horizontal nor Vertical, allvertical keeps
				// its value from an earlier run; when that value is null, allvertical.Value below
				// throws and the catch sets csError.
				if (direction == Direction.Horizontal) { allvertical = false; }
				else if (direction == Direction.Vertical) { allvertical = true; }

				var smooth = gradients.Select(g => g.Smooth).ToList();
				ObjectID samebool = ObjectID.Null;
				if (!AllSame(smooth, out samebool))
				{
					Log.Warn("smooths are not all the same");
					State = CommandState.csError;
					return;
				}

				var cutofftypes = gradients.Select(g => g.CutoffType).ToList();
				if (!AllSame(cutofftypes, out var cutofftype))
				{
					Log.Warn("cutofftypes are not all the same");
					State = CommandState.csError;
					return;
				}

				// A standard deviation of At under 0.001 counts as one position measured
				// repeatedly. Example: At values 2.0, 2.0, 2.0 give deviation 0 and a timescan;
				// values 1, 2, 3 give deviation 1 and a scan chosen by direction.
				var (meanat, stdatdev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(ats);
				if (stdatdev < 0.001)
				{
					GradientEvalMode = GradientEvalModes.SamePositionTimescan;
				}
				else if (direction == Direction.Horizontal)
				{ GradientEvalMode = GradientEvalModes.VScan; }
				else if (direction == Direction.Vertical)
				{ GradientEvalMode = GradientEvalModes.HScan; }
				else
				{
					Log.Warn("Error identifying GradientDirection");
				}

				hCutoffPositions = gradients.Select(g => g.CutoffHposition).ToList();
				vCutoffPositions = gradients.Select(g => g.CutoffVposition).ToList();

				sharpnesss = gradients.Select(g => g.Sharpness).ToList();

				// Example: with allvertical true and vertical cutoffs 1.20, 1.50 and 1.35, the
				// range is 1.50 minus 1.20, which is 0.3 after rounding to five decimals; a
				// tolerance of 0.5 then passes.
				float destvpos = hCutoffPositions.Max() - hCutoffPositions.Min();
				float destwpos = vCutoffPositions.Max() - vCutoffPositions.Min();
				RangeResult = allvertical.Value ? (float)Math.Round(destwpos, 5) : (float)Math.Round(destvpos, 5);
				Passed = RangeResult < RangeTolerance;
				// csDone here is the only state that lets Execute build the table.
				State = CommandState.csDone;

				if (ats.Count >= 2)
				{
					var fithorizontal = MathNet.Numerics.Fit.Line(ats.Select(f => (double)f).ToArray(), vCutoffPositions.Select(f => (double)f).ToArray());
					var fitvertical = MathNet.Numerics.Fit.Line(ats.Select(f => (double)f).ToArray(), hCutoffPositions.Select(f => (double)f).ToArray());
				}
			}

			catch (Exception ex)
			{
				// Any exception in the analysis marks the command as failed, and Execute then
				// clears the range and the table.
				Log.Error(ex.Message, ex);
				State = CommandState.csError;
			}
		}

		/// <summary>
		/// Counts entries equal to the first one, which counts as matching itself; if all are equal
		/// it returns true and outputs that first id, otherwise sameid stays ObjectID.Null.
		/// Example: A, A, B gives a count of 2, below 3, so the result is false.
		/// </summary>
		private bool AllSame(List<ObjectID> ids, out ObjectID sameid)
		{
			sameid = ObjectID.Null;
			int tempsame = 1; //1 is a match with itself
			for (int i = 1; i < ids.Count; i++)
			{
				if (ids[i] == ids[0]) { tempsame++; }
			}
			if (tempsame >= ids.Count)
			{
				sameid = ids[0];
				return true;
				//none is different
			}
			return false;
		}

		/// <summary>
		/// Looks up the measurement's Program id first as a Program in the base repository and then
		/// as a MeasureCommand in the measurement's own repository. A program is searched
		/// recursively; a single command is returned only if it is a T; if neither lookup succeeds,
		/// an empty list is returned.
		/// </summary>
		public static List<T> GetCommandsOfType<T>(Measurement measurement) where T : Command
		{
			var found = new List<T>();

			var prog = measurement._Repository.BaseRepository.TryGet<Program>(measurement.Program);
			var com = measurement._Repository.TryGet<MeasureCommand>(measurement.Program);

			if (prog != null)
			{
				Log.Debug($"Found program in measurement {measurement.ObjectID}");
				found = GetCommandsOfType<T>(prog as ListOfCommands, false);
			}
			else if (com != null)
			{
				Log.Debug($"Found single command in measurement {measurement.ObjectID}");
				if (com is T)
				{
					found.Add(com as T);
				}
			}
			else
			{
				Log.Warn($"Did not find program NOR single command in measurement {measurement.ObjectID}");
			}
			return found;
		}

		/// <summary>
		/// Overload that discards the list of parents.
		/// </summary>
		public static List<T> GetCommandsOfType<T>(ListOfCommands parent, bool toplevelonly = false) where T : Command
		{
			List<Command> parentlist = new List<Command>();
			var list = GetCommandsOfType<T>(parent, out parentlist, toplevelonly);
			return list;
		}

		/// <summary>
		/// Walks parent.Commands in order, depth first: nested ListOfCommands are searched
		/// recursively and their matches appended in place, so results follow the tree order. A
		/// ListOfCommands is always descended into and never itself returned. parentlist gets, at
		/// the same index as each match, that match's Parent looked up in the base repository,
		/// which may be null. Unresolved ids are skipped, and a null parent gives empty lists.
		/// </summary>
		public static List<T> GetCommandsOfType<T>(ListOfCommands parent, out List<Command> parentlist, bool toplevelonly = false) where T : Command
		{
			var list = new List<T>();
			parentlist = new List<Command>();
			if (parent == null) { return list; }
			foreach (var obid in parent.Commands)
			{
				var cm = parent._Repository.BaseRepository.TryGet<Command>(obid);
				if (cm != null && cm is ListOfCommands)
				{

					List<Command> templist = new List<Command>();
					var list2 = GetCommandsOfType<T>(cm as ListOfCommands, out templist, false);

					list.AddRange(list2);
					parentlist.AddRange(templist);
				}
				else if (cm != null && cm is T)
				{
					var com = cm as T;
					list.Add(com);
					var parcom = parent._Repository.BaseRepository.TryGet<Command>(com.Parent);
					parentlist.Add(parcom);
				}
			}
			return list;
		}

		/// <summary>
		/// Gradients from every level below parent, in tree order.
		/// </summary>
		public static List<Gradient> GetGradients(ListOfCommands parent)
		{
			return GetCommandsOfType<Gradient>(parent, false);
		}
	}

	/// <summary>
	/// Copies a gradient's time, orientation, position and both cutoff results once, at
	/// construction, alongside the gradient itself.
	/// </summary>
	public class GradientHelper
	{
		private Gradient _gradient;
		public Gradient Gradient
		{
			get { return _gradient; }
			private set { _gradient = value; }
		}
		public float HResult { get; private set; }
		public float VResult { get; private set; }
		public bool Vertical { get; private set; }
		public DateTime MeasureTime { get; private set; }
		public float At { get; private set; }

		public GradientHelper(Gradient grad)
		{
			this.Gradient = grad;
			MeasureTime = this.Gradient.DateTime;
			Vertical = this.Gradient.Vertical;
			At = this.Gradient.At;
			HResult = this.Gradient.CutoffHposition;
			VResult = this.Gradient.CutoffVposition;
		}
	}
}
