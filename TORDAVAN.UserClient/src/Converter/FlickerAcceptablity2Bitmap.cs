using System;
using System.Drawing;
using System.IO;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using System.Windows.Forms.DataVisualization.Charting;
using Tools.Lighting.Flicker;
using System.Globalization;

namespace TORDAVAN.UserClient.Converter
{
    /// <summary>
    /// Renders an 8-byte flicker measurement as an acceptability map: coloured acceptance bands,
    /// the measured point on top and a colour legend below. Produces null if the input does not
    /// have exactly that length or rendering fails.
    /// </summary>
    public class FlickerAcceptablity2Bitmap : MimeConverter
    {
        public const string _ClassIDString = "71216d84-7421-465c-85bf-1094eb9163c0";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public FlickerAcceptablity2Bitmap(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The result is always labelled as a bitmap, because Convert2Byte is called here without
        /// useEMF.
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
        /// Any exception is written to the console and turns into a null result, so callers must
        /// handle null. The returned bytes are in EMF format when useEMF is set, and BMP otherwise.
        /// </summary>
        public static byte[] Convert2Byte(BlobData src, int dpi, Font font, int bmpWidth, int bmpHeight, bool useEMF = false)
        {
            // There are nine level boundaries but only eight colours. Band i lies between
            // isoValue[i] and isoValue[i+1] and uses isoColors[i], so the two arrays must keep
            // this off-by-one relationship.
            double[] isoValue = { -2.0, -1.5, -1.0, -0.5, 0.0, 0.5, 1.0, 1.5, 2.0 };
            Color[] isoColors = {Color.DarkRed, Color.FromArgb(200,0,0), Color.Red,Color.OrangeRed, Color.DarkOrange,
                                 Color.Orange,Color.Yellow,Color.White };

            try
            {
                // The payload holds two 4-byte floats: percent flicker at offset 0 and flicker
                // frequency at offset 4.
                if (src.Data.Length != 8)
                { return null; }

                float percentFlicker = BitConverter.ToSingle(src.Data, 0);
                float flickerFrequency = BitConverter.ToSingle(src.Data, 4);

                Chart chart = new Chart();
                using (chart)
                {
                    float featureScale = 1;
                    // Only font sizes are DPI-corrected. Line widths keep featureScale, so with a
                    // value of 1 they stay at one pixel.
                    float scaleX = featureScale * DpiCorrection.GetFontScaleCorrection(chart, useEMF);
                    float lineScale = featureScale;
                    Font defaultFnt = new Font(font.FontFamily, font.Size * scaleX, font.Style);
                    // Tick labels are drawn one point smaller than axis titles. A font size of 1
                    // or less would give a zero or negative size here.
                    Font fnt = new Font(font.FontFamily, (font.Size - 1) * scaleX, font.Style);
                    chart.Size = new Size(bmpWidth, bmpHeight);

                    using (var PercentFlickerPlotArea = new ChartArea())
                    using (var FlickerPercentDataPlotArea = new ChartArea())
                    using (var legendArea = new ChartArea())
                    {
                        chart.ChartAreas.Add(PercentFlickerPlotArea);
                        chart.ChartAreas.Add(FlickerPercentDataPlotArea);
                        chart.ChartAreas.Add(legendArea);

                        // The order matters. InitializeDataChart and InitializeLegend copy axis
                        // settings, fonts and the position from the background area, so it has to
                        // be configured first.
                        InitializeBackgroundChart(PercentFlickerPlotArea, lineScale, defaultFnt, fnt);
                        InitializeDataChart(FlickerPercentDataPlotArea, PercentFlickerPlotArea);
                        InitializeLegend(legendArea, PercentFlickerPlotArea, isoColors);

                        // Series are bound to areas by the names "Background", "Acceptance" and
                        // "Legend", and those names are assigned in the Initialize calls above.
                        GenerateBackgroundChart(isoValue, chart, isoColors);
                        GenerateAcceptabilityChart(flickerFrequency, percentFlicker, lineScale, chart);
                        int[] xAxisLabels = { 30, 100, 300, 1000, 3000 };
                        foreach (var x in xAxisLabels)
                        {
                            // On a logarithmic axis, custom label positions are given in log10
                            // units. A width of ±0.5 centres each label on its value; for example,
                            // 100 covers 1.5 to 2.5.
                            var v1 = new CustomLabel(Math.Log10(x) - 0.5, Math.Log10(x) + 0.5, x.ToString(CultureInfo.InvariantCulture), 0, LabelMarkStyle.Box, GridTickTypes.Gridline);
                            var v2 = new CustomLabel(Math.Log10(x) - 0.5, Math.Log10(x) + 0.5, x.ToString(CultureInfo.InvariantCulture), 0, LabelMarkStyle.Box, GridTickTypes.Gridline);
                            // Both areas receive the same labels so that they reserve identical
                            // label space and their plot rectangles stay aligned. Only the
                            // overlaid data area shows the labels and grid.
                            v1.ForeColor = Color.Transparent;
                            v1.GridTicks = GridTickTypes.None;
                            v2.ForeColor = Color.Black;
                            v2.GridTicks = GridTickTypes.All;
                            PercentFlickerPlotArea.AxisX.CustomLabels.Add(v1);
                            FlickerPercentDataPlotArea.AxisX.CustomLabels.Add(v2);
                        }

                        // The legend is positioned relative to legendArea.Position, which
                        // InitializeLegend has already set.
                        GenerateLegend(isoColors, chart, isoValue, legendArea, fnt);

                        chart.Invalidate();
                        MemoryStream ms = new MemoryStream();
                        if (useEMF)
                            chart.SaveImage(ms, ChartImageFormat.Emf);
                        else
                            chart.SaveImage(ms, ChartImageFormat.Bmp);

                        return ms.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: Create flicker acceptability chart failed. {0}", e);
            }
            return null;
        }

        /// <summary>
        /// The series name is the acceptance value formatted to one decimal, and that name is what
        /// the legend shows for the point.
        /// </summary>
        private static void GenerateAcceptabilityChart(float flickerFrequency, float percentFlicker, float lineScale, Chart chart)
        {
            Series acsFlicker = new Series();
            acsFlicker.Name = FlickerAcceptance.Acceptance(flickerFrequency, percentFlicker).ToString("0.0");
            acsFlicker.ChartType = SeriesChartType.Point;
            acsFlicker.XValueType = ChartValueType.Auto;
            acsFlicker.MarkerColor = Color.White;
            acsFlicker.MarkerStyle = MarkerStyle.Circle;
            acsFlicker.MarkerSize = (int)(11 * lineScale);
            acsFlicker.MarkerBorderColor = Color.Black;
            acsFlicker.MarkerBorderWidth = (int)(2 * lineScale);
            acsFlicker.ChartArea = "Acceptance";

            chart.Series.Add(acsFlicker);

            // Values outside 30–3000 are drawn at 29 or 3100, just beyond the 30–3001 axis range,
            // rather than being dropped.
            if (flickerFrequency < 30)
            { flickerFrequency = 29; }
            if (flickerFrequency > 3000)
            { flickerFrequency = 3100; }

            acsFlicker.Points.AddXY(flickerFrequency, percentFlicker);
        }

        private static void GenerateLegend(Color[] isoColors, Chart chart, double[] isoValues, ChartArea legendArea, Font labelFont)
        {
            //Create an entry in the legend for each unique value in the color map.
            foreach (Color c in isoColors)
            {
                // Each colour becomes one stacked bar segment of height 1. Segment i therefore
                // spans 0-based Y values i to i+1 in the legend area.
                Series goodBad = new Series();
                goodBad["PointWidth"] = "1";
                goodBad.ChartType = SeriesChartType.StackedBar;
                goodBad.Points.Add(1);
                goodBad.Color = c;
                goodBad.BorderColor = Color.Gray;
                goodBad.ChartArea = "Legend";
                goodBad.IsVisibleInLegend = false;

                chart.Series.Add(goodBad);
            }
            //Create a custom label for each floating-point
            //range between two consecutive entries in the series.
            int axisScale = 1;
            // Each boundary value is centred on the integer Y position where two segments meet.
            // For example, label 0.0 sits at Y=4, between the fourth and fifth colours.
            for (int i = 0; i < isoValues.Length; i++)
            {
                var cl = new CustomLabel(i - 0.5,
                    i + 0.5, isoValues[i].ToString("0.0"), 0,
                    LabelMarkStyle.SideMark);

                cl.ForeColor = Color.Black;
                cl.GridTicks = GridTickTypes.TickMark;

                legendArea.AxisY.CustomLabels.Add(cl);
            }
            // These descriptive labels go on the second label row (row 1). Each spans two units,
            // centred on the first boundary, the middle boundary and the last boundary.
            var cl0 = new CustomLabel(0 - axisScale, axisScale, "very unacceptable",
                1, LabelMarkStyle.SideMark);
            cl0.ForeColor = Color.Black;
            cl0.GridTicks = GridTickTypes.TickMark;
            legendArea.AxisY.CustomLabels.Add(cl0);
            // (9 - 1) / 2 is integer division, giving 4. With an even number of values this would
            // round down and no longer hit the middle boundary.
            var cl1 = new CustomLabel((isoValues.Length - 1) / 2 - axisScale, (isoValues.Length - 1) / 2 + axisScale, "neutral",
                1, LabelMarkStyle.SideMark);
            cl1.ForeColor = Color.Black;
            cl1.GridTicks = GridTickTypes.TickMark;
            legendArea.AxisY.CustomLabels.Add(cl1);
            var cl2 = new CustomLabel(isoValues.Length - 1 - axisScale, isoValues.Length - 1 + axisScale, "very acceptable",
                1, LabelMarkStyle.SideMark);
            cl2.ForeColor = Color.Black;
            cl2.GridTicks = GridTickTypes.TickMark;
            legendArea.AxisY.CustomLabels.Add(cl2);

            chart.Legends.Add("LegendISO");

            //Place the legend to the right of the legend chart area.
            chart.Legends["LegendISO"].Position = new ElementPosition(legendArea.Position.X + legendArea.Position.Width + 5, legendArea.Position.Y, 10, legendArea.Position.Height * 2 / 3);
            //The legend inherits the color map's font.
            chart.Legends["LegendISO"].Font = labelFont;
            //The legend has no back color.
            chart.Legends["LegendISO"].BackColor = System.Drawing.Color.Transparent;
            // The legend width of 10 is in chart percent. Its height is two-thirds of the legend
            // area's height.
            chart.Legends["LegendISO"].Alignment = StringAlignment.Far;
        }

        /// <summary>
        /// The legend area occupies the band of the chart from 82% to 98% vertically, below the
        /// plot area, which ends at 80%.
        /// </summary>
        private static void InitializeLegend(ChartArea legendArea, ChartArea metricChartArea, Color[] isoColors)
        {
            legendArea.Name = "Legend";

            //Disable the background of the chart area.
            legendArea.BackColor = System.Drawing.Color.Transparent;

            //Position the area to occupy the lower part of the chart.
            legendArea.Position.FromRectangleF(new RectangleF(15, 82, 60, 16));

            //Disable the axes' major grid lines. If they display,
            //they will look like part of the legend.
            legendArea.AxisX.MajorGrid.Enabled = false;

            //Fix the scale range to counter "auto" scaling behavior in new data.
            legendArea.AxisX.Minimum = 0.35;
            // A fixed X range stops the single bar category from being stretched by auto-scaling.
            legendArea.AxisX.Maximum = 1.7;

            //The font is inherited from the map set chart area.
            legendArea.AxisX.LabelStyle.Font = metricChartArea.AxisX.LabelStyle.Font;

            //Prevent axis label flipping if the data series changes.
            legendArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;

            //Set line widths for the axis, line and major tick marks.
            legendArea.AxisX.LineWidth = metricChartArea.AxisX.LineWidth;
            legendArea.AxisX.MajorTickMark.LineWidth = metricChartArea.AxisX.MajorTickMark.LineWidth;

            // With the X axis hidden, only the Y axis and its custom labels show next to the
            // colour bars.
            legendArea.AxisX.Enabled = AxisEnabled.False;

            legendArea.AxisY.MajorGrid.Enabled = false;
            legendArea.AxisY.Minimum = -0.1;
            // The range -0.1 to length + 0.1 (−0.1 to 8.1 here) leaves a small margin around the
            // stacked bars. This keeps the labels at 0 and 8 inside the area.
            legendArea.AxisY.Maximum = isoColors.Length + 0.1;
            legendArea.AxisY.LabelStyle.Font = metricChartArea.AxisX.LabelStyle.Font;
            legendArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;
            legendArea.AxisY.LineWidth = metricChartArea.AxisY.LineWidth;
            legendArea.AxisY.MajorTickMark.LineWidth = metricChartArea.AxisY.MajorTickMark.LineWidth;
            legendArea.AxisY.LineColor = System.Drawing.Color.Transparent;
            // The axis line and ticks are made transparent so that only the labels remain visible.
            legendArea.AxisY.MajorTickMark.LineColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Fills one area series per band, from each band's lower boundary curve up to 100%. Later
        /// series paint over earlier ones, which leaves each band visible between two curves.
        /// </summary>
        private static void GenerateBackgroundChart(double[] isoValue, Chart chart, Color[] isoColors)
        {
            for (int i = 0; i < isoValue.Length - 1; i++)
            {
                // The lowest level (-2.0) gets no series. Its region is shown by the DarkRed back
                // colour of the background area.
                if (!(isoValue[i] < -1.6))
                {
                    Series background = new Series();
                    background.ChartType = SeriesChartType.Area;
                    background.XValueType = ChartValueType.Auto;
                    background.BorderColor = isoColors[i];
                    background.Color = isoColors[i];
                    background.IsVisibleInLegend = false;

                    // The curve starts at frequency 1 and ends at (10000, 100). This makes the
                    // filled area extend past both ends of the 30–3001 axis.
                    background.Points.AddXY(1, FlickerAcceptance.PercentFlicker(isoValue[i], 1));
                    for (int j = 1; j <= 100; j++)
                    {
                        double ff = FlickerAcceptance.FlickerFrequency(isoValue[i], (double)j);
                        // Frequencies of 1 or less are skipped, because a logarithmic axis cannot
                        // place values at or below zero.
                        if (ff > 1)
                            background.Points.AddXY(ff, j);
                    }
                    background.Points.AddXY(10000, 100);

                    background.ChartArea = "Background";
                    chart.Series.Add(background);
                }
            }
        }

        /// <summary>
        /// This area is laid exactly over the background area with a transparent back colour. Its
        /// axes must therefore copy the background's scale, or the point would not match the bands.
        /// </summary>
        private static void InitializeDataChart(ChartArea dataChartArea, ChartArea metricChartArea)
        {
            //Give the chart area a name that the Series will be bound to.
            dataChartArea.Name = "Acceptance";

            //Set uniform grid attributes for both axes.
            dataChartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.DarkSlateGray;
            dataChartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.DarkSlateGray;

            //Disable axes' titles because they can't be bound to.
            dataChartArea.AxisX.Title = " ";
            dataChartArea.AxisY.Title = " ";

            //Disable the background of the chart area.
            dataChartArea.BackColor = System.Drawing.Color.Transparent;

            //Position the chart area over the background chart area.
            dataChartArea.Position = metricChartArea.Position;

            //Set the axes' scales.
            dataChartArea.AxisX.LogarithmBase = metricChartArea.AxisX.LogarithmBase;
            dataChartArea.AxisX.IsLogarithmic = metricChartArea.AxisX.IsLogarithmic;
            dataChartArea.AxisX.Minimum = metricChartArea.AxisX.Minimum;
            dataChartArea.AxisX.Maximum = metricChartArea.AxisX.Maximum;

            //Copy line width settings, tick marks, grid lines, and
            //axis labels from the map set chart area
            dataChartArea.AxisX.MajorGrid.LineWidth = metricChartArea.AxisX.MajorGrid.LineWidth;
            dataChartArea.AxisX.LineWidth = metricChartArea.AxisX.LineWidth;
            dataChartArea.AxisX.MajorTickMark.LineWidth = metricChartArea.AxisX.MajorTickMark.LineWidth;
            dataChartArea.AxisX.LabelStyle.Font = metricChartArea.AxisX.LabelStyle.Font;

            //Prevent axis label flipping if the data series changes.
            dataChartArea.AxisX.LabelAutoFitStyle = metricChartArea.AxisX.LabelAutoFitStyle;

            //Copy the axis title's font from the map set
            //chart area.
            dataChartArea.AxisX.TitleFont = metricChartArea.AxisX.TitleFont;

            //Set the axes' scales.
            dataChartArea.AxisY.Minimum = metricChartArea.AxisY.Minimum;
            dataChartArea.AxisY.Maximum = metricChartArea.AxisY.Maximum;
            dataChartArea.AxisY.LabelStyle.Format = metricChartArea.AxisY.LabelStyle.Format;

            //Copy line width settings, tick marks, grid lines, and
            //axis labels from the map set chart area
            dataChartArea.AxisY.LineWidth = metricChartArea.AxisY.LineWidth;
            dataChartArea.AxisY.MajorTickMark.LineWidth = metricChartArea.AxisY.MajorTickMark.LineWidth;
            dataChartArea.AxisY.MajorGrid.LineWidth = metricChartArea.AxisY.MajorGrid.LineWidth;

            dataChartArea.AxisY.LabelStyle.Font = metricChartArea.AxisY.LabelStyle.Font;

            dataChartArea.AxisY.LabelAutoFitStyle = metricChartArea.AxisY.LabelAutoFitStyle;

            dataChartArea.AxisY.TitleFont = metricChartArea.AxisY.TitleFont;
        }

        private static void InitializeBackgroundChart(ChartArea metricChartArea, float lineScale, Font defaultFont, Font labelFont)
        {
            metricChartArea.Name = "Background";

            //Fill the background of the chart area.
            metricChartArea.BackColor = System.Drawing.Color.DarkRed;

            //Position the chart area to leave space for the title and legend.
            metricChartArea.Position.FromRectangleF(new RectangleF(0, 5, 100, 75));

            //Set up a logarithmic X axis
            metricChartArea.AxisX.MajorGrid.Enabled = false;
            metricChartArea.AxisX.LogarithmBase = 10;
            metricChartArea.AxisX.IsLogarithmic = true;
            metricChartArea.AxisX.Title = "Flicker frequency [Hz]";
            metricChartArea.AxisX.Minimum = 30;
            // 3001 rather than 3000 keeps the 3000 label and gridline inside the axis range.
            metricChartArea.AxisX.Maximum = 3001;

            //Set line widths for the axis, line and major tick marks.
            metricChartArea.AxisX.MajorGrid.LineWidth = (int)lineScale;
            metricChartArea.AxisX.LineWidth = (int)lineScale;
            metricChartArea.AxisX.MajorTickMark.LineWidth = (int)lineScale;

            metricChartArea.AxisX.LabelStyle.Font = labelFont;

            //Prevent axis label flipping if the data series changes.
            metricChartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;
            metricChartArea.AxisX.TitleFont = defaultFont;

            //Set up a simple Y axis.
            metricChartArea.AxisY.IsLogarithmic = false;
            metricChartArea.AxisY.Minimum = 0;
            metricChartArea.AxisY.Maximum = 100;
            // The "#" format shows whole numbers without decimals. Note that it renders 0 as an
            // empty string.
            metricChartArea.AxisY.LabelStyle.Format = "#";
            metricChartArea.AxisY.Title = "Flicker percent [%]";

            //Set line widths for the axis, line and major tick marks.
            metricChartArea.AxisY.LineWidth = (int)lineScale;
            metricChartArea.AxisY.MajorTickMark.LineWidth = (int)lineScale;
            metricChartArea.AxisY.MajorGrid.LineWidth = (int)lineScale;

            metricChartArea.AxisY.LabelStyle.Font = labelFont;

            metricChartArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.LabelsAngleStep30;
            metricChartArea.AxisY.TitleFont = defaultFont;
        }
    }
}
