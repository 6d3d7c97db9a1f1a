/*
 * Reads a little-endian binary grid made of a header of four 16-bit counts and seven floats,
 * followed by yCount rows of xCount float values. Header floats are rounded to two decimals, the
 * grid is built from offsets, steps and counts, and non-positive values are stored as 0. A short
 * file becomes a format exception and other stream errors an I/O exception.
 */
using System;
using System.IO;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataImport
{
    public class KrsImportFormat : IGridDataImportFormat
    {
        public string DefaultExtension => "krs";

        public GridData Import(Stream stream, string fileName)
        {
            var gridData = new GridData();

            // Disposing the reader also closes the passed stream.
            using (var reader = new BinaryReader(stream))
            {
                try
                {
                    var ver = reader.ReadUInt16();
                    var num = reader.ReadUInt16();
                    var xCount = reader.ReadUInt16();
                    var yCount = reader.ReadUInt16();

                    // Rounded to two decimals, e.g. a stored step of 2.4999 becomes 2.5.
                    var stepXSize = (float)Math.Round(reader.ReadSingle(), 2);
                    var stepYSize = (float)Math.Round(reader.ReadSingle(), 2);
                    var offsetXPos = (float)Math.Round(reader.ReadSingle(), 2);
                    var offsetYPos = (float)Math.Round(reader.ReadSingle(), 2);
                    var distance = (float)Math.Round(reader.ReadSingle(), 2);
                    var calib = (float)Math.Round(reader.ReadSingle(), 2);
                    var prodVersion = (float)Math.Round(reader.ReadSingle(), 2);

                    // The grid starts at the offsets and has xCount by yCount positions; calib and prodVersion
                    // are not used by the grid.
                    gridData.Initialize(offsetXPos, offsetXPos + (xCount - 1) * stepXSize, stepXSize, offsetYPos, offsetYPos + (yCount - 1) * stepYSize, stepYSize, false, distance, ResultUnit.EdCDKlx);

                    // Values are stored row by row, all x for y = 0 and then y = 1; a 3 by 2 grid
                    // needs 6 floats after the 36-byte header.
                    for (int y = 0; y < yCount; y++)
                    {
                        for (int x = 0; x < xCount; x++)
                        {
                            var v = reader.ReadSingle();

                            // Keeps only positive values; zero, negatives and NaN (which fails the
                            // comparison) are stored as 0.
                            if (0d < v)
                            {
                                gridData[y, x] = v;
                            }
                            else
                            {
                                gridData[y, x] = 0;
                            }
                        }
                    }

                    gridData.UpdateMinMax();
                }
                catch (EndOfStreamException ex)
                {
                    // Caught before IOException because EndOfStreamException derives from it, so a
                    // truncated file counts as malformed, not as a stream failure.
                    throw new GridDataImportFormatException(ex);
                }
                catch (IOException ex)
                {
                    throw new GridDataImportIoException(ex);
                }
            }

            return gridData;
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
