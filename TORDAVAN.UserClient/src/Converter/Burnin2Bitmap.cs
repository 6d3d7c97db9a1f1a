/*
 * Renders a Burnin data block as a BMP chart on a black background of BMPWidth by BMPHeight
 * pixels. It unpacks the source blob and rescales the samples to percent change from the first
 * positive sample. It then draws a dotted grid with axis labels, optional start and interim
 * markers, an optional tolerance box and the sample curve. Grid spacing on both axes comes from
 * getStepSize, which picks a round 1-2-5 step for a requested number of intervals. All shapes are
 * built in one world space, where x is the sample index shifted by one x step and y is the percent
 * value minus ymin; a single matrix then maps that space to pixels, flipped so larger values
 * appear higher. Input that does not unpack as Burnin yields default(BlobData).
 */
using System;

using System.Drawing;

namespace TORDAVAN.UserClient.Converter
{
    using System.Reflection;

    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;

    using log4net;

    using TORDAVAN.UserClient.Data.Blocks;

    
    public class Burnin2Bitmap : MimeConverter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID("36b0fe90-f522-42c1-a3be-9a22e6b234ab");

        public Burnin2Bitmap(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// Returns a blob of type "image/bitmap". It writes the normalized values back into en
        /// through its indexer, so the tolerance box and the plot further down read percentages,
        /// not raw samples. Samples are drawn only up to SampleIndex, while the x axis always spans
        /// en.Length - 1.
        /// </summary>
        public override BlobData Convert(BlobData src)
        {
            Burnin en = BlockData.TryUnpack(src) as Burnin;
            if (en != null)
            {
                Bitmap retVal = new Bitmap(BMPWidth, BMPHeight);
                SolidBrush redBrush = new SolidBrush(Color.Red);

                using (Graphics gr = Graphics.FromImage(retVal))
                {
                    float ymin = 0;
                    float ymax = 0;

                    // Normalization only happens when SampleIndex is positive; otherwise ymin and
                    // ymax stay 0 and only the border of 10 sets the y range.
                    if (0 < en.SampleIndex)
                    {
                        int i = 0;
                        float startValue = en[i];

                        // Skips leading samples below 1e-10 so the division below never uses a
                        // zero or near-zero base. If no such sample exists up to SampleIndex, the
                        // loop stops with startValue still below the threshold, and the check
                        // below then skips normalization.
                        while (startValue < 0.0000000001)
                        {
                            i++;
                            if (i > en.SampleIndex)
                            {
                                break;
                            }
                            startValue = en[i];
                        }
                        if (0.0000000001 < startValue)
                        {
                            for (int j = i; j <= en.SampleIndex; j++)
                            {
                                // Percent change from the first usable sample: with startValue 50,
                                // a sample of 55 becomes 10 and one of 45 becomes -10. Samples
                                // before index i stay raw. Because ymin and ymax start at 0, the
                                // range always includes 0.
                                en[j] = (en[j] / startValue) * 100.0f - 100.0f;
                                if (en[j] < ymin)
                                {
                                    ymin = en[j];
                                }
                                if (ymax < en[j])
                                {
                                    ymax = en[j];
                                }
                            }
                        }
                    }

                    //add border +/-10
                    float border = 10;
                    ymax += border;
                    ymin -= border;

                    int mxmax = en.Length - 1;
                    // sizeX is the vertical span, not a width; worldWidth and worldHeigth only
                    // feed the error log below.
                    float sizeX = ymax - ymin;
                    float worldWidth = ymax;
                    float worldHeigth = ymin;
                    // Each step is the largest 1-2-5 value that still leaves more than the
                    // requested number of intervals (10 across, 5 up) over the span, as long as
                    // the span exceeds 1e-5 times that number.
                    float mxStep = this.getStepSize(0.01f, mxmax, 10f); ;
                    float mxSet = mxStep;
                    float myStep = this.getStepSize(0.01f, sizeX, 5f); ;

                    // Example: en.Length 101 gives mxmax 100 and mxStep 5, so mstep is 20 vertical
                    // grid lines.
                    int mstep = (int)System.Math.Floor(mxmax / mxStep);
                    int mmax = (int)System.Math.Floor(sizeX / myStep);
                    // Snaps the y range to whole steps. With ymin -10, ymax 30 and myStep 5, mmax
                    // is 8, sizeX becomes 45 and ymin stays -10; a ymin of -12 would be floored to
                    // -15. From here on, y coordinates are measured from this ymin, so world y 0
                    // is the bottom edge and sizeX the top.
                    sizeX = myStep * (mmax + 1);
                    ymin = (float)(System.Math.Floor(ymin / myStep) * myStep);
                    ymax = ymin + sizeX;

                    System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Alternate);

                    PointF[] pf = new PointF[mstep];
                    string[] xaxisLabel = new string[mstep];
                    float mx = 0;
                    for (int i = 0; i < mstep; i++)
                    {
                        // Every x coordinate, for the grid and the data alike, is shifted right by
                        // mxSet (one x step), which leaves a margin left of sample 0. The lines
                        // reach 10 units past both ends of the y range, so they cover the full
                        // image height.
                        pf[i].X = mx + mxSet;
                        pf[i].Y = 0;
                        // Labels count down: the line at x = mx + mxSet is labeled mxmax - mx.
                        // With mxmax 100 and mxStep 5, the first line reads "100.0" and the next
                        // "95.0".
                        xaxisLabel[i] = (mxmax - mx).ToString("0.0");
                        gp.StartFigure();
                        gp.AddLine(pf[i].X, -10, pf[i].X, sizeX + 10);
                        mx += mxStep;
                    }
                    //y axis numbers
                    PointF[] pfY = null;
                    string[] yaxisLabel = null;
                    // Allocating an array with a negative count throws. The catch logs the y range
                    // and step values that produced mmax and then rethrows, so Convert fails
                    // instead of returning an image.
                    try
                    {
                        pfY = new PointF[mmax];
                        yaxisLabel = new string[mmax];
                    }
                    catch (Exception iex)
                    {
                        Log.Error($"Absturz wg mstep={mmax} <= ymax:{ymax}-ymin:{ymin} : worldheigt={(worldWidth - worldHeigth)} / ystep={myStep} sampleIndex={en.SampleIndex}");
                        Log.Error(iex);
                        throw;
                    }

                    float my = ymin + myStep;
                    for (int i = 0; i < mmax; i++)
                    {
                        pfY[i].X = 0;
                        // Horizontal lines start one step above ymin and are positioned relative
                        // to ymin, while each label shows the percent value itself.
                        pfY[i].Y = my - ymin;
                        yaxisLabel[i] = my.ToString("0.0");
                        gp.StartFigure();
                        gp.AddLine(-10, pfY[i].Y, mxmax + mxSet + 10, pfY[i].Y);
                        my += myStep;
                    }

                    // World x from 0 to mxmax + mxSet fills the bitmap width, and world y from 0
                    // to sizeX fills its height.
                    float factorWidth = BMPWidth / (mxmax + mxSet);
                    float factorHeigth = BMPHeight / (sizeX);

                    System.Drawing.Drawing2D.Matrix fd = new System.Drawing.Drawing2D.Matrix();
                    // Matrix operations prepend by default, so points are scaled first and then
                    // shifted: (x, y) becomes (x * factorWidth, BMPHeight - y * factorHeigth).
                    // This puts y 0 on the bottom row and turns the axis upward. pf and pfY are
                    // converted in place to pixel positions, which the label placement below
                    // relies on.
                    fd.Translate(0, (float)(BMPHeight));
                    fd.Scale(factorWidth, -factorHeigth);
                    gp.Transform(fd);
                    fd.TransformPoints(pf);
                    fd.TransformPoints(pfY);
                    gr.Clear(Color.Black);
                    Pen dashPen = new Pen(Color.Green, 2);
                    Font font = new Font("Microsoft sans serif", 10, FontStyle.Bold, GraphicsUnit.Point);
                    StringFormat sf = new StringFormat(StringFormatFlags.NoClip | StringFormatFlags.FitBlackBox);

                    dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    gr.DrawPath(dashPen, gp);

                    // time axes
                    gp = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Alternate);
                    // The markers at IndexStart and IndexInterim are each drawn only for a
                    // positive index; they run from one y step above the bottom to beyond the top.
                    if (0 < en.IndexStart)
                    {
                        mx = en.IndexStart + mxSet;
                        gp.StartFigure();
                        gp.AddLine(mx, myStep, mx, sizeX + 10);
                    }
                    if (0 < en.IndexInterim)
                    {
                        mx = en.IndexInterim + mxSet;
                        gp.StartFigure();
                        gp.AddLine(mx, myStep, mx, sizeX + 10);
                    }
                    gp.Transform(fd);
                    dashPen.Color = Color.Orange;
                    gr.DrawPath(dashPen, gp);
                    dashPen.Color = Color.Orange;
                    // The pen stays orange but becomes solid; its Brush supplies the label color
                    // below.
                    dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                    //y axis values
                    RectangleF rf = new RectangleF();
                    rf.Height = font.Height;
                    rf.Width = 50;
                    for (int i = 0; i < pfY.Length; i++)
                    {
                        // pfY X is 0 after the transform, so y labels sit at the left edge, with
                        // the bottom of their box on the grid line.
                        rf.X = pfY[i].X;
                        rf.Y = pfY[i].Y - font.Height;
                        gr.DrawString(yaxisLabel[i], font, dashPen.Brush, rf, sf);
                    }
                    // xaxes values
                    if (1 < pf.Length && !string.IsNullOrEmpty(xaxisLabel[0]))
                    {
                        int i = 0;
                        int iStep = 2;
                        SizeF labelSize = gr.MeasureString(xaxisLabel[0], font);
                        float xDelta = pf[1].X - pf[0].X;
                        if (0.0 < xDelta)
                        {
                            iStep = (int)(System.Math.Floor(labelSize.Width / xDelta) + 1.1);
                        }
                        sf.LineAlignment = StringAlignment.Center;
                        for (i = 0; i < pf.Length; i++)
                        {
                            if (0 == (i % iStep))
                            {
                                // Centers each label on its line; pf Y is the bottom row after the
                                // transform, so labels sit just above the lower edge.
                                rf.X = pf[i].X - labelSize.Width / 2.0f;
                                rf.Y = pf[i].Y - font.Height;
                                gr.DrawString(xaxisLabel[i], font, dashPen.Brush, rf, sf);
                            }
                        }
                    }

                    //draw data
                    if (0 < en.SampleIndex)
                    {
                        // i is the number of plotted samples, indices 0 through SampleIndex.
                        int i = en.SampleIndex + 1;
                        // annotations
                        dashPen = new Pen(Color.Green, 2);
                        if (0 < en.ToleranceCount && 0 < en.ToleranceIndex)
                        {
                            //calc box
                            float valueMin = float.MaxValue;
                            float valueMiddle = 0;
                            float valueMax = float.MinValue;
                            // The box covers the last ToleranceIndex samples, ending at
                            // SampleIndex. If ToleranceIndex is larger than SampleIndex + 1,
                            // iStart is held at 0.
                            int iStart = System.Math.Max(0, i - en.ToleranceIndex);
                            for (int j = iStart; j < i; j++)
                            {
                                if (en[j] < valueMin)
                                {
                                    valueMin = en[j];
                                }
                                if (valueMax < en[j])
                                {
                                    valueMax = en[j];
                                }
                            }
                            // No box is drawn when every sample in the window is equal, which
                            // includes a one-sample window.
                            if (valueMin < valueMax)
                            {
                                valueMiddle = (valueMin + valueMax) / 2.0f;
                                float mdiff = System.Math.Abs(valueMax - valueMin);
                                float dtol = en.TolerancePerc;
                                float dtolH = dtol / 2.0f;
                                // dtol is the box height, in the same percent units as the
                                // samples. When the window's range exceeds it, the box centers on
                                // the last sample but is pulled in so it stays between valueMin
                                // and valueMax. With min 0, max 10 and dtol 4, a last sample of 7
                                // gives a middle of 8 (box 6..10), 5 keeps 5, and 3 gives 2 (box
                                // 0..4). Otherwise the box centers on the window's midpoint.
                                if (dtol < mdiff)
                                {
                                    valueMiddle = en[i - 1];
                                    if (valueMax - dtol < valueMiddle)
                                    {
                                        valueMiddle = valueMax - dtolH;
                                    }
                                    else if (valueMiddle < valueMin + dtol)
                                    {
                                        valueMiddle = valueMin + dtolH;
                                    }
                                }
                                // Seven points trace the box as one closed line: from the middle
                                // of the left edge up, across the top, down the right side, back
                                // along the bottom and up to the start. The box is ToleranceCount
                                // - 1 samples wide. Its left edge uses i - ToleranceIndex
                                // directly, not the clamped iStart.
                                PointF[] pfTol = new PointF[7];
                                pfTol[0].X = i - en.ToleranceIndex;
                                pfTol[0].Y = valueMiddle;
                                pfTol[1].X = pfTol[0].X;
                                pfTol[1].Y = valueMiddle + dtolH;
                                pfTol[2].X = pfTol[0].X + en.ToleranceCount - 1;
                                pfTol[2].Y = pfTol[1].Y;
                                pfTol[3].X = pfTol[2].X;
                                pfTol[3].Y = pfTol[0].Y;
                                pfTol[4].X = pfTol[2].X;
                                pfTol[4].Y = valueMiddle - dtolH;
                                pfTol[5].X = pfTol[0].X;
                                pfTol[5].Y = pfTol[4].Y;
                                pfTol[6].X = pfTol[0].X;
                                pfTol[6].Y = pfTol[0].Y;

                                //me box
                                for (int l = 0; l < pfTol.Length; l++)
                                {
                                    // Applies the same mxSet shift and ymin offset as the grid, so
                                    // the shared matrix maps the box into place.
                                    pfTol[l].X += mxSet;
                                    pfTol[l].Y -= ymin;
                                }
                                fd.TransformPoints(pfTol);
                                dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                dashPen.Color = Color.Red;
                                gr.DrawLines(dashPen, pfTol);
                            }
                        }

                        // data plot
                        PointF[] pfs = new PointF[i];
                        // Plots every sample from index 0, including leading raw samples that were
                        // below the normalization threshold.
                        for (int j = 0; j < pfs.Length; j++)
                        {
                            pfs[j].X = j + mxSet;
                            pfs[j].Y = en[j] - ymin;
                        }
                        fd.TransformPoints(pfs);
                        dashPen.Color = Color.Yellow;
                        dashPen.Width = 0.01f;
                        dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                        gr.DrawLines(dashPen, pfs);
                    }
                }

                // retVal is created by new above, so this branch runs whenever en unpacked. The
                // bitmap is disposed after its bytes have been copied out.
                if (retVal != null)
                {
                    BlobData retBlob = new BlobData("image/bitmap");
                    System.IO.MemoryStream mem = new System.IO.MemoryStream();
                    retVal.Save(mem, System.Drawing.Imaging.ImageFormat.Bmp);
                    retVal.Dispose();
                    retBlob.Data = mem.ToArray();
                    return retBlob;
                }
            }
            return default(BlobData);
        }

        /// <summary>
        /// Picks a round grid step from the series 1e-5, 2e-5, 5e-5, 1e-4 and so on, multiplying by
        /// 2, 2.5 and 2 in turn, starting at 10^(floor(log10(minval)) - 3), which is 1e-5 for
        /// minval 0.01. It returns the value just before step * stepcount reaches abs(width): for
        /// width 40 and stepcount 5 the loop stops at 10 and returns 5. If the loop never runs, the
        /// starting value is returned; a negative width negates the result.
        /// </summary>
        private float getStepSize(float minval, float width, float stepcount)
        {
            float mwidth = (float)System.Math.Abs(width);
            int noffset = (int)System.Math.Floor(System.Math.Log10(minval)) - 3;
            float rval = (float)System.Math.Pow(10.0f, noffset);
            float rval2 = rval;
            int i = 1;
            while (rval * stepcount < mwidth)
            {
                rval2 = rval;
                if (i == 2)
                {
                    rval *= 2.5f;
                }
                else
                {
                    rval *= 2.0f;
                }
                i++;
                if (3 < i)
                {
                    i = 1;
                }
            }
            rval = rval2;
            if (width < 0)
            {
                rval = -rval;
            }
            return rval;
        }
    }
}
