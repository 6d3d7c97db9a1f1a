/*
 * Runs a horizontal or vertical goniometer scan that returns X, Y, Z for each step. It
 * gamut-corrects every point, records the minimum and maximum with their positions, and packs the
 * data into the Data blob. Reporting code later works from m_ScanData, an unpacked cache of that
 * blob. _Length loads the cache and resolves the colour area, and the _m_Get helpers index
 * m_ScanData directly, so _Length must run before _ToString. GetInfo and ExportExcelData unpack on
 * their own, and ExportExcelData writes one worksheet row per point.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using VELNENEX.Core;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using Tools.General.ELVIFEN;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.General;
using System.Windows.Forms.DataVisualization.Charting;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.Colorimetry.ColorSpaces;
using System.Drawing;
using static VELNENEX.Core.Types.Blob;
using TORDAVAN.General;
using VELNENEX.Reports;
using ClosedXML.Excel;

namespace TORDAVAN.UserClient.Commands
{
    public partial class ColorScan : Scan
    {
        /// <summary>
        /// Hides the inherited class ID. The string constant holds the same identifier as a
        /// compile-time constant.
        /// </summary>
        public static new readonly ObjectID _ClassID = new ObjectID("965cae0d-9331-492f-b098-2949ef7d6070");

        public const string _ClassIDString = "965cae0d-9331-492f-b098-2949ef7d6070";

        /// <summary>
        /// Identifies the stored property that holds the colour area's ID.
        /// </summary>
        public static readonly Guid _fieldID_ColorArea = new Guid("b6b71438-7524-475c-a689-6d71e201db94");

        /// <summary>
        /// Holds the unpacked scan, where null means not loaded. Reset and each Execute clear it,
        /// and _Length or GetInfo reload it from Data.
        /// </summary>
        private ColorScanData m_ScanData;

        /// <summary>
        /// Resolved on every _Length call and read by _m_GetIO for the in/out test.
        /// </summary>
        private Data.ColorArea m_ColorArea;

        private IValueProperty<ObjectID> _m_prop_ColorArea;

        public ColorScan(IComplexProperty parent) : base(parent)
        {
            m_ScanData = null;
        }

        /// <summary>
        /// Clearing both the cache and the blob means a later _Length finds no data and returns 0.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);

            m_ScanData = null;
            Data = BlobData.Empty;
        }

        /// <summary>
        /// A non-goniometer laboratory gets csError without StartExecuting or StopExecuting being
        /// called. The state is set to done even when the scan returns no colour data.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            ILaborGoniometer gonio = labor as ILaborGoniometer;
            if (gonio == null)
            {
                return CommandState.csError;
            }

            if (StartExecuting(gonio))
            {
                bool vertical = Direction == Datatypes.Direction.Vertical;
                m_ScanData = null;
                ResultData result = gonio._MeasureScan(From, To, At, Step, vertical, Speed, true) as ResultData;

                if (result != null)
                {
                    // Result data of any other type leaves the cache null, so nothing is
                    // corrected, stored or packed.
                    m_ScanData = result.Data as ColorScanData;
                }
                if (m_ScanData != null)
                {
                    bool correct = false;
                    // Rows 0, 1 and 2 hold X, Y and Z for point i. A point whose correction is not
                    // valid keeps its raw values.
                    for (int i = 0; i < m_ScanData.Length; i++)
                    {
                        //Gamutcorrection because device is defined next to 555 by CIE V(lambda) 
                        CIEXYZ xyzFinal = Calculations.TristimulusGamutCorrection(new CIEXYZ(m_ScanData[0, i], m_ScanData[1, i], m_ScanData[2, i]), gonio.ColorUncertainty);
                        if (xyzFinal.IsValid())
                        {
                            m_ScanData[0, i] = (float)xyzFinal.CIEX;
                            m_ScanData[1, i] = (float)xyzFinal.CIEY;
                            m_ScanData[2, i] = (float)xyzFinal.CIEZ;
                            correct = true;
                        }
                    }
                    // The extremes are recomputed only when at least one point was changed by the
                    // correction.
                    if (correct)
                    {
                        m_ScanData.UpdateMinMax();
                    }
                    minValue = m_ScanData.GetMin(out float min_hvalue, out float min_vvalue);
                    minHPosition = min_hvalue;
                    minVPosition = min_vvalue;

                    maxValue = m_ScanData.GetMax(out float max_hvalue, out float max_vvalue);
                    maxHPosition = max_hvalue;
                    maxVPosition = max_vvalue;

                    // Packing into Data is what lets the scan survive after the cache is cleared.
                    Data = m_ScanData.Pack();
                }

                m_ExecuteState = CommandState.csDone;
            }

            return StopExecuting(gonio);
        }

        /// <summary>
        /// Refreshes the colour area and, when needed, the cache, then reports the point count.
        /// With no data it returns 0, so loops over the points do not run.
        /// </summary>
        public override int _Length()
        {
            m_ColorArea = _func_getColorArea(null);

            if (m_ScanData == null)
            {
                m_ScanData = BlockData.TryUnpack(this.Data, null) as ColorScanData;
            }

            if (m_ScanData != null)
            {
                return m_ScanData.Length;
            }

            return 0;

        }

        /// <summary>
        /// Computes chromaticity x = X/(X+Y+Z). For example, X=30, Y=60, Z=10 gives 0.3. The result
        /// is 0 when no data is loaded or when the sum is at most 1E-15, which avoids dividing by a
        /// near-zero value.
        /// </summary>
        public float _Xcolor(int index)
        {
            if (m_ScanData != null)
            {
                double sum = m_ScanData[0, index] + m_ScanData[1, index] + m_ScanData[2, index];
                if (sum > 1E-15)
                {
                    return (float)(m_ScanData[0, index] / sum);
                }
            }
            return 0;
        }

        /// <summary>
        /// Computes chromaticity y = Y/(X+Y+Z) with the same guards; the example above gives 0.6.
        /// </summary>
        public float _Ycolor(int index)
        {
            if (m_ScanData != null)
            {
                double sum = m_ScanData[0, index] + m_ScanData[1, index] + m_ScanData[2, index];
                if (sum > 1E-15)
                {
                    return (float)(m_ScanData[1, index] / sum);
                }
            }
            return 0;
        }

        /// <summary>
        /// Point names are numbered from one, so index 0 becomes "P1". The format and blank flags
        /// do not affect the name.
        /// </summary>
        private string _m_GetName(int index, string format, bool blankwhenzero)
        {
            return String.Format("P{0}", index + 1);
        }

        private string _m_GetType(int index, string format, bool blankwhenzero)
        {
            return String.Format("ColorScanPoint");
        }

        /// <summary>
        /// Gives the horizontal position of a point. A vertical scan stays at the fixed At value,
        /// while a horizontal scan moves by Step from From. For example, From=-10 and Step=2.5 give
        /// 0 at index 4, which blankwhenzero turns into an empty string because 0 is within 1E-4.
        /// </summary>
        private string _m_GetCH(int index, string format, bool blankwhenzero)
        {
            float ch;
            if (m_ScanData.IsVertical)
            {
                ch = m_ScanData.At;
            }
            else
            {
                ch = (float)(m_ScanData.From + index * m_ScanData.Step);
            }

            if (Math.Abs(ch) > 1E-4 || !blankwhenzero)
            {
                return ch.ToString(Util.AutoFloatFormat(ch, format), System.Globalization.CultureInfo.InvariantCulture);
            }
            return "";
        }

        /// <summary>
        /// The mirror of _m_GetCH: the vertical position steps in a vertical scan and stays at At
        /// in a horizontal one.
        /// </summary>
        private string _m_GetGV(int index, string format, bool blankwhenzero)
        {
            float gv;
            if (m_ScanData.IsVertical)
            {
                gv = (float)(m_ScanData.From + index * m_ScanData.Step);
            }
            else
            {
                gv = m_ScanData.At;
            }

            if (Math.Abs(gv) > 1E-4 || !blankwhenzero)
            {
                return gv.ToString(Util.AutoFloatFormat(gv, format), System.Globalization.CultureInfo.InvariantCulture);
            }
            return "";
        }

        /// <summary>
        /// Tags are matched without regard to case. An unknown tag yields "??".
        /// </summary>
        public override string _ToString(string tag, int index, string format, bool blankwhenzero)
        {
            switch (tag.ToUpper())
            {
                case "NAME":
                    return _m_GetName(index, format, blankwhenzero);

                case "TYPE":
                    return _m_GetType(index, format, blankwhenzero);

                case "CH":
                    return _m_GetCH(index, format, blankwhenzero);

                case "GV":
                    return _m_GetGV(index, format, blankwhenzero);

                case "X":
                    return _m_GetX(index, format, blankwhenzero);

                case "Y":
                    return _m_GetY(index, format, blankwhenzero);

                case "Z":
                    return _m_GetZ(index, format, blankwhenzero);

                case "XC":
                    return _m_GetXC(index, format, blankwhenzero);

                case "YC":
                    return _m_GetYC(index, format, blankwhenzero);

                case "CT":
                    return _m_GetCT(index, format, blankwhenzero);

                case "IO":
                    return _m_GetIO(index, format, blankwhenzero);

                default:
                    return "??";
            }
        }

        /// <summary>
        /// The X, Y and Z getters format raw row values with Util.nfi_us and blank them within 1E-4
        /// when blankwhenzero is set.
        /// </summary>
        private string _m_GetX(int index, string format, bool blankwhenzero)
        {
            float x = m_ScanData[0, index];
            if (Math.Abs(x) > 1E-4 || !blankwhenzero)
            {
                return x.ToString(Util.AutoFloatFormat(x, format), Util.nfi_us);
            }
            return "";
        }

        private string _m_GetY(int index, string format, bool blankwhenzero)
        {
            float y = m_ScanData[1, index];
            if (Math.Abs(y) > 1E-4 || !blankwhenzero)
            {
                return y.ToString(Util.AutoFloatFormat(y, format), Util.nfi_us);
            }
            return "";
        }

        private string _m_GetZ(int index, string format, bool blankwhenzero)
        {
            float z = m_ScanData[2, index];
            if (Math.Abs(z) > 1E-4 || !blankwhenzero)
            {
                return z.ToString(Util.AutoFloatFormat(z, format), Util.nfi_us);
            }
            return "";
        }

        /// <summary>
        /// The colour temperature comes from the point's chromaticity. A near-zero sum leaves it at
        /// 0, which is blanked when blankwhenzero is set.
        /// </summary>
        private string _m_GetCT(int index, string format, bool blankwhenzero)
        {
            double sum = m_ScanData[0, index] + m_ScanData[1, index] + m_ScanData[2, index];
            float ct = 0;
            if (sum > 1E-15)
            {
                double color_x = m_ScanData[0, index] / sum;
                double color_y = m_ScanData[1, index] / sum;
                ct = (float)ColorTemperature.Colortemp_elvifen(color_x, color_y);
            }
            if (Math.Abs(ct) > 1E-4 || !blankwhenzero)
            {
                return ct.ToString(Util.AutoFloatFormat(ct, format), Util.nfi_us);
            }
            return "";
        }

        private string _m_GetXC(int index, string format, bool blankwhenzero)
        {
            float xc = _Xcolor(index);
            if (Math.Abs(xc) > 1E-4 || !blankwhenzero)
            {
                return xc.ToString(Util.AutoFloatFormat(xc, format), Util.nfi_us);
            }
            return "";
        }

        private string _m_GetYC(int index, string format, bool blankwhenzero)
        {
            float yc = _Ycolor(index);
            if (Math.Abs(yc) > 1E-4 || !blankwhenzero)
            {
                return yc.ToString(Util.AutoFloatFormat(yc, format), Util.nfi_us);
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string when there is no colour area or the point's sum is near zero.
        /// Otherwise the format is split on '|', with the first item used for outside and the
        /// second for inside. For example, "FAIL|PASS" gives "PASS" for a point inside the area. A
        /// format with no '|' gives "in" for inside and the whole format for outside.
        /// </summary>
        private string _m_GetIO(int index, string format, bool blankwhenzero)
        {
            if (m_ColorArea == null)
            {
                return String.Format("", Array.Empty<object>());
            }

            double sum = m_ScanData[0, index] + m_ScanData[1, index] + m_ScanData[2, index];
            if (sum <= 1E-15)
            {
                return String.Format("", Array.Empty<object>());
            }

            string[] items = format.Split(new char[] { '|' });
            if (m_ColorArea._Inside(m_ScanData[0, index], m_ScanData[1, index], m_ScanData[2, index]))
            {
                if (items.Length <= 1)
                {
                    return String.Format("in", Array.Empty<object>());
                }
                else
                {
                    return items[1];
                }
            }
            else
            {
                if (items.Length == 0)
                {
                    return String.Format("out", Array.Empty<object>());
                }
                else
                {
                    return items[0];
                }
            }
        }

        /// <summary>
        /// Lists every point whose chromaticity falls within the rectangle's bounds, labelled
        /// Name.i with a zero-based i, unlike the one-based NAME tag. It returns an empty string
        /// when no point matches.
        /// </summary>
        public override string GetInfo(RectangleF worldrect)
        {
            if (m_ScanData == null)
            {
                m_ScanData = BlockData.TryUnpack(this.Data, Scope) as ColorScanData;
            }

            double color_x;
            double color_y;
            System.Text.StringBuilder infoText = new System.Text.StringBuilder();

            for (int i = 0; i < _Length(); i++)
            {
                color_x = _Xcolor(i);
                color_y = _Ycolor(i);

                if (worldrect.Left <= color_x && color_x <= worldrect.Right
                     && worldrect.Top <= color_y && color_y <= worldrect.Bottom)
                {
                    infoText.AppendFormat("{0}.{1} : x={2}, y={3}\r\n", Name, i, color_x.ToString("0.0000"), color_y.ToString("0.0000"));
                }
            }

            return infoText.ToString();
        }

        /// <summary>
        /// An export aimed at a different valid object counts as success and writes nothing. The
        /// scan is unpacked afresh from Data rather than read from the cache. A missing context,
        /// data or worksheet returns false.
        /// </summary>
        public override bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
        {
            if (dedicatedObjectID.IsValid() && !dedicatedObjectID.Equals(ObjectID))
            {
                return true;
            }

            ColorScanData scanData = BlockData.TryUnpack(this.Data, Scope) as ColorScanData;
            if (context == null || scanData == null)
            {
                return false;
            }

            IXLWorksheet sheet = context.NewWorkSheet(Name, false);
            if (sheet == null)
            {
                return false;
            }

            int row = 1;
            int column = 1;

            bool vertical = Direction == Datatypes.Direction.Vertical;
            if (vertical)
            {
                sheet.Cell(row, column).SetValue("Ver. pos.");
            }
            else
            {
                sheet.Cell(row, column).SetValue("Hor. pos.");
            }

            sheet.Cell(row, column + 1).SetValue("X");
            sheet.Cell(row, column + 2).SetValue("Y");
            sheet.Cell(row, column + 3).SetValue("Z");
            row++;

            // Row 1 holds the headers, so data fills rows 2 to Length+1, which are the ranges
            // formatted next. The position column starts at From and advances by Step per row. For
            // example, From=-20 and Step=5 give -20, -15, -10 and so on.
            float hvalue = scanData.From;
            sheet.Range(row, column, scanData.Length + 1, column).Style.NumberFormat.Format = "0.00";
            sheet.Range(row, column + 1, scanData.Length + 1, column + 3).Style.NumberFormat.Format = "0.0000";
            for (int i = 0; i < scanData.Length; i++)
            {
                sheet.Cell(row, column).SetValue(hvalue);
                sheet.Cell(row, column + 1).SetValue(scanData[0, i]);
                sheet.Cell(row, column + 2).SetValue(scanData[1, i]);
                sheet.Cell(row, column + 3).SetValue(scanData[2, i]);

                hvalue += (float)scanData.Step;
                row++;
            }

            // The worksheet is closed only after every row has been written.
            context.CloseWorkSheet();
            return true;
        }
        /// <summary>
        /// Holds the ID of the colour area used for the in/out test. It follows the same lazy
        /// creation pattern as the other properties.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_ColorArea
        {
            get
            {
                if (null == _m_prop_ColorArea)
                {
                    _CreateProperty(_fieldID_ColorArea, ref _m_prop_ColorArea);
                }

                return _m_prop_ColorArea;
            }

            set
            {
                _m_prop_ColorArea = value;
            }
        }

        public ObjectID ColorArea
        {
            get { return _prop_ColorArea.Value; }
            set { _prop_ColorArea.Value = value; }
        }
    }
}
