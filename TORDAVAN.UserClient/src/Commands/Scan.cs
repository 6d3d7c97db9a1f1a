using System;
using System.Collections.Generic;
using System.Text;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.IO;
using VELNENEX.Reports;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using Tools.General;
using TORDAVAN.UserClient.ImportPrograms;
using Tools.General.ELVIFEN;
using System.Reflection;
using TORDAVAN.UserClient.VirtualGoniometer;
using Tools.Math;
using Tools.Math.Ranges;

#if !NOTOOLS
using ClosedXML.Excel;
#endif
using TORDAVAN.UserClient.MeasurementCombination;
using FloatInterval = Tools.Math.FloatInterval;
using ImportOAContext = VELNENEX.Core.ImportOAContext;
using Int32 = System.Int32;
using Result = TORDAVAN.General.Result;
using String = System.String;
using Double = System.Double;

namespace TORDAVAN.UserClient.Commands
{
	public class Scan :
		MeasureCommand,
		IDataTable, IExcelDataSheet, ICommandTypeFilterTarget, IConvertCommand<Scan, TORDAVAN.UserClient.Commands.Point>,
		IConvertCommands, IConvertCommand<Scan, Scan>, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval
	{
		public Boolean? IsHorizontal
		{
			get
			{
				if (this.Direction == Datatypes.Direction.Horizontal)
				{
					return true;
				}
				else if (this.Direction == Datatypes.Direction.Vertical)
				{
					return false;
				}
				else
				{
					return null;
				}
			}
		}

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0105-000000000001");
		public const string _ClassIDString = "7e4117e5-4711-c1a5-0105-000000000001";

		ScanData m_ScanData;

		Boolean? _vertical;

		public Scan(IComplexProperty parent)
		: base(parent)
		{
			m_ScanData = null;
		}

		public Boolean Vertical
		{
			get
			{
				if (_vertical != null)
				{
					return _vertical.Value;
				}
				else if (!this.Data.IsEmpty)
				{
					_vertical = this._Vertical();
				}
				if (_vertical == null)
				{
					return this._Vertical();
				}
				else
				{
					return _vertical.Value;
				}

			}
			set { _vertical = value; }
		}

		public FloatRange HRange
		{
			get
			{
				if (this.Vertical)
				{
					return new FloatRange(this.At, this.At, float.NaN, 1);
				}
				else
				{
					return new FloatRange(this.From, this.To, this.Step);
				}
			}
		}

		public FloatRange VRange
		{
			get
			{
				if (this.Vertical)
				{
					return new FloatRange(this.From, this.To, this.Step);
				}
				else
				{
					return new FloatRange(this.At, this.At, float.NaN, 1);
				}
			}
		}

		public override void Reset(HashSet<ObjectID> visited = null)
		{
			base.Reset(visited);
			m_ScanData = null;
			Data = BlobData.Empty;
		}

		public event EventHandler<ScanData> OnNewData;

		public override ObjectID Execute(ILaboratory labor)
		{
			ILaborGoniometer device = labor as ILaborGoniometer;

			if (!this.StartExecuting(device))
			{
				return this.StopExecuting(device);
			}

			_SetLocalRange(device, Range);
			_CheckSpeed(device, _prop_Speed);

			bool vertical = Direction == Datatypes.Direction.Vertical;

			m_ScanData = null;
			Data = BlockData.Empty();

			var result = device._MeasureScan(
												From, To, At, Step,
												vertical,
												Speed,
												true
												) as ResultData;
			if (result != null)
			{
				m_ScanData = result.Data as ScanData;
				DeviceDistance = result.Distance;
				DeviceUnit = UnitType.getUnit(result.Unit);
				if (OnNewData != null)
				{
					OnNewData(this, m_ScanData);
				}


				if (m_ScanData != null)
				{
					Data = m_ScanData.Pack();

					ScanData data = new ScanData(this.m_ScanData, device.Scope);


					this.SetResultUnit(device.Scope);

					// Min/Max

					Single xm, ym;
					this.minValue = data.GetMin(out xm, out ym);
					this.minHPosition = xm;
					this.minVPosition = ym;

					Single xx, yx;
					this.maxValue = data.GetMax(out xx, out yx);
					this.maxHPosition = xx;
					this.maxVPosition = yx;

					if (this.DoReaim)
					{
						// Nachfokus

						// 1. Ersten Ergebnisse übermitteln
						this._Repository._Synchronize();

						// Faktoren einsetzen
						Single gf = this.GradeFactor;
						if (gf < 0.0001)
						{
							gf = 1.0f;
						}
						Single zf = this.InterimFactor;
						if (zf < 0.0001)
						{
							zf = 1.0f;
						}
						Single fromValue = Math.Min(this.minResult, Math.Min(this.minResult * zf, this.minResult * gf));
						Single toValue = Math.Max(this.maxResult, Math.Max(this.maxResult * zf, this.maxResult * gf));
						if (this.miniTest && !this.maxiTest)
						{
							toValue = Math.Max(this.minResult, Math.Max(this.minResult * zf, this.minResult * gf));
						}
						if (this.maxiTest && !this.miniTest)
						{
							fromValue = Math.Min(this.maxResult, Math.Min(this.maxResult * zf, this.maxResult * gf));
						}

						Log.InfoFormat("Scan Reaim Start Min={0} bei {1}/{2}, Max={3} bei {4}/{5}",
							fromValue.ToString(), xm.ToString(), ym.ToString(),
							toValue.ToString(), xx.ToString(), yx.ToString()
							);
						// Nur wenn von ok auf nok
						Boolean dofromlower = 0 < this.lowerLimit && fromValue < this.lowerLimit;
						Boolean dotoupper = this.lowerLimit < this.upperLimit && this.upperLimit < toValue;
						if (dofromlower || dotoupper)
						{
							// Startwerte eintragen
							Single fromvalue = this.minValue;
							Single fromresult = this.minResult;
							Single frommHPos = xm;
							Single frommVPos = ym;
							Single tovalue = this.maxValue;
							Single toresult = this.maxResult;
							Single tomHPos = xx;
							Single tomVPos = yx;
							if (this.miniTest && !this.maxiTest)
							{
								toValue = this.minResult;
								tovalue = this.minValue;
								toresult = this.minResult;
								tomHPos = xm;
								tomVPos = ym;
							}
							if (!this.miniTest && this.maxiTest)
							{
								fromValue = this.maxResult;
								fromvalue = this.maxValue;
								fromresult = this.maxResult;
								frommHPos = xx;
								frommVPos = yx;
							}
							// Nachfokus-Start: Einfaches Linear Mapping wäre hier evtl. besser
							Single resultfrom, resultto;
							if (this.From < this.To)
							{
								resultfrom = this.From;
								resultto = this.To;
							}
							else
							{
								resultfrom = this.From;
								resultto = this.To;
							}
							Single _at = At;

							// Nachfokus-Durchfuehrung: Da gibt es 2 Richtungen ...
							Single resultfrom2 = 0, resultto2 = 0, _at2 = 0;
							for (int i = 0; !device._AbortCommand() && i < 2;)
							{
								switch (i)
								{
									case 0:
										resultfrom2 = resultto;
										resultto2 = resultfrom;
										_at2 = _at + device.ReaimRadius;
										break;
									case 1:
										resultfrom2 = resultfrom;
										resultto2 = resultto;
										_at2 = _at - device.ReaimRadius;
										break;
								}
								result = device._MeasureScan(
																	resultfrom2, resultto2,
																	_at2, Step,
																	vertical,
																	Speed,
																	false
																	) as ResultData;
								if (result != null)
								{
									this.m_ScanData = result.Data as ScanData;
								}
								if (this.m_ScanData != null)
								{
									// Max/Min
									data = new ScanData(this.m_ScanData, device.Scope);

									// Min/Max rausholen
									this.ReaimMinValue = data.GetMin(out xm, out ym);
									this.ReaimMinH = xm;
									this.ReaimMinV = ym;
									this.ReaimMaxValue = data.GetMax(out xx, out yx);
									this.ReaimMaxH = xx;
									this.ReaimMaxV = yx;

									// Ergebnisse uebermitteln
									this._Repository._Synchronize();

									Single xfromvalue = this.ReaimMinValue;
									Single xtovalue = this.ReaimMaxValue;
									Single xfromresult = this.ReaimMinResult;
									Single xtoresult = this.ReaimMaxResult;

									Log.InfoFormat("Scan Reaim {0}. Min={1} bei {2}/{3}, Max={4} bei {5}/{6}",
										(i + 1).ToString(), xfromresult.ToString(), xm.ToString(), ym.ToString(),
										xtoresult.ToString(), xx.ToString(), yx.ToString()
										);

									if (this.miniTest && !this.maxiTest)
									{
										xtovalue = this.ReaimMinValue;
										xtoresult = this.ReaimMinResult;
										xx = xm;
										yx = ym;
									}
									if (!this.miniTest && this.maxiTest)
									{
										xfromvalue = this.ReaimMaxValue;
										xfromresult = this.ReaimMaxResult;
										xm = xx;
										ym = yx;
									}

									// 6. Sich das "Maximum" merken
									if (fromresult < xfromresult)
									{
										fromresult = xfromresult;
										frommHPos = xm;
										frommVPos = ym;
										fromvalue = xfromvalue;
									}

									// 7. Sich das "Minimum" merken
									if (xtoresult < toresult)
									{
										toresult = xtoresult;
										tomHPos = xx;
										tomVPos = yx;
										tovalue = xtovalue;
									}
									i++; // count repetitions
								}
							}
							// Auf Ergebnis setzen
							this.ReaimDone = true;
							if (this.miniTest == this.maxiTest)
							{
								// Yawaraah: Beide
								this.ReaimMinValue = fromvalue;
								this.ReaimMinH = frommHPos;
								this.ReaimMinV = frommVPos;
								this.ReaimMaxValue = tovalue;
								this.ReaimMaxH = tomHPos;
								this.ReaimMaxV = tomVPos;
							}
							else
							{
								if (this.miniTest && !this.maxiTest)
								{
									// Minimum verschieben
									if (dotoupper)
									{
										this.ReaimMinValue = tovalue;
										this.ReaimMinH = tomHPos;
										this.ReaimMinV = tomVPos;
									}
									else
									{
										this.ReaimMinValue = fromvalue;
										this.ReaimMinH = frommHPos;
										this.ReaimMinV = frommVPos;
									}
								}
								else
								{
									// Maximum verschieben
									if (dofromlower)
									{
										this.ReaimMaxValue = fromvalue;
										this.ReaimMaxH = frommHPos;
										this.ReaimMaxV = frommVPos;
									}
									else
									{
										this.ReaimMaxValue = tovalue;
										this.ReaimMaxH = tomHPos;
										this.ReaimMaxV = tomVPos;
									}
								}
							}
							// 9. Ergebnis dateneinschreiben
							this._Repository._Synchronize();

							Log.InfoFormat("Scan Reaim Erg. Min={0} bei {1}/{2}, Max{3} bei {4}/{5}",
								this.ReaimMinResult.ToString(), this.ReaimMinH.ToString(), this.ReaimMinV.ToString(),
								this.ReaimMaxResult.ToString(), this.ReaimMaxH.ToString(), this.ReaimMaxV.ToString()
								);
						} // Nur wenn von ok auf nok
					}

					this.m_ExecuteState = CommandState.csDone;
				}
			}

			return this.StopExecuting(device);
		}

		#region Data Access

		public virtual Int32 _Length()
		{
			m_ScanData = BlockData.TryUnpack(this.Data, null) as ScanData;
			if (m_ScanData == null)
			{
				return 0;
			}
			return m_ScanData.Length;
		}

		public Boolean _Vertical()
		{
			if (this.Data.IsEmpty)
			{
				return false;
			}

			m_ScanData = BlockData.TryUnpack(this.Data, null) as ScanData;
			if (m_ScanData == null)
			{
				return false;
			}
			return m_ScanData.IsVertical;
		}

		#endregion

		#region Exports

		#region Export Infotable

		string _m_GetName(Int32 index, String format, Boolean blankwhenzero)
		{
			return String.Format("P{0}", index + 1);
		}

		string _m_GetType(Int32 index, String format, Boolean blankwhenzero)
		{
			return String.Format("ScanPoint");
		}

		string _m_GetCH(Int32 index, String format, Boolean blankwhenzero)
		{
			Single value;
			if (m_ScanData.IsVertical)
			{
				value = m_ScanData.At;
			}
			else
			{
				value = m_ScanData.From + index * m_ScanData.Step;
			}
			if (
					(0.0001 < Math.Abs(value))
					|| (!blankwhenzero)
			)
			{
				return value.ToString(Util.AutoFloatFormat(value, format), Util.nfi_us);
			}
			return "";
		}

		string _m_GetGV(Int32 index, String format, Boolean blankwhenzero)
		{
			Single value;
			if (m_ScanData.IsVertical)
			{
				value = m_ScanData.From + index * m_ScanData.Step;
			}
			else
			{
				value = m_ScanData.At;
			}
			if (
					(0.0001 < Math.Abs(value))
					|| (!blankwhenzero)
			)
			{
				return value.ToString(Util.AutoFloatFormat(value, format), Util.nfi_us);
			}
			return "";
		}

		string _m_GetIE(Int32 index, String format, Boolean blankwhenzero)
		{
			Single value = m_ScanData[index];
			if (
					(0.0001 < Math.Abs(value))
					|| (!blankwhenzero)
			)
			{
				return value.ToString(Util.AutoFloatFormat(value, format), Util.nfi_us);
			}
			return "";
		}

		string _m_GetUnit(Int32 index, String format, Boolean blankwhenzero)
		{
			ObjectID uid = UnitType.getUnit(m_ScanData.Unit);
			IObjectProperty unit = this._Repository.TryGetObject(uid);
			if (unit != null)
			{
				return unit.ObjectValue.Name;
			}
			return "";
		}

		string _m_GetIO(Int32 index, String format, Boolean blankwhenzero)
		{
			return String.Format("i.O.");
		}

		/// <summary>
		/// Liefert Tabellenrepräsentation. 
		/// </summary>
		/// <param name="tag">Anforderung als Text.n
		/// NAME-Name des Messortes
		/// TYPE-Typ des String
		/// CH-Winkel an der Messung
		/// GV-Grundwinkel der Messung
		/// IE-Messung an der Stelle
		/// UNIT-UnitType des Wertes
		/// IO-Pruefung, ob innerhalb der Grenzwerte</param>
		/// <returns></returns>
		public virtual String _ToString(string tag, Int32 index, String format, Boolean blankwhenzero)
		{
			switch (tag.ToUpper())
			{
				case "NAME":
					return this._m_GetName(index, format, blankwhenzero);
				case "TYPE":
					return this._m_GetType(index, format, blankwhenzero);
				case "CH":
					return this._m_GetCH(index, format, blankwhenzero);
				case "GV":
					return this._m_GetGV(index, format, blankwhenzero);
				case "IE":
					return this._m_GetIE(index, format, blankwhenzero);
				case "UNIT":
					return this._m_GetUnit(index, format, blankwhenzero);
				case "IO":
					return this._m_GetIO(index, format, blankwhenzero);
			}
			return "??";
		}

		public override Result _GetPosition(ObjectID positionTypeID)
		{
			Result result = base._GetPosition(positionTypeID);
			if (result == null)
			{
				Single hppos, vppos;
				Boolean _vertical = this.Direction == Datatypes.Direction.Vertical;
				if (_vertical)
				{
					hppos = At;
					vppos = (From + To) / 2.0f;
				}
				else
				{
					hppos = (From + To) / 2.0f;
					vppos = At;
				}
				result = new ResultPosition(1, hppos, vppos);
			}
			return result;
		}

		#endregion

		#region Export Data

		public ScanData GetScanData()
		{
			return BlockData.TryUnpack(this.Data, this.Scope) as ScanData;
		}

		public override Boolean IsSingleGraphic()
		{
			return true;
		}

		public override void _ExportCSV(ExportCSVcontext context)
		{
			ScanData data = BlockData.TryUnpack(this.Data, this.Scope) as ScanData;
			if (data != null)
			{
				Double factor;
				switch (data.Unit)
				{
					case Result.ResultUnit.lx:
						factor = data.Distance * data.Distance;
						break;
					default:
						factor = 1;
						break;
				}
				context.WriteLine("<Scan>");
				context.WriteFloat("alpha min", data.From);
				context.WriteFloat("alpha max", data.To);
				context.WriteFloat("alpha increment", data.Step);
				StringBuilder sb = new StringBuilder();
				String format = Util.AppropriateFloatFormat(data.Step);
				Single value = data.From;
				for (Int32 i = 0; i < data.Length; i++)
				{
					sb.Clear();
					sb.Append(value.ToString(format)).Append(";");
					sb.Append((data[i] * factor).ToString("0.00000E+00", VELNENEX.Core.Types.Type.nfi_de)).Append(";");
					context.WriteLine(sb.ToString());
					value += data.Step;
				}
				context.WriteLine("</Scan>");
			}
		}
		#endregion

		#region Export LSV

		public override void _ExportLSV(ExportLSVcontext context)
		{
			Boolean bothLimits = this.miniTest == this.maxiTest;
			StringBuilder sb = new StringBuilder();
			if (bothLimits || this.miniTest)
			{
				// MIN 'n Grenzen
				sb.Clear();
				sb.Append("Messort ");
				sb.Append(this.Name.Trim());
				Int32 l = sb.Length;
				Int32 l1 = context.NameLength - 4;
				if (l < l1)
				{
					sb.Append(' ', l1 - l);
				}
				sb.Append(" MIN:");
				String v = this.minHPosition.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
				if (v.Length < context.PositionValueLength)
				{
					sb.Append(' ', context.PositionValueLength - v.Length);
				}
				sb.Append(v);
				sb.Append(" ");
				v = this.minVPosition.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
				if (v.Length < context.PositionValueLength)
				{
					sb.Append(' ', context.PositionValueLength - v.Length);
				}
				sb.Append(v);
				sb.Append(" ");
				sb.Append(this.lowerLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
				sb.Append(" ");
				if (this.miniTest && !bothLimits)
				{
					sb.Append(this.upperLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
				}
				else
				{
					sb.Append("0.0000E+00");
				}
				sb.Append(" ");
				sb.Append(this.minResult.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));

				context.WriteLine(sb.ToString());
			}
			if (bothLimits || this.maxiTest)
			{
				// MAX 'n Grenzen
				sb.Clear();
				sb.Append("Messort ");
				sb.Append(this.Name.Trim());
				Int32 l = sb.Length;
				Int32 l1 = context.NameLength - 4;
				if (l < l1)
				{
					sb.Append(' ', l1 - l);
				}
				sb.Append(" MAX:");
				String v = this.maxHPosition.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
				if (v.Length < context.PositionValueLength)
				{
					sb.Append(' ', context.PositionValueLength - v.Length);
				}
				sb.Append(v);
				sb.Append(" ");
				v = this.maxVPosition.ToString("0.00", VELNENEX.Core.Types.Type.nfi_us);
				if (v.Length < context.PositionValueLength)
				{
					sb.Append(' ', context.PositionValueLength - v.Length);
				}
				sb.Append(v);
				sb.Append(" ");
				if (this.maxiTest && !bothLimits)
				{
					sb.Append(this.lowerLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
				}
				else
				{
					sb.Append("0.0000E+00");
				}
				sb.Append(" ");
				sb.Append(this.upperLimit.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));
				sb.Append(" ");
				sb.Append(this.maxResult.ToString("0.0000E+00", VELNENEX.Core.Types.Type.nfi_us));

				context.WriteLine(sb.ToString());
			}
		}

		#endregion
		#region Export Excel

		public virtual Boolean ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
		{
			if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(this.ObjectID))
				return true;

			var work = BlockData.TryUnpack(this.Data, this.Scope) as ScanData;
			if (context == null
			|| work == null)
			{
				return false;
			}

			var worksheet = context.NewWorkSheet(this.Name);
			if (worksheet == null)
				return false;

			int row = 1, col = 1;
			if (this.Direction == Datatypes.Direction.Vertical)
				worksheet.Cell(row, col).SetValue("Ver. pos.");
			else
				worksheet.Cell(row, col).SetValue("Hor. pos.");
			worksheet.Cell(row, col + 1).SetValue("Value");
			row++;
			Single value = work.From;
			worksheet.Range(row, col, work.Length + 1, col).Style.NumberFormat.Format = "0.00";
			worksheet.Range(row, col + 1, work.Length + 1, col + 1).Style.NumberFormat.Format = "0.0000";
			for (Int32 i = 0; i < work.Length; i++)
			{
				worksheet.Cell(row, col).SetValue(Math.Round(value, 2));
				worksheet.Cell(row, col + 1).SetValue(Math.Round(work[i], 4));
				value += work.Step;
				row++;
			}
			context.CloseWorkSheet();

			return true;
		}

		#endregion

		#region Import LimesATF

		public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
		{
			base._ImportLimesATF(context, atfCommand);

			var cmd = atfCommand as LimesATFprogramline;
			if (cmd == null)
				return;
			this.Name = cmd.PName;
			if (cmd.PCode.Contains("V"))
			{
				Direction = Datatypes.Direction.Vertical;
				From = cmd.PY1;
				To = cmd.PY2;
				Step = cmd.PY3;
				At = cmd.PX1;
			}
			else
			{
				Direction = Datatypes.Direction.Horizontal;
				From = cmd.PX1;
				To = cmd.PX2;
				Step = cmd.PX3;
				At = cmd.PY1;
			}
			this.lowerLimitSpec.Expression = cmd.PMin.ToString();
			this.upperLimitSpec.Expression = cmd.PMax.ToString();
			this.minHPosition = cmd.HminValue;
			this.minVPosition = cmd.VminValue;
			this.minValue = cmd.MinValue;
			this.maxHPosition = cmd.HValue;
			this.maxVPosition = cmd.VValue;
			this.maxValue = cmd.Value;
			ResultUnit = context.atfUnit(cmd.PUnit);

			Speed = ScanSpeed.GetSpeed(cmd.PSpeed);

			var res = cmd.Result;
			if (res == null || res.Angles == null || res.Values == null)
			{
				return;
			}
			Boolean vertical = res.Angles._NH < res.Angles._NV;

			ScanData data = new ScanData(
				this.From, this.To, this.At,
				this.Step,
				vertical,
				context.LimesATF.Sample.TestDistance,
				UnitType.getUnit(this.ResultUnit)
			);
			data.Set(res.Values._Values);

			data.UpdateMinMax();

			this.minHPosition = data.MinX;
			this.minVPosition = data.MinY;
			this.minValue = data.MinValue;
			this.maxHPosition = data.MaxX;
			this.maxVPosition = data.MaxY;
			this.maxValue = data.MaxValue;


			this.Data = data.Pack();

			this.State = CommandState.csDone;


		}

		#endregion

		#region Import Clipper

		public override void _ImportClipper(ImportClipperContext context)
		{
			if (context != null)
			{
				base._ImportClipper(context);
				Single X0 = context.GetFloat("X_0");
				Single X10 = context.GetFloat("X1_0");
				Single Y0 = context.GetFloat("Y_0");
				Single Y10 = context.GetFloat("Y1_0");

				Single xd = (Single)Math.Abs(X10 - X0);
				Single yd = (Single)Math.Abs(Y10 - Y0);

				if (0.00999 < yd)
				{
					this.Direction = Datatypes.Direction.Vertical;
					this.From = Y0;
					this.To = Y10;
					this.At = X0;
					this.Step = context.GetFloat("Y_STEP") / 100.0f;
				}
				else
				{
					this.Direction = Datatypes.Direction.Horizontal;
					this.From = X0;
					this.To = X10;
					this.At = Y0;
					this.Step = context.GetFloat("X_STEP") / 100.0f;
				}
			}
		}

		#endregion

		public override void _CompleteOAimport(ImportOAContext context)
		{
			ScanData blob = BlockData.TryUnpack(this.Data, this.Scope) as ScanData;
			if (blob == null)
			{
				return;
			}

			Single xm, ym;
			this.minValue = blob.GetMin(out xm, out ym);
			this.minHPosition = xm;
			this.minVPosition = ym;

			Single xx, yx;
			this.maxValue = blob.GetMax(out xx, out yx);
			this.maxHPosition = xx;
			this.maxVPosition = yx;

			Log.Info("Scan-Blob Imported: " + this.FullPath());
		}

		#endregion

		#region ICommandTypeFilterTarget
		bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
		{
			return filter.IncludeScan;
		}

		void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
		{
			filter.IncludeScan = isIncluded;
		}

		#endregion

		#region Validation
		public sealed override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
		{
			var validationContext = laboratory.GetValidationContext(this);
			var isHorizontal = this.IsHorizontal;
			if (isHorizontal != null)
			{
				if (isHorizontal.GetValueOrDefault())
				{
					validationContext.ValidateH(this.From);
					validationContext.ValidateH(this.To);
					validationContext.ValidateV(this.At);
				}
				else
				{
					validationContext.ValidateV(this.From);
					validationContext.ValidateV(this.To);
					validationContext.ValidateH(this.At);
				}
			}
			else
			{
				throw new TORDAVAN.UserClient.InputValidation.ScanDirectionRequiredException(this);
			}
		}
		#endregion

		#region Virtual Goniometer
		public Result Measure(Command target, Single[] relativezero)
		{
			Result result = Result.Empty;
			System.Type targetType = target.GetType();
			MethodInfo methodInfo = this.GetType().GetMethod("Measure", new[] { targetType, typeof(float[]) });
			if (methodInfo == null || methodInfo.GetParameters()[0].ParameterType == typeof(Command))
			{
				Log.Error($"No \"Measure\"-method found to invoke for target={targetType}");
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				Log.Warn($"Measure of {target} of type {target.GetType()} is not supported so far");
				result = Result.Empty;
			}
			else
			{
				Log.Info($"Virtually measuring {target.GetType()} from {this.GetType()}");

				result = (Result)methodInfo.Invoke(this, new object[] { target, relativezero });

			}
			if (result is ResultPoint)
			{
				ResultPoint rs = (ResultPoint)result;

				if ((rs.Distance != 25f) || (rs.Unit != Result.ResultUnit.cd))
				{
					Log.Error($"Result distance or unit are NOT AS EXPECTED: unit={rs.Unit} distance={rs.Distance}");
				}
			}
			else if (result is ResultData)
			{
				ResultData rs = (ResultData)result;

				if ((rs.Distance != 25f) || (rs.Unit != Result.ResultUnit.cd))
				{
					Log.Error($"Result distance or unit are NOT AS EXPECTED: unit={rs.Unit} distance={rs.Distance}");
				}
			}

			return result;
		}


		public Result Measure(TORDAVAN.UserClient.Commands.Point target, Single[] relativezero)
		{
			Result result = Result.Empty;

			// check if both are not equal is in interval for vertical / horizontal
			if (MatchingHelper.Contains(this, target, relativezero) == false)
			{
				return result;
			}

			ScanData scanData = (ScanData)BlockData.TryUnpack(Data, General.Scope.Candela25m);
			Double resultValue = 0d;

			if (target.H + relativezero[0] == this.At)
			{
				resultValue = scanData.GetInterpolatedValueAt(target.V + relativezero[1]);
				result = new ResultPoint(
					1,
						Scope.TargetDistance,
						Scope.TargetUnit,
						target.H,
						target.V,
						(Single)resultValue
				);
			}
			// measure scan source inside vertical to/from/step range
			else if (target.V + relativezero[1] == this.At)
			{
				resultValue = scanData.GetInterpolatedValueAt(target.H + relativezero[0]);
			}
			result = new ResultPoint(
				1,
					Scope.TargetDistance,
					Scope.TargetUnit,
					target.H,
					target.V,
					(Single)resultValue
			);
			return result;
		}


		public Result Measure(TORDAVAN.UserClient.Commands.Scan target, Single[] relativezero)
		{
			Result result = Result.Empty;

			// check directions equal
			if (_Vertical() != target._Vertical())
			{
				return result;

			}
			// check if both are on the same line
			if (_Vertical())
			{
				if (this.At != target.At + relativezero[0])
				{
					return result;
				}
			}
			else
			{
				if (this.At != target.At + relativezero[1])
				{
					return result;
				}
			}

			// check if both are not equal is in interval for vertical / horizontal
			if (MatchingHelper.Contains(this, target, relativezero) == true)
			{
				ScanData scanData = (ScanData)BlockData.TryUnpack(this.Data, null);

				Int32 length = (Int32)Math.Abs((target.To - target.From) / target.Step) + 1;

				Single[] values = new Single[length];
				for (Int32 idx = 0; idx < length; idx++)
				{
					Single relative_x = relativezero[0];
					Single relative_y = relativezero[1];

					Single offset = target.From + idx * target.Step;

					if (target.Vertical == true)
					{
						relative_x = relative_x + this.At;
						relative_y = relative_y + offset;
					}
					else
					{
						relative_x = relative_x + offset;
						relative_y = relative_y + this.At;
					}

					// check if they are equal, if equal no convert of distance necessary
					values[idx] = scanData.GetInterpolatedValueAt(offset);
					if (this.Scope != target.Scope)
					{
						Single fuf = target.Scope.UnitFactor(Scope.TargetDistance, Scope.TargetUnit, relative_x, relative_y);
						values[idx] = values[idx] * fuf;
					}
				}

				ScanData newScanData = new ScanData(
					target.From, target.To, target.At, target.Step, this._Vertical(),
					target.Scope.TargetDistance, target.Scope.TargetUnit);
				newScanData.Set(values);

				newScanData.UpdateMinMax();

				result = new ResultData(
					1,
						newScanData.Distance,
						newScanData.Unit,
						newScanData
				);
			}
			else
			{
				target.State = CommandState.csError;
			}

			return result;
		}

		public List<MatchMessage> CanConvert(Scan source, Point target, Single[] relativezero)
		{
			List<MatchMessage> matchMessages = new List<MatchMessage>();

			try
			{
				Single target_relative_h = target.H + relativezero[0];
				Single target_relative_v = target.V + relativezero[1];

				if (source._Vertical() == true)
				{
					// check if they are on the same line
					if (source.At == target_relative_h)
					{
						// check if they are in range
						if ((target_relative_v >= source.From) && (target_relative_v <= source.To))
						{
							ResolutionCompareResults resolutionCompareResults = MatchingHelper.CheckResolution(source.From, source.To, source.Step, target_relative_v);
							MatchRatings rating = MatchingHelper.GetResolutionMatchRating(resolutionCompareResults);
							matchMessages.Add(new MatchMessage($"horizontal scan source is at h(={target_relative_h}) and contains v(={target_relative_v}) in range({source.From} to {source.To})", rating, ResolutionCompareResults.SlightlyHigher, resolutionCompareResults));
						}
						else
						{
							matchMessages.Add(new MatchMessage($"horizontal scan source, does NOT contain h(={target_relative_h}) in range({source.From} to {source.To})", MatchRatings.NotInRange));
						}
					}
					else
					{
						matchMessages.Add(new MatchMessage($"at vertical scan source, v(={target_relative_v}) does NOT match source.At (={source.At})", MatchRatings.NotInRange));
					}
				}
				else
				{
					// check if they are on the same line
					if (source.At == target_relative_v)
					{
						// check if they are in range
						if ((target_relative_h >= source.From) && (target_relative_h <= source.To))
						{
							ResolutionCompareResults resolutionCompareResults = MatchingHelper.CheckResolution(source.From, source.To, source.Step, target_relative_h);
							MatchRatings rating = MatchingHelper.GetResolutionMatchRating(resolutionCompareResults);
							matchMessages.Add(new MatchMessage($"horizontal scan source is at v(={target_relative_v}) and contains h(={target_relative_h}) in range({source.From} to {source.To})", rating, resolutionCompareResults, ResolutionCompareResults.SlightlyHigher));
						}
						else
						{
							matchMessages.Add(new MatchMessage($"horizontal scan source, does NOT contain h(={target_relative_h}) in range({source.From} to {source.To})", MatchRatings.NotInRange));
						}
					}
					else
					{
						matchMessages.Add(new MatchMessage($"at vertical scan source, v(={target_relative_v}) does NOT match source.At (={source.At})", MatchRatings.NotInRange));
					}

				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return matchMessages;
		}

		public List<MatchMessage> CanConvert(Scan source, Scan target, Single[] relativezero)
		{
			List<MatchMessage> matchMessages = new List<MatchMessage>();

			try
			{
				// both need to be on the same direction
				if (source._Vertical() == target._Vertical())
				{
					Single target_at = target.At;
					// add
					if (target._Vertical() == true)
					{
						target_at += relativezero[0];
					}
					else
					{
						target_at += relativezero[1];
					}

					// check if at==at
					if (source.At == target_at)
					{
						if ((source.From == target.From) && (source.To == target.To) && (source.Step == target.Step) && (source.At == target_at) && (source._Vertical() == target._Vertical()))
						{
							matchMessages.Add(new MatchMessage("target and source are equal", MatchRatings.Exact));
						}
						// check target in range of source
						else if (MatchingHelper.Contains(source, target, relativezero))
						{
							matchMessages.Add(new MatchMessage($"target({target.HRange} | {target.VRange}) in range of source({source.HRange} | {source.VRange})", MatchRatings.InRange));

							// compare Resolution of both interval
							ResolutionCompareResults sourceToTargetStepResolution = MatchingHelper.CompareResolutions(source.Step, target.Step);
							// compare if the "from" of target is on a valid index in the "from/to/step" of source
							ResolutionCompareResults targetFromSelectionResolution = MatchingHelper.CheckResolution(source.From, source.To, source.Step, target.From);

							// take weaker resolution
							ResolutionCompareResults resolutionCompareResults = (ResolutionCompareResults)Math.Min((Int32)sourceToTargetStepResolution, (Int32)targetFromSelectionResolution);
							MatchRatings rating = MatchingHelper.GetResolutionMatchRating(resolutionCompareResults);

							matchMessages.Add(new MatchMessage($"target({target.HRange} | {target.VRange}) in range of source({source.HRange} | {source.VRange})", rating));

						}

					}
					else
					{
						matchMessages.Add(new MatchMessage($"target({target.HRange} | {target.VRange}) NOT in range of source({source.HRange} | {source.VRange})", MatchRatings.NotInRange));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return matchMessages;
		}

		public List<MatchMessage> CanConvert(Command source, Command target, Single[] relativezero)
		{
			List<MatchMessage> matchMessages = new List<MatchMessage>();
			System.Type sourceType = source.GetType();
			System.Type targetType = target.GetType();

			MethodInfo methodInfo = this.GetType().GetMethod("CanConvert", new[] { sourceType, targetType, typeof(float[]) });
			if (methodInfo == null || methodInfo.GetParameters()[0].ParameterType == typeof(Command))
			{
				Log.Error($"No \"CanConvert\"-method found to invoke for source={sourceType} and target={targetType}");
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				Log.Warn($"CanConvert from {source} of type {sourceType} to {target} of type {targetType} is not supported so far");

				matchMessages = new List<MatchMessage>();

			}
			else
			{
				matchMessages = (List<MatchMessage>)methodInfo.Invoke(this, new object[] { source, target, relativezero });
			}

			return matchMessages;
		}

		public bool Convert(Scan source, Scan target, Single[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;

			try
			{
				// check unit and distance
				if (MatchingHelper.Contains(source, target, relativezero) == true)
				{
					Single epsilon = Single.Epsilon;
					// Take golden interval for same distance measurements
					// copy data
					ScanData sourceData = (ScanData)BlockData.TryUnpack(source.Data, null);

					if ((Math.Abs(source.From - target.From) < epsilon) &&
						(Math.Abs(source.To - target.To) < epsilon) &&
						(Math.Abs(source.Step - target.Step) < epsilon) &&
						(Math.Abs(source.At - target.At) < epsilon) &&
						(source._Vertical() == target._Vertical()) &&
						(Math.Abs(targetScope.TargetDistance - sourceScope.TargetDistance) < epsilon) &&
						(targetScope.TargetUnit == sourceScope.TargetUnit)
						)
					{
						ConversionHelper.CopyCommand(source, target);
						// also copy new data depending on direction and distance
						target.Data = sourceData.Pack();
						result = true;
					}
					else if ((Math.Abs(source.At - target.At) < epsilon) && (source._Vertical() == target._Vertical()))
					{
						Int32 length = (Int32)Math.Abs((target.To - target.From) / target.Step) + 1;

						Single[] values = new Single[length];
						for (Int32 idx = 0; idx < length; idx++)
						{
							Single offset = target.From + idx * target.Step;
							// take unit and distance from target if necessary
							if ((Math.Abs(targetScope.TargetDistance - sourceScope.TargetDistance) > epsilon) || (targetScope.TargetUnit != sourceScope.TargetUnit))
							{
								Single value = sourceData.GetInterpolatedValueAt(offset);
								values[idx] = ConversionHelper.ConvertUnitDistance(value, sourceScope, targetScope);
							}
							// Splice / Interpolate
							else
							{
								values[idx] = sourceData.GetInterpolatedValueAt(offset);
							}
						}
						ScanData data = new ScanData(
							target.From, target.To, target.At, target.Step,
							this._Vertical(),
							source.Distance,
							ConversionHelper.GetResultUnit(source.ResultUnit),
							new TORDAVAN.UserClient.Data.FloatArray(values));

						target.Data = data.Pack();
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return result;
		}

		public bool Convert(Scan source, TORDAVAN.UserClient.Commands.Point target, Single[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			try
			{
				// check if source contains target
				if (MatchingHelper.Contains(source, target, relativezero) == true)
				{

					// copy data from source into this inner data structure
					ScanData scanData = (ScanData)BlockData.TryUnpack(source.Data, null);

					// interpolate data
					Single resultValue = 0.0f;

					if (source._Vertical() == true)
					{
						resultValue = scanData.GetInterpolatedValueAt(target.V + relativezero[1]);
					}
					// measure scan source inside horizontal to/from/step range
					else
					{
						resultValue = scanData.GetInterpolatedValueAt(target.H + relativezero[0]);
					}
					// unit check and distance check to necessary conversion in target
					if (targetScope != sourceScope)
					{
						resultValue = ConversionHelper.ConvertUnitDistance(resultValue, sourceScope, targetScope);
					}

					result = ConversionHelper.SetResults(target, resultValue, source, true);
				} // in interval check
			} // try - catch
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return result;
		}

		public bool Convert(Command source, Command target, Single[] relativezero, Scope sourceScope, Scope targetScope)
		{
			bool result = false;
			try
			{
				if ((source is TORDAVAN.UserClient.Commands.Scan) && (target is TORDAVAN.UserClient.Commands.Point))
				{
					result = Convert((TORDAVAN.UserClient.Commands.Scan)source, (TORDAVAN.UserClient.Commands.Point)target, relativezero, sourceScope, targetScope);
				}
				else if ((source is TORDAVAN.UserClient.Commands.Scan) && (target is TORDAVAN.UserClient.Commands.Scan))
				{
					result = Convert((TORDAVAN.UserClient.Commands.Scan)source, (TORDAVAN.UserClient.Commands.Scan)target, relativezero, sourceScope, targetScope);
				}
				else
				{
					throw new TORDAVAN.UserClient.VirtualGoniometer.Exceptions.ConversionNotSupportedException($"Convert from {source} of type {source.GetType()} to {target} of type {target.GetType()} is not supported so far", source, target);
				}

				return result;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return result;
		}
		#endregion

		#region IHaveAreaInterval
		public FloatInterval[] GetAreaInterval()
		{
			return new FloatInterval[] { GetHorizontalInterval(), GetVerticalInterval() };
		}

		public FloatInterval GetHorizontalInterval()
		{
			if (this.Vertical)
			{
				return FloatInterval.FromValue(this.At);
			}
			else
			{
				return FloatInterval.FromUnorderedBounds(this.From, this.To);
			}
		}

		public FloatInterval GetVerticalInterval()
		{
			if (this.Vertical)
			{
				return FloatInterval.FromUnorderedBounds(this.From, this.To);
			}
			else
			{
				return FloatInterval.FromValue(this.At);
			}
		}

		#endregion


		#region Property Access

		public static readonly Guid _fieldID_From = new Guid("7e4117e5-4711-f1ed-0105-000000000001");
		public virtual IValueProperty<Single> _prop_From
		{
			get
			{
				if (this._m_prop_From == null)
				{
					base._CreateProperty<IValueProperty<Single>>(Scan._fieldID_From, ref this._m_prop_From);
				}
				return this._m_prop_From;
			}
			set
			{
				this._m_prop_From = value;
			}
		}
		private IValueProperty<Single> _m_prop_From;
		public Single From
		{
			get { return this._prop_From.Value; }
			set { this._prop_From.Value = value; }
		}

		public static readonly Guid _fieldID_To = new Guid("7e4117e5-4711-f1ed-0105-000000000002");
		public virtual IValueProperty<Single> _prop_To
		{
			get
			{
				if (this._m_prop_To == null)
				{
					base._CreateProperty<IValueProperty<Single>>(Scan._fieldID_To, ref this._m_prop_To);
				}
				return this._m_prop_To;
			}
			set
			{
				this._m_prop_To = value;
			}
		}
		private IValueProperty<Single> _m_prop_To;
		public Single To
		{
			get { return this._prop_To.Value; }
			set { this._prop_To.Value = value; }
		}

		public static readonly Guid _fieldID_At = new Guid("7e4117e5-4711-f1ed-0105-000000000003");
		public virtual IValueProperty<Single> _prop_At
		{
			get
			{
				if (this._m_prop_At == null)
				{
					base._CreateProperty<IValueProperty<Single>>(Scan._fieldID_At, ref this._m_prop_At);
				}
				return this._m_prop_At;
			}
			set
			{
				this._m_prop_At = value;
			}
		}
		private IValueProperty<Single> _m_prop_At;
		public Single At
		{
			get { return this._prop_At.Value; }
			set { this._prop_At.Value = value; }
		}

		public static readonly Guid _fieldID_Step = new Guid("7e4117e5-4711-f1ed-0105-000000000004");
		public virtual IValueProperty<Single> _prop_Step
		{
			get
			{
				if (this._m_prop_Step == null)
				{
					base._CreateProperty<IValueProperty<Single>>(Scan._fieldID_Step, ref this._m_prop_Step);
				}
				return this._m_prop_Step;
			}
			set
			{
				this._m_prop_Step = value;
			}
		}
		private IValueProperty<Single> _m_prop_Step;
		public Single Step
		{
			get { return this._prop_Step.Value; }
			set { this._prop_Step.Value = value; }
		}

		public static readonly Guid _fieldID_Direction = new Guid("7e4117e5-4711-f1ed-0105-000000000005");
		public virtual IValueProperty<ObjectID> _prop_Direction
		{
			get
			{
				if (this._m_prop_Direction == null)
				{
					base._CreateProperty<IValueProperty<ObjectID>>(Scan._fieldID_Direction, ref this._m_prop_Direction);
				}
				return this._m_prop_Direction;
			}
			set
			{
				this._m_prop_Direction = value;
			}
		}
		private IValueProperty<ObjectID> _m_prop_Direction;
		public ObjectID Direction
		{
			get { return this._prop_Direction.Value; }
			set { this._prop_Direction.Value = value; }
		}

		public static readonly Guid _fieldID_Speed = new Guid("7e4117e5-4711-f1ed-0105-000000000006");
		public virtual IValueProperty<ObjectID> _prop_Speed
		{
			get
			{
				if (this._m_prop_Speed == null)
				{
					base._CreateProperty<IValueProperty<ObjectID>>(Scan._fieldID_Speed
						, ref this._m_prop_Speed);
				}
				return this._m_prop_Speed;
			}
			set
			{
				this._m_prop_Speed = value;
			}
		}
		private IValueProperty<ObjectID> _m_prop_Speed;
		public ObjectID Speed
		{
			get { return this._prop_Speed.Value; }
			set { this._prop_Speed.Value = value; }
		}

		public static readonly Guid _fieldID_Range = new Guid("53fd6905-d5df-4ef3-a950-bec5ce3484cb");
		public virtual IValueProperty<ObjectID> _prop_Range
		{
			get
			{
				if (this._m_prop_Range == null)
				{
					base._CreateProperty<IValueProperty<ObjectID>>(Scan._fieldID_Range, ref this._m_prop_Range);
				}
				return this._m_prop_Range;
			}
			set
			{
				this._m_prop_Range = value;
			}
		}
		private IValueProperty<ObjectID> _m_prop_Range;
		public ObjectID Range
		{
			get { return this._prop_Range.Value; }
			set { this._prop_Range.Value = value; }
		}

		public static readonly Guid _fieldID_Data = new Guid("7e4117e5-4711-f1ed-0105-000000000021");
		public virtual IValueProperty<BlobData> _prop_Data
		{
			get
			{
				if (this._m_prop_Data == null)
				{
					base._CreateProperty<IValueProperty<BlobData>>(Scan._fieldID_Data, ref this._m_prop_Data);
				}
				return this._m_prop_Data;
			}
			set
			{
				this._m_prop_Data = value;
			}
		}
		private IValueProperty<BlobData> _m_prop_Data;
		public BlobData Data
		{
			get { return this._prop_Data.Value; }
			set { this._prop_Data.Value = value; }
		}
		#endregion
	}
}
