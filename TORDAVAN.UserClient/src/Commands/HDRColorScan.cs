/*
 * Runs a high-dynamic-range colour scan on a goniometer. The same scan is repeated at range
 * indices counting up from the lowest, until a pass no longer reaches the device's maximum value
 * for its range. The kept passes are then merged point by point into one result. Each non-null
 * pass is gamut-corrected and packed into Data as it arrives, and the merged result finally
 * replaces it. The merged result is laid on the geometry of the first pass, corrected and packed
 * the same way, and the device is then set back to its default range.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.Colorimetry.ColorSpaces;

namespace TORDAVAN.UserClient.Commands
{
	public class HDRColorScan : ColorScan
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Must stay equal to the string passed to _ClassID below.
		/// </summary>
		public const string _ClassIDString = "b9c2af09-e1be-42fe-9222-59de5dcd530a";

		public static readonly ObjectID _ClassID = new ObjectID("b9c2af09-e1be-42fe-9222-59de5dcd530a");

		public HDRColorScan(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// Returns csError without starting the command when the laboratory is not a goniometer.
		/// Otherwise the result comes from StopExecuting, with m_ExecuteState set here to csDone on
		/// success or csError when no usable passes remain.
		/// </summary>
		public override ObjectID Execute(ILaboratory labor)
		{
			ILaborGoniometer laborGoniometer = labor as ILaborGoniometer;
			if (laborGoniometer == null)
			{
				return CommandState.csError;
			}

			int measureDeviceMinRange = -1;
			int measureDeviceMaxRange = -1;
			int defaultRange = -1;

			// The loop below visits every range index from min to max inclusive, and defaultRange
			// is restored once the merge finishes.
			if (!laborGoniometer.GetMeasureDeviceRanges(out defaultRange, out measureDeviceMinRange, out measureDeviceMaxRange))
			{
				Log.Warn($"Error getting ranges");
				return StopExecuting(laborGoniometer);
			}
			if (StartExecuting(laborGoniometer))
			{
				var vertical = Direction == Datatypes.Direction.Vertical;

				List<ColorScanData> measures = new List<ColorScanData>();
				List<double[][]> scanValues = new List<double[][]>();
				List<double> maxValues = new List<double>();

				// measure, begin at the lowest range
				for (int range = measureDeviceMinRange; range <= measureDeviceMaxRange; range++)
				{
					Log.Debug($"Setting range to {range}");
					laborGoniometer._Ranging(Datatypes.Range.getRange(range));

					ColorScanData colorScanData = null;

					Log.Debug($"Scanning @ range {range}");
					var resultData = laborGoniometer._MeasureScan(From, To, At, Step, vertical, Speed, true) as ResultData;
					if (resultData != null)
					{
						colorScanData = resultData.Data as ColorScanData;
					}
						
					if (colorScanData != null)
					{
						// Corrects the pass in place before it is stored, so measures and
						// scanValues below hold gamut-corrected values, and Data holds this pass
						// until a later one replaces it.
						this.Data = this.CorrectAndPackData(colorScanData, laborGoniometer.ColorUncertainty);
					}

					double[][] jaggedScanValues = this.GetJaggedScanValues(colorScanData);
					scanValues.Add(jaggedScanValues);
					measures.Add(colorScanData);

					// Recorded once per pass in the same order as measures, so maxValues[j]
					// belongs to pass j in the HDR merge.
					var maxValue = laborGoniometer.GetMeasureDeviceMaxValue(range);
					maxValues.Add(maxValue);

					//determine if to continue or not
					bool overDriveFound = false;
					if (colorScanData != null)
					{
						// A pass whose maximum reaches the device limit for its range counts as
						// overdriven and triggers another pass at the next index; a null pass
						// leaves this false and ends the loop. Example: min 0, max 3, pass 0
						// overdriven and pass 1 not gives two kept passes; if every pass
						// overdrives, the loop stops after index 3.
						overDriveFound = colorScanData.MaxValue >= laborGoniometer.GetMeasureDeviceMaxValue(range);
					}

					if (!overDriveFound)
					{
						Log.Debug("no overdrive detected, finishing HDR measurement");
						break;
					}

					Log.Debug("overdrive detected, continuing HDR measurement");
				}

				// compute hdr result
				// Only the last pass can be null, since a null scan ends the loop; drop it from all lists.
				if (measures.Count > 0 && measures[measures.Count - 1] == null)
				{
					int lastIndex = measures.Count - 1;
					measures.RemoveAt(lastIndex);
					scanValues.RemoveAt(lastIndex);
					maxValues.RemoveAt(lastIndex);
				}
				int length = 0;
				bool lengthsMatch = true;
				// The point count comes from the first pass. A mismatch in later passes is
				// logged and ends the command with an error.
				if (scanValues.Count > 0)
				{
					length = scanValues[0].Length;
					for (int k = 1; k < scanValues.Count; k++)
					{
						if (scanValues[k].Length != length)
						{
							Log.Error($"Lengths of scanvalues do not match!");
							lengthsMatch = false;
						}
					}
				}
				// Restores the default range here as well, since the reset at the end is skipped
				// on this path.
				if (scanValues.Count == 0 || !lengthsMatch)
				{
					Log.Error("No usable scan data for HDR result");
					laborGoniometer._Ranging(Datatypes.Range.getRange(defaultRange));
					m_ExecuteState = CommandState.csError;
					return StopExecuting(laborGoniometer);
				}
				Log.Debug("Computing HDR result");
				int scanCount = measures.Count;
				ResultColor[] colors = new ResultColor[length];
				// For each point index i, the colours of all passes at i are combined with the
				// per-pass maxima into one colour; indexing lines up because every kept pass has
				// the same point count.
				for (int i = 0; i < length; i++)
				{
					var colorResults = new ResultColor[scanCount];
					for (int j = 0; j < scanCount; j++)
					{
						var scanvalue = scanValues[j][i];
						colorResults[j] = measures[j].GetColor(i);
					}

					colors[i] = HDRColorPoint.ComputeHDRResult(colorResults, maxValues.ToArray(), false);
				}

				// fill the resulting structure
				ColorScanData hdrMeasurement = new ColorScanData(measures[0].From, measures[0].To, measures[0].At, measures[0].Step, measures[0].IsVertical,
					measures[0].Distance, measures[0].Unit, colors);                    
				// Replaces the last per-pass Data and also resets the min/max fields from the
				// merged result.
				this.Data = this.CorrectAndPackData(hdrMeasurement, laborGoniometer.ColorUncertainty);

				double[][] jaggedHDRscanvalues = this.GetJaggedScanValues(hdrMeasurement);
				scanValues.Add(jaggedHDRscanvalues);

				// reset to the default range
				laborGoniometer._Ranging(Datatypes.Range.getRange(defaultRange));

				m_ExecuteState = CommandState.csDone;
			}
			return StopExecuting(laborGoniometer);
		}

		/// <summary>
		/// when possible correct CIEX, CIEY, CIEZ for tristimulus values outside of the chromaticity gamut,
		/// then packs the ColorScanData into a BlobData and returns it.
		/// </summary>
		private BlobData CorrectAndPackData(ColorScanData scanData, float coloruncertainty)
		{
			BlobData binaryData = default(BlobData);

			bool updateData = false;
			// Channels 0, 1 and 2 at each point are read as X, Y and Z; points where the
			// correction returns a valid value are overwritten, the rest keep their measured
			// values.
			for (int i = 0; i < scanData.Length; i++)
			{
				var newValue = Calculations.TristimulusGamutCorrection(
					new CIEXYZ(scanData[0, i], scanData[1, i], scanData[2, i]), coloruncertainty
				);

				if (newValue.IsValid())
				{
					// Overwrite the original data.
					scanData[0, i] = (float)newValue.CIEX;
					scanData[1, i] = (float)newValue.CIEY;
					scanData[2, i] = (float)newValue.CIEZ;

					updateData = true;
				}
			}

			// Min/max are recomputed only when at least one point changed, so GetMin and GetMax
			// below reflect the corrected values.
			if (updateData)
			{
				scanData.UpdateMinMax();
			}


			// Min
			minValue = scanData.GetMin(out float minHPosition_, out float minVPosition_);
			this.minHPosition = minHPosition_;
			this.minVPosition = minVPosition_;

			// Max
			maxValue = scanData.GetMax(out float maxHPosition_, out float maxVPosition_);
			this.maxHPosition = maxHPosition_;
			this.maxVPosition = maxVPosition_;

			// Pack
			binaryData = scanData.Pack();
            
			return binaryData;
		}

        /// <summary>
        /// Transposes channel-major scanData[channel, point] into point-major arrays, and a null
        /// scan yields null. Example: 100 points with 3 channels give 100 arrays of 3 values.
        /// </summary>
        private double[][] GetJaggedScanValues(ColorScanData scanData)
		{
			double[][] result = null;
			if (scanData != null)
			{
				result = new double[scanData.Length][];
				for (int i = 0; i < scanData.Length; i++)
				{
					result[i] = new double[scanData.ChannelCount];
					for (int j = 0; j < scanData.ChannelCount; j++)
					{
						result[i][j] = scanData[j, i];
					}
				}
			}
			return result;
		}
	}
}
