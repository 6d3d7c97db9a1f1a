/*
 * Records a measurement value over time on a goniometer and exports it. Execute calls
 * _MeasureTimeScan with StartTime, TimePeriod and SampleTime, keeps the raw ScanData in
 * m_ScanData, and packs it into Data for the diagram. It then takes the min and max positions from
 * a copy built for the goniometer's scope. The private _m_Get* helpers format one scan point per
 * index from m_ScanData. ExportExcelData unpacks Data into a worksheet with one timestamp column
 * and one value column.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Forms;
using VELNENEX.Reports;
using Tools.General;
using Int32 = System.Int32;
using String = System.String;

namespace TORDAVAN.UserClient.Commands
{
	public class TimeScan : Scan
	{
		public const string _ClassIDString = @"eb53072a-6c1f-475d-ad4c-b5a392745127";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		// Aggregated properties
		public virtual IValueProperty<float> _prop_StartTime { get { if (_m_prop_StartTime == null) _CreateProperty<IValueProperty<float>>(_fieldID_StartTime, ref _m_prop_StartTime); return _m_prop_StartTime; } set { _m_prop_StartTime = value; } }
		public float StartTime { get { return _prop_StartTime.Value; } set { _prop_StartTime.Value = value; } }
		public static readonly Guid _fieldID_StartTime = new Guid(@"5ee3db6a-e3ea-4cdf-a811-f7763328ab21");
		private IValueProperty<float> _m_prop_StartTime;
		public virtual IValueProperty<float> _prop_TimePeriod { get { if (_m_prop_TimePeriod == null) _CreateProperty<IValueProperty<float>>(_fieldID_TimePeriod, ref _m_prop_TimePeriod); return _m_prop_TimePeriod; } set { _m_prop_TimePeriod = value; } }
		public float TimePeriod { get { return _prop_TimePeriod.Value; } set { _prop_TimePeriod.Value = value; } }
		public static readonly Guid _fieldID_TimePeriod = new Guid(@"958aca3a-3c4d-4d4a-9ed2-2e1b63098575");
		private IValueProperty<float> _m_prop_TimePeriod;
		public virtual IValueProperty<float> _prop_SampleTime { get { if (_m_prop_SampleTime == null) _CreateProperty<IValueProperty<float>>(_fieldID_SampleTime, ref _m_prop_SampleTime); return _m_prop_SampleTime; } set { _m_prop_SampleTime = value; } }
		public float SampleTime { get { return _prop_SampleTime.Value; } set { _prop_SampleTime.Value = value; } }
		public static readonly Guid _fieldID_SampleTime = new Guid(@"13f5cbdd-36ed-46f7-b456-533ee432b5e8");
		private IValueProperty<float> _m_prop_SampleTime;

		/// <summary>
		/// Last measured raw scan, null until an Execute produces data. Every _m_Get* helper except
		/// _m_GetName, _m_GetType and _m_GetIO reads it, so those helpers need such an Execute
		/// first.
		/// </summary>
		private ScanData m_ScanData;

		public TimeScan(IComplexProperty parent) : base(parent)
		{
			m_ScanData = null;
		}
		#region overrides
		public override ObjectID Execute(ILaboratory labor)
		{
			// get the goniometer, if it's not available remove from the queue (CommandState.csNotDone)
			ILaborGoniometer gonio = labor as ILaborGoniometer;
			if (gonio == null)
			{
				return CommandState.csNotDone;
			}
			// execute only if it's object's property
			if (StartExecuting(gonio))
			{
				// Clearing the previous scan and Data first means a failed measurement leaves no
				// old curve behind.
				m_ScanData = null;
				Data = BlockData.Empty();

				ResultData pScanData0 = gonio._MeasureTimeScan(StartTime, TimePeriod, SampleTime, 1) as ResultData;
				if (pScanData0 != null)
				{
					m_ScanData = pScanData0.Data as ScanData;
					DeviceDistance = pScanData0.Distance;
					DeviceUnit = UnitType.getUnit(pScanData0.Unit);
				}
				// now test if all is done and; change that in case before continuing the execution
				if (m_ScanData != null)
				{

					Data = m_ScanData.Pack(); // for diagram
											  // calculate the results
					ScanData pCurve = new ScanData(m_ScanData, gonio.Scope);
					SetResultUnit(gonio.Scope);
					float minPositionH, minPositionV;
					minValue = pCurve.GetMin(out minPositionH, out minPositionV);
					minHPosition = minPositionH;
					minVPosition = minPositionV;
					float maxPositionH, maxPositionV;
					maxValue = pCurve.GetMax(out maxPositionH, out maxPositionV);
					maxHPosition = maxPositionH;
					maxVPosition = maxPositionV;
					// csDone is set only when the measurement produced scan data.
					m_ExecuteState = CommandState.csDone;
				}
			}
			return StopExecuting(labor);
		}
		#endregion

		#region methods for render excel table
		private string _m_GetName(Int32 index, string format, bool blankwhenzero)
		{
			// The index is zero-based, so index 0 gives P1.
			return String.Format("P{0}", index + 1);
		}
		private string _m_GetType(Int32 index, string format, bool blankwhenzero)
		{
			return String.Format("ScanPoint");
		}
		private string _m_GetCH(Int32 index, string format, bool blankwhenzero)
		{
			float pos;
			// A vertical scan has a constant horizontal position At. Otherwise the position steps
			// from From: with From 2, Step 0.5 and index 4 it is 4.0.
			if (m_ScanData.IsVertical) { pos = m_ScanData.At; } else { pos = m_ScanData.From + (index * m_ScanData.Step); }
			// With blankwhenzero set, any value within 0.0001 of zero renders as an empty string.
			if ((0.0001 < Math.Abs(pos)) || !blankwhenzero)
			{
				return pos.ToString(Util.AutoFloatFormat(pos, format), Util.nfi_us);
			}
			else
			{
				return "";
			}
		}
		private string _m_GetGV(Int32 index, string format, bool blankwhenzero)
		{
			float pos;
			// This mirrors _m_GetCH: a vertical scan steps the vertical position, and a horizontal
			// scan holds it at At.
			if (m_ScanData.IsVertical) { pos = m_ScanData.From + (index * m_ScanData.Step); } else { pos = m_ScanData.At; }
			if ((0.0001 < Math.Abs(pos)) || !blankwhenzero)
			{
				return pos.ToString(Util.AutoFloatFormat(pos, format), Util.nfi_us);
			}
			else
			{
				return "";
			}
		}
		private string _m_GetIE(Int32 index, string format, bool blankwhenzero)
		{
			float temp = m_ScanData[index]; // Value
			if ((0.0001 < Math.Abs(temp)) || !blankwhenzero)
			{
				return temp.ToString(Util.AutoFloatFormat(temp, format), Util.nfi_us);
			}
			else
			{
				return "";
			}
		}
		private string _m_GetUnit(Int32 index, string format, bool blankwhenzero)
		{
			// Returns an empty string when the repository has no object for the scan's unit.
			ObjectID objid = UnitType.getUnit(m_ScanData.Unit);
			IObjectProperty unit = _Repository.TryGetObject(objid);
			if (unit != null)
			{
				return unit.ObjectValue.Name;
			}
			return "";
		}
		private string _m_GetIO(Int32 index, string format, bool blankwhenzero)
		{
			string temp = "i.O.";
			return String.Format(temp);
		}
		#endregion

		#region export excel data
		public override bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
		{
			if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(ObjectID))
			{
				// export excel data is called but we are not the dedicated object so return immediately
				return true;
			}
			ScanData pScanData = BlockData.TryUnpack(Data, Scope) as ScanData;
			// now test parameters and pScanData
			if (context == null || pScanData == null)
			{
				return false;
			}
			const string COLUMN_TIMESTAMP = "Timestamp";
			const string COLUMN_VALUE = "Value";
			// create a result worksheet
			IXLWorksheet worksheet = context.NewWorkSheet(Name, false);
			if (worksheet == null)
			{
				return false;
			}
			// write the single measuring point values / render
			int row = 1;
			int col = 1;

			worksheet.Cell(row, col).SetValue(COLUMN_TIMESTAMP);
			worksheet.Cell(row, col + 1).SetValue(COLUMN_VALUE);
			row++;

			// The timestamp column starts at From and advances by Step per sample. With From 0,
			// Step 0.5 and Length 3, it writes 0, 0.5 and 1 to rows 2 to 4.
			float pos = pScanData.From;
			// Both number formats cover rows 2 through Length+1, which are the data rows below the
			// header.
			IXLRange rngH = worksheet.Range(row, col, (pScanData.Length + 1), col);
			rngH.Style.NumberFormat.Format = "0.00";
			IXLRange rngV = worksheet.Range(row, (col + 1), (pScanData.Length + 1), (col + 1));
			rngV.Style.NumberFormat.Format = "0.0000";
			for (int xCnt = 0; xCnt < pScanData.Length; xCnt++)
			{
				// Rounding to two places also hides the float drift from adding Step again and
				// again.
				worksheet.Cell(row, col).SetValue(Math.Round(pos, 2));
				worksheet.Cell(row, col + 1).SetValue(Math.Round(pScanData[xCnt], 4));
				pos += pScanData.Step;
				row++;
			}
			context.CloseWorkSheet();
			return true;
		}

		#endregion
	}
}
