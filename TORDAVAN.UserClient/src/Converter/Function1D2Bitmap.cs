/*
 * Turns a packed one-dimensional function blob into a line chart image. Convert passes the
 * converter's settings to Convert2Byte, which unpacks the blob, builds one chart area and one line
 * series, sets axis scaling, titles and optional custom tick labels, then renders BMP or EMF
 * bytes. The X axis range is assigned in stages: CalculateAxisMinimum first, then custom label
 * positions, then explicit XMin/XMax. Each later assignment overwrites the earlier one, so the
 * order of these blocks decides the final range.
 */
using System;
using System.Drawing;
using System.IO;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using System.Windows.Forms.DataVisualization.Charting;
using TORDAVAN.UserClient.Data.Blocks;
using System.Linq;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using System.Globalization;

namespace TORDAVAN.UserClient.Converter
{
    public class Function1D2Bitmap : MimeConverter
    {
        public const string _ClassIDString = "2e46c44f-a4b3-4036-a743-75e14e5ce906";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Function1D2Bitmap(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// Data is null when Convert2Byte rejects the blob, but MimeType is still set on the
        /// returned object.
        /// </summary>
        public override BlobData Convert(BlobData src)
        {
            return new BlobData
            {
                Data = Convert2Byte(src, DPI, Font, BMPWidth, BMPHeight),
                MimeType = "image/bitmap"
            };
        }

        /// <summary>
        /// The dpi argument is not read here; font scaling comes from DpiCorrection instead. The
        /// method returns null when the blob is not a Function1D or has no Y values.
        /// </summary>
        public static byte[] Convert2Byte(BlobData src, int dpi, Font font, int bmpWidth, int bmpHeight, bool useEMF = false)
        {
            // The as cast yields null for any other unpacked type, and function?.Y covers that
            // null together with a missing Y array.
            Function1D function = BlockData.TryUnpack(src, null) as Function1D;
            if (function?.Y == null || function.Y.Length < 1)
            { return null; }

            using (Chart chart = new Chart())
            {
                float featureScale = 1;
                float scaleX = featureScale * DpiCorrection.GetFontScaleCorrection(chart, useEMF);
                float lineScale = featureScale;
                Font defaultFnt = new Font(font.FontFamily, font.Size * scaleX, font.Style);
                // Labels use this font, one point smaller than defaultFnt, which is used for the
                // axis titles.
                Font fnt = new Font(font.FontFamily, (font.Size - 1) * scaleX, font.Style);


                using (ChartArea xyPlotArea = new ChartArea())
                using (Series dataSeries = new Series())
                {
                    chart.Size = new Size(bmpWidth, bmpHeight);

                    xyPlotArea.Name = "XYPlotArea";
                    xyPlotArea.Position.FromRectangleF(new RectangleF(0, 5, 100, 95));
                    xyPlotArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.DarkGray;
                    xyPlotArea.AxisX.LogarithmBase = 10;
                    xyPlotArea.AxisX.IsLogarithmic = function.XScaleLogarithmic;
                    xyPlotArea.AxisX.RoundAxisValues();
                    xyPlotArea.AxisX.Title = function.XLabel + " [" + function.XUnit.ToUnitString() + "]";
                    // This rounded minimum is only a default, because label positions or XMin
                    // further down may replace it.
                    xyPlotArea.AxisX.Minimum = CalculateAxisMinimum(function.X.From, function.X.To, function.XScaleLogarithmic);
                    //Set line widths for the axis, line and major tick marks.
                    xyPlotArea.AxisX.MajorGrid.LineWidth = (int)lineScale;
                    xyPlotArea.AxisX.LineWidth = (int)lineScale;
                    xyPlotArea.AxisX.MajorTickMark.LineWidth = (int)lineScale;

                    xyPlotArea.AxisX.LabelStyle.Font = fnt;

                    //Prevent axis label flipping if the data series changes.
                    xyPlotArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;
                    xyPlotArea.AxisX.TitleFont = defaultFnt;
                    //Set up the Y axis.
                    xyPlotArea.AxisY.LogarithmBase = 10;
                    xyPlotArea.AxisY.IsLogarithmic = function.YScaleLogarithmic;
                    xyPlotArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.DarkGray;
                    xyPlotArea.AxisY.LineWidth = (int)lineScale;
                    xyPlotArea.AxisY.MajorTickMark.LineWidth = (int)lineScale;
                    xyPlotArea.AxisY.MajorGrid.LineWidth = (int)lineScale;

                    xyPlotArea.AxisY.LabelStyle.Font = fnt;

                    xyPlotArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;
                    xyPlotArea.AxisY.TitleFont = defaultFnt;
                    if (function.YUnit == ResultUnit.None)
                        xyPlotArea.AxisY.Title = function.YLabel;
                    else
                        xyPlotArea.AxisY.Title = function.YLabel + " [" + function.YUnit.ToUnitString() + "]";

                    chart.ChartAreas.Add(xyPlotArea);

                    //Give the Series a name that the ChartArea will be bound to.
                    dataSeries.Name = "DataSeries";
                    dataSeries.ChartType = SeriesChartType.Line;
                    dataSeries.XValueType = ChartValueType.Auto;
                    dataSeries.BorderWidth = (int)lineScale;

                    chart.Series.Add(dataSeries);

                    // At least two positions are required because each label's width is taken from
                    // a neighbour: the first label uses the next position and every later label
                    // uses the previous one.
                    if (function.XlabelPositions != null && function.XlabelPositions.Length > 1)
                    {
                        xyPlotArea.AxisX.Minimum = function.XlabelPositions.Min();
                        xyPlotArea.AxisX.Maximum = function.XlabelPositions.Max();
                        for (int i = 0; i < function.XlabelPositions.Length; i++)
                        {
                            double v1 = function.XlabelPositions[i];
                            // On a logarithmic axis custom label bounds are in log10 units, so
                            // both positions are converted. Example for positions 10 and 100: i =
                            // 0 gives v1 = 1, v2 = 2 and w = 0.5, so the label spans 0.5 to 1.5.
                            double v2 = i > 0 ? function.XlabelPositions[i - 1] : function.XlabelPositions[i + 1];
                            if (function.XScaleLogarithmic)
                            {
                                v1 = Math.Log10(v1);
                                v2 = Math.Log10(v2);
                            }

                            double w = (v2 - v1) / 2;

                            var cl = new CustomLabel(v1 - w, v1 + w, function.XlabelPositions[i].ToString("0.######"), 0, LabelMarkStyle.Box, GridTickTypes.Gridline);

                            cl.ForeColor = Color.Black;
                            cl.GridTicks = GridTickTypes.All;

                            xyPlotArea.AxisX.CustomLabels.Add(cl);
                        }
                    }

                    // Unlike X, a single Y position is enough, because each Y label has a fixed
                    // width of one axis unit (one decade when logarithmic). The Min and Max of the
                    // positions become the Y range.
                    if (function.YlabelPositions != null && function.YlabelPositions.Length > 0)
                    {
                        xyPlotArea.AxisY.Minimum = function.YlabelPositions.Min();
                        xyPlotArea.AxisY.Maximum = function.YlabelPositions.Max();
                        foreach (var pos in function.YlabelPositions)
                        {
                            double v = pos;
                            if (function.YScaleLogarithmic)
                                v = Math.Log10(pos);
                            var cl = new CustomLabel(v - 0.5,v+0.5,
                               pos.ToString(CultureInfo.CurrentCulture), 0, LabelMarkStyle.Box, GridTickTypes.Gridline);

                            cl.ForeColor = Color.Black;
                            cl.GridTicks = GridTickTypes.TickMark;

                            xyPlotArea.AxisY.CustomLabels.Add(cl);

                        }
                    }

                    // extend axes range based on given config
                    if (!float.IsNaN(function.XMin))
                        xyPlotArea.AxisX.Minimum = function.XMin;
                    // A NaN in XMin or XMax means the value is not configured. A set value
                    // overrides both the computed minimum and the range taken from the label
                    // positions.
                    if (!float.IsNaN(function.XMax))
                        xyPlotArea.AxisX.Maximum = function.XMax;

                    // Both arrays are sized by Y, so one X value is produced for each Y sample.
                    float[] X = new float[function.Y.Length];
                    float[] Y = new float[function.Y.Length];
                    for (int i = 0; i < function.Y.Length; i++)
                    {
                        // X is not stored as an array, so value i is read through the enumerator
                        // returned by function.X. A new enumerator is requested for every point.
                        X[i] = function.X.GetEnumerator(true, 1e-07f).At(i);
                        Y[i] = function.Y[i];
                    }
                    // The series is looked up by the name assigned above and filled with the
                    // paired arrays in one call.
                    chart.Series["DataSeries"].Points.DataBindXY(X, Y);

                    chart.Invalidate();
                    MemoryStream ms = new MemoryStream();
                    if (useEMF)
                        chart.SaveImage(ms, ChartImageFormat.Emf);
                    else
                        chart.SaveImage(ms, ChartImageFormat.Bmp);

                    // ToArray copies the whole stream content, independent of the current stream
                    // position after SaveImage.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Rounds minValue down to a tidy axis start. When minValue &gt;= maxValue, maxValue is
        /// returned. On a log axis the value is floored to a power of ten, for example 37 becomes
        /// 10; zero or negative values are first clamped to float.Epsilon. On a linear axis a zero
        /// minimum stays 0. Otherwise the minimum is floored to a multiple of the power of ten of
        /// the span: with min 123 and max 987 the span is 864, oom is 2, x is 1.23, and the result
        /// is 100. With min -37 and max 50 the result is -40.
        /// </summary>
        private static float CalculateAxisMinimum(float minValue, float maxValue, bool logarithmic)
        {
            if (minValue >= maxValue)
            { return maxValue; }

            if (logarithmic)
            {
                if (minValue < float.Epsilon)
                    minValue = float.Epsilon;
                double oom = Math.Floor(Math.Log10(minValue));
                return (float)(Math.Pow(10, oom));
            }
            else
            {
                if (minValue == 0)
                {
                    return 0;
                }
                double oom = Math.Floor(Math.Log10(maxValue - minValue));
                double x = minValue / Math.Pow(10, oom);
                return (float)(Math.Floor(x) * Math.Pow(10, oom));
            }
        }
    }
}
