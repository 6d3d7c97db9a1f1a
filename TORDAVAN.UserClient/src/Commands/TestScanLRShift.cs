using System;
using System.Reflection;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.General;
using Tools.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using ClosedXML.Excel;
using log4net;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Reports;
using String = System.String;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// Measures a forward and a backward scan over the same range, stores their two lines, and
	/// derives the left-right offset between them, which can be saved to the goniometer as the scan
	/// shift for the current speed.
	/// </summary>
	public class TestScanLRShift : Scan	
	{
		public const string _ClassIDString = @"6ddddff5-4759-4685-9470-4afed49145bd";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		// Aggregated properties
		public virtual IValueProperty<float> _prop_Offset { get { if (_m_prop_Offset == null) _CreateProperty<IValueProperty<float>>(_fieldID_Offset, ref _m_prop_Offset); return _m_prop_Offset; } set { _m_prop_Offset = value; } }
		public float Offset { get { return _prop_Offset.Value; } set { _prop_Offset.Value = value; } }
		public static readonly Guid _fieldID_Offset = new Guid(@"3670a137-cb22-4cb9-a22a-3b4520bef48f");
		private IValueProperty<float> _m_prop_Offset;
		public virtual IValueProperty<float> _prop_Shift { get { if (_m_prop_Shift == null) _CreateProperty<IValueProperty<float>>(_fieldID_Shift, ref _m_prop_Shift); return _m_prop_Shift; } set { _m_prop_Shift = value; } }
		public float Shift { get { return _prop_Shift.Value; } set { _prop_Shift.Value = value; } }
		public static readonly Guid _fieldID_Shift = new Guid(@"0a0ce3a9-ccb5-48b8-a0c7-d0a92dbcf654");
		private IValueProperty<float> _m_prop_Shift;
		public virtual IValueProperty<bool> _prop_DoShift { get { if (_m_prop_DoShift == null) _CreateProperty<IValueProperty<bool>>(_fieldID_DoShift, ref _m_prop_DoShift); return _m_prop_DoShift; } set { _m_prop_DoShift = value; } }
		public bool DoShift { get { return _prop_DoShift.Value; } set { _prop_DoShift.Value = value; } }
		public static readonly Guid _fieldID_DoShift = new Guid(@"ad6e9591-1cb6-43eb-9333-78e0dff0f764");
		private IValueProperty<bool> _m_prop_DoShift;
		public virtual IValueProperty<bool> _prop_AutosaveOffset { get { if (_m_prop_AutosaveOffset == null) _CreateProperty<IValueProperty<bool>>(_fieldID_AutosaveOffset, ref _m_prop_AutosaveOffset); return _m_prop_AutosaveOffset; } set { _m_prop_AutosaveOffset = value; } }
		public bool AutosaveOffset { get { return _prop_AutosaveOffset.Value; } set { _prop_AutosaveOffset.Value = value; } }
		public static readonly Guid _fieldID_AutosaveOffset = new Guid(@"e558cc01-e6c1-46c5-b1ec-1f27cf3a7712");
		private IValueProperty<bool> _m_prop_AutosaveOffset;


		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ScanShiftParameter LastScanShiftParameter = null;

		#region constructors
		public TestScanLRShift(IComplexProperty parent) : base(parent)
		{
		}
		public override void _InitPhase2()
		{
			base._InitPhase2();

			// when speed changes, Shift and DoShift are no longer valid
			PropSpeedOnValueChanged(null, null);
			_prop_Speed.ValueChanged += new ValueChangedEventHandler(PropSpeedOnValueChanged);
		}
		private void PropSpeedOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
		{
			Shift = 0.0f;
			DoShift = false;
		}
		#endregion

		#region overrides
		public override void Reset(System.Collections.Generic.HashSet<ObjectID> visited = null)
		{
			base.Reset(visited);
			Offset = 0.0f;
			Data = BlobData.Empty;
		}
		public override ObjectID Execute(ILaboratory labor)
		{
			// security step: if "AutosaveOffset", turn off DoShift
			if (AutosaveOffset && DoShift)
			{
				Log.Debug("DoShift is active, but AutsaveOffset as well. So DoShift will be deactivated.");
				DoShift = false;
			}

			// test for valid type
			ILaborGoniometer gonio = labor as ILaborGoniometer;
			if (gonio == null)
			{
				return CommandState.csError;
			}
			// This first save runs before the scan, using the current Shift; its result is
			// ignored.
			_SaveScanShift(gonio);	// save the scan shift saved in LastScanShift for restore of gonio
			if (StartExecuting(gonio))
			{
				// case distinction: horizontal or vertical scan?
				bool vertical = (Direction == Datatypes.Direction.Vertical);

				// do the scan
				m_ExecuteState = _SingleScanShift(gonio, From, To, At, Step, vertical, Speed);

				// save the offset determined as LastScanShift in gonio
				if (m_ExecuteState == CommandState.csDone && AutosaveOffset)
				{
					// save LastScanShift value in gonio...
					m_ExecuteState = _SaveScanShift(gonio);
					// save the offset as Shift value of this object
					//  ... but only if the LastScanShift value may be used (DoShift is not active) or it is not if DoShift is active but no new offset (=Shift)  is established
					if (m_ExecuteState == CommandState.csSaved && ((!DoShift)  && AutosaveOffset))
					{
						Shift = Offset;
						m_ExecuteState = CommandState.csDone;
					}
				}
				else
				{
					Log.Info(String.Format("_SingleScanShift not done: result is {0}",m_ExecuteState));
				}
				// The shift is always reset after the run, so later scans do not inherit it.
				gonio._ResetScanLRShift();

			}
			return StopExecuting(labor);
		}
		#endregion

		private ObjectID _SaveScanShift(ILaborGoniometer gonio)
		{
			if (gonio == null)
			{
				return CommandState.csError;
			}
			Measurement measurement = _FindParent<Measurement>();
			if (measurement == null)
			{
				return CommandState.csError;
			}
			bool vertical = Direction.Equals(Datatypes.Direction.Vertical);
			
			if (gonio.SaveScanShift(measurement.Channel, Speed, Shift, vertical))
			{
				return CommandState.csSaved;
			}
			return CommandState.csError;
		}
		/// <summary>
		/// Returns done when both scans produce data, otherwise error.
		/// </summary>
		private ObjectID _SingleScanShift(ILaborGoniometer gonio, float from, float to, float at, float step, bool vertical, ObjectID speed)
		{
			Offset = 0.0f;
			Distance = 0.0f;
			// forward
			float width = from;
			float height = to;
			float _step = step;
			float _stepy = 1;
			float _top = at;
			float _bottom = _top + _stepy;
			if (DoShift)
			{
				// Shifts smaller than about 1e-4 are treated as zero and the goniometer shift is
				// reset.
				if (9.999e-05 < Math.Abs(Shift))
				{
					gonio._SetScanLRShift(Shift, Shift, Shift, Shift);
				}
				else
				{
					gonio._ResetScanLRShift();
				}
			}
			else
			{
				// Without DoShift an explicit zero shift is set, so the measured offset is the raw
				// one.
				gonio._SetScanLRShift(0.0f, 0.0f,0.0f, 0.0f);
			}
			ScanData pScanData0 = null;
			ResultData scan = gonio._MeasureScan(from, to, at, step, vertical, speed, true) as ResultData;
			if (scan != null) pScanData0 = scan.Data as ScanData;

			ScanData pScanData1 = null;
			scan = gonio._MeasureScan(to, from, at, step, vertical, speed, false) as ResultData;
			if (scan != null) pScanData1 = scan.Data as ScanData;

			if (pScanData0 != null && pScanData1 != null)
			{
				MultiScan multiScanBlock = new MultiScan(width, height, _step, _top, _bottom, _stepy, pScanData0.Distance, pScanData0.Unit);
				multiScanBlock.SetLine(pScanData0, 0);
				multiScanBlock.SetLine(pScanData1, 1);
				multiScanBlock.UpdateMinMax();

				float minPositionX0, minPositionY0;
				minValue = multiScanBlock.GetMin(out minPositionX0, out minPositionY0);

				float maxPositionX0, maxPositionY0;
				maxValue = multiScanBlock.GetMax(out maxPositionX0, out maxPositionY0);

				// GetMin and GetMax return block coordinates; for a vertical scan the scan axis is
				// X, so H and V are swapped.
				if (vertical)
				{
					minHPosition = minPositionY0;		// horizontal is Y if vertical measurement
					minVPosition = minPositionX0;		// vertical is X if vertical measurement

					maxHPosition = maxPositionY0;		// horizontal is Y if vertical measurement
					maxVPosition = maxPositionX0;		// vertical is X if vertical measurement
				}
				else
				{
					minHPosition = minPositionX0;		// horizontal is X if horizontal measurement
					minVPosition = minPositionY0;		// vertical is Y if horizontal measurement

					maxHPosition = maxPositionX0;		// horizontal is X if horizontal measurement
					maxVPosition = maxPositionY0;		// vertical is Y if horizontal measurement
				}

				Offset = multiScanBlock.Offset();
				if (!DoShift && AutosaveOffset)
				{
					Shift = Offset;
				}
				else
				{
					// show the shift currently applied
					LastScanShiftParameter = gonio.LastScanShiftParameter;
					if (LastScanShiftParameter != null)
					{
						Shift = LastScanShiftParameter.LastScanShift;
					}
				}
				Data = multiScanBlock.Pack();
			}

			return (pScanData0 != null && pScanData1 != null) ? CommandState.csDone : CommandState.csError;
		}

		#region export excel data
		public override bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
		{
			// With a dedicated object set, every other object reports success without writing a
			// sheet.
			if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(ObjectID))
			{
				// export excel data is called but we are not the dedicated object so return immediately
				return true;
			}
			MultiScan pScanData = BlockData.TryUnpack(Data, Scope) as MultiScan;
			// now test parameters and pScanData
			if (context == null || pScanData == null)
			{
				return false;
			}
			IXLWorksheet worksheet = context.NewWorkSheet(Name, false);
			if (worksheet == null)
			{
				return false;
			}
			int row = 1;
			int col = 1;

			worksheet.Cell(row, col     ).SetValue("H/V");
			worksheet.Cell(row, col+1   ).SetValue("L->R");
			worksheet.Cell(row, col+2   ).SetValue("R->L");
			row++;

			float pos = pScanData.XMin;
			// Row 1 is the header, so the data ends at row XCount + 1.
			IXLRange rngH = worksheet.Range(row, col, (pScanData.XCount + 1), col);
			rngH.Style.NumberFormat.Format = "0.00";
			IXLRange rngV = worksheet.Range(row, col + 1, (pScanData.XCount + 1), (col + 2));
			rngV.Style.NumberFormat.Format = "0.0000";
			for (int xCnt = 0; xCnt < pScanData.XCount; xCnt++)
			{
				worksheet.Cell(row, col + 0).SetValue(pos);
				worksheet.Cell(row, col + 1).SetValue(pScanData[0, xCnt]);
				worksheet.Cell(row, col + 2).SetValue(pScanData[1, xCnt]);
				pos += pScanData.XStep;
				row++;
			}

			context.CloseWorkSheet();
			return true;
		}
		#endregion

	}
}
