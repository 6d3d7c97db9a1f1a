/*
 * Parses a text grid with one number per line: a horizontal count, a vertical count, that many
 * horizontal and then vertical positions, and then the values with x varying fastest. Positions
 * must be evenly spaced, and the first position, step and last position of each axis define the
 * grid, which is initialised with distance 25 and then given unit EdCD. Value lines are parsed
 * through ReadFloat with the invariant culture. A truncated file or unparsable field becomes a
 * format exception, and other stream errors an I/O exception.
 */
using System;
using System.Globalization;
using System.IO;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using Type = VELNENEX.Core.Types.Type;

namespace TORDAVAN.UserClient.GridDataImport
{
    public class LvkImportFormat : IGridDataImportFormat
    {
        public string DefaultExtension => "lvk";

        public GridData Import(Stream stream, string fileName)
        {
            var gridData = new GridData();

            // Disposing the reader closes the passed stream as well.
            using (StreamReader reader = new StreamReader(stream))
            {
                int curRow = 0;

                try
                {
                    string line;
                    float fl = 0;
                    float dTemp = 0;
                    uint hCount = 0;
                    uint vCount = 0;
                    float maxH;
                    float hMin = 0;
                    float hStepSize1 = 0;
                    float maxV;
                    float vMin = 0;
                    float vStepSize1 = 0;

                    curRow++;
                    line = reader.ReadLine();

                    // A missing line skips parsing, leaving the count at 0 and the matching
                    // position loop below empty.
                    if (line != null && !UInt32.TryParse(line, out hCount))
                    {
                        throw new GridDataImportFormatException("Error reading LVK.countH");
                    }

                    curRow++;
                    line = reader.ReadLine();

                    if (line != null && !UInt32.TryParse(line, out vCount))
                    {
                        throw new GridDataImportFormatException("Error reading LVK.countV");
                    }

                    for (UInt32 i = 0; i < hCount; i++)
                    {
                        curRow++;
                        line = reader.ReadLine();

                        if (line != null && !Single.TryParse(line, NumberStyles.Float, Type.nfi_us, out fl))
                        {
                            throw new GridDataImportFormatException(string.Format("Error reading LVK.hstep[{0}]", i));
                        }

                        // Position 0 sets the minimum and position 1 the step; from position 2 on,
                        // each value must equal the previous one plus that step within 0.001, so
                        // 0, 5, 10 passes but 0, 5, 11 throws. Because the step is an absolute
                        // value that is only added, descending positions fail at the third entry.
                        if (1 < i)
                        {
                            if (0.001 < Math.Abs(fl - (dTemp + hStepSize1)))
                            {
                                throw new GridDataImportFormatException(string.Format("Error reading LVK.hstep[{0}], not equal Stepsize !", i));
                            }
                        }
                        else
                        {
                            if (i == 0)
                            {
                                hMin = fl;
                            }
                            else
                            {
                                hStepSize1 = Math.Abs(fl - dTemp);
                            }
                        }

                        dTemp = fl;
                    }

                    // The last position read is the maximum; with a single position the step stays
                    // 0.
                    maxH = dTemp;

                    for (UInt32 i = 0; i < vCount; i++)
                    {
                        curRow++;
                        line = reader.ReadLine();

                        if (line != null && !Single.TryParse(line, NumberStyles.Float, Type.nfi_us, out fl))
                        {
                            throw new GridDataImportFormatException(string.Format("Error reading LVK.vstep[{0}]", i));
                        }

                        if (1 < i)
                        {
                            if (0.001 < Math.Abs(fl - (dTemp + vStepSize1)))
                            {
                                throw new GridDataImportFormatException(string.Format("Error reading LVK.vstep[{0}], not equal Stepsize !", i));
                            }
                        }
                        else
                        {
                            if (i == 0)
                            {
                                vMin = fl;
                            }
                            else
                            {
                                vStepSize1 = Math.Abs(fl - dTemp);
                            }
                        }

                        dTemp = fl;
                    }

                    maxV = dTemp;

                    // The grid's counts come from min, max and step rather than from the file's
                    // counts, and the value loop below iterates over them.
                    gridData.Initialize(hMin, maxH, hStepSize1, vMin, maxV, vStepSize1, false, 25, ResultUnit.EdCDKlx);
                    // Assigned after Initialize, so EdCD is the unit the grid ends with.
                    gridData.Unit = ResultUnit.EdCD;

                    for (int y = 0; y < gridData.YCount; y++)
                    {
                        for (int x = 0; x < gridData.XCount; x++)
                        {
                            curRow++;

                            // The field text names x then y, matching the file order in which x
                            // varies fastest.
                            fl = ReadFloat(reader, string.Format("LVK.Value[{0},{1}]", x, y));

                            gridData[y, x] = fl;
                        }
                    }

                    gridData.UpdateMinMax();
                }
                catch (EndOfStreamException ex)
                {
                    // Listed before IOException because EndOfStreamException derives from it.
                    throw new GridDataImportFormatException("Unexpected end of stream", ex);
                }
                catch (IOException ex)
                {
                    throw new GridDataImportIoException(ex);
                }
            }

            return gridData;
        }

        private float ReadFloat(StreamReader reader, string fieldDescription)
        {
            var s = reader.ReadLine();

            if (s == null)
            {
                throw new GridDataImportFormatException("Unexpected end of stream");
            }

            // This exact text, an exponent marker with no digits, is mapped straight to 0 instead
            // of being parsed.
            if (s == "0.000000E+")
            {
                return 0;
            }

            try
            {
                return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // Any parse failure is reported with the field name, e.g. LVK.Value[2,0] for x 2,
                // y 0.
                throw new GridDataImportFormatException("Error reading field " + fieldDescription, e);
            }
        }

        public void Fill(Area command)
        {
        }

        public void Fill(Measurement measurement)
        {
        }

        public void ClearCache()
        {
        }
    }
}
