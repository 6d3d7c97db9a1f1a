/*
 * Checks that ColorPoint turns the lab's configured chromaticity and the fixture intensity into
 * XYZ tristimulus values and a colour temperature. Also checks that a measured scan is exported to
 * an Excel worksheet named after the scan, and that a point plus a scan are exported to tagged CSV
 * text. The export tests first run the program on the lab, so the commands hold results. They
 * write to a temporary file that the finally block removes.
 */
using System;
using System.IO;
using ClosedXML.Excel;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using VELNENEX.Reports;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Colour point and the Excel export of a measured scan </summary>
    public class ColorAndExportTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void Color_point_stores_tristimulus_values_and_colour_temperature()
        {
            // CIE illuminant A: x 0.4476, y 0.4074, about 2856 K
            _f.Lab.ColorX = 0.4476f;
            _f.Lab.ColorY = 0.4074f;
            _f.Lab.PowerOn = true;
            var color = _f.Create<ColorPoint>(ColorPoint._ClassID);
            // At H 1, V 2: Y = 500 + 10 - 10 = 500.
            color.H = 1f; color.V = 2f;

            Assert.Equal(CommandState.csDone, color.Execute(_f.Lab));

            float Y = LabFixture.Intensity(1f, 2f);
            Assert.Equal(Y, color.ResultY, 1);
            // Chromaticity is each tristimulus value divided by X + Y + Z; it must give back the
            // configured x and y to three decimals.
            float sum = color.ResultX + color.ResultY + color.ResultZ;
            Assert.Equal(0.4476f, color.ResultX / sum, 3);
            Assert.Equal(0.4074f, color.ResultY / sum, 3);
            // Allows 20 K either side of the expected colour temperature.
            Assert.InRange(color.ResultT, 2836f, 2876f);
        }

        [Fact]
        public void Measurement_exports_its_scan_to_an_excel_sheet()
        {
            var scan = _f.Create<Scan>(Scan._ClassID);
            scan.Name = "H-Scan";
            // -2 to 2 in steps of 1 gives five positions, which land in sheet rows 2 to 6 under
            // the header row.
            scan.From = -2f; scan.To = 2f; scan.At = 0f; scan.Step = 1f;
            scan.Direction = Direction.Horizontal;
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(scan);
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Program = program.ObjectID;
            _f.Lab.PowerOn = true;
            Assert.Equal(CommandState.csDone, program.Execute(_f.Lab));

            string file = Path.Combine(Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                // The context is disposed only after Save, so the file is complete before
                // ClosedXML opens it again.
                using (var context = new ExportExcelContext(file))
                {
                    Assert.True(measurement.ExportExcelData(context, ObjectID.Null));
                    context.Save();
                }
                using (var book = new XLWorkbook(file))
                {
                    var sheet = book.Worksheet("H-Scan");
                    Assert.Equal("Hor. pos.", sheet.Cell(1, 1).GetString());
                    Assert.Equal(-2.0, sheet.Cell(2, 1).GetDouble(), 2);
                    // Row 2 is H -2: I = 500 - 20 = 480.
                    Assert.Equal(LabFixture.Intensity(-2f, 0f), sheet.Cell(2, 2).GetDouble(), 2);
                    // Row 6 is H 2: I = 520.
                    Assert.Equal(LabFixture.Intensity(2f, 0f), sheet.Cell(6, 2).GetDouble(), 2);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Measurement_exports_points_and_scans_to_csv()
        {
            var point = _f.Create<Point>(Point._ClassID);
            point.H = 1f;
            var scan = _f.Create<Scan>(Scan._ClassID);
            scan.From = 0f; scan.To = 2f; scan.At = 0f; scan.Step = 1f;
            scan.Direction = Direction.Horizontal;
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(point);
            program.Commands.Append(scan);
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Program = program.ObjectID;
            program.Parent = measurement.ObjectID;
            _f.Lab.PowerOn = true;
            program.Execute(_f.Lab);

            string file = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                // Writes the whole measurement, found in the repository by its ID, to the CSV
                // file.
                new TORDAVAN.UserClient.Data.ExportCSVcontext(_f.Repository, file).Output(measurement.ObjectID);
                string text = File.ReadAllText(file);
                Assert.Contains("<Measurement>", text);
                Assert.Contains("<Points>", text);
                Assert.Contains("<Scan>", text);
                Assert.Contains("alpha max", text);
                // The points section must come before the scan section; the point is also appended
                // to the program first.
                Assert.True(text.IndexOf("<Points>") < text.IndexOf("<Scan>"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
