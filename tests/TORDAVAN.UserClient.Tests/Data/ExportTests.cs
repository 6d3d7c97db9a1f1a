/*
 * Builds a small stored measurement in a fresh CombinationDatabase: a Program holding a point and
 * a 3 x 2 area, referenced by a Measurement. It writes that tree through the CSV, LSV and PF
 * export contexts into a temp directory of its own and checks what the files contain. The
 * constructor creates the directory, and Dispose removes it together with the database, so each
 * test instance starts from empty state.
 */
using System;
using System.IO;
using ELVIFEN.GeneralPhotometry.Spatial.IO;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Text exports of a stored measurement tree (CSV, LSV) and the PF export of an Area.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        /// <summary>
        /// A GUID in the folder name keeps concurrently running instances from sharing or deleting
        /// each other's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N"));
        private IRepository Repository => _db.Repository;

        public ExportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _db.Dispose();
            // Only an IOException is swallowed, so a directory still held open is left behind
            // instead of failing the run.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private Cmd.Measurement Measurement(out Cmd.Area area)
        {
            // H -1..1 and V 0..1 in steps of 1 give XCount 3 and YCount 2. The loop stores 10 * y
            // + x, so row 0 holds 0, 1, 2 and row 1 holds 10, 11, 12.
            var grid = new GridData(-1, 1, 1, 0, 1, 1, false, 25, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x;
            area = Repository.create<Cmd.Area>(Cmd.Area._ClassID, false);
            area.Name = "A1";
            // The area's range fields repeat the grid's constructor arguments, and Data carries
            // the packed values that the PF export reads back.
            area.FromH = -1; area.ToH = 1; area.StepH = 1;
            area.FromV = 0; area.ToV = 1; area.StepV = 1;
            area.ResultUnit = UnitType.Cd;
            area.Distance = 25;
            area.Data = grid.Pack();

            var point = Repository.create<Cmd.Point>(Cmd.Point._ClassID, false);
            point.Name = "P1";
            point.H = 1.5f;
            point.V = -2;
            point.ResultUnit = UnitType.Cd;
            point.Distance = 25;

            var program = Repository.create<Cmd.Program>(Cmd.Program._ClassID, false);
            program.Commands.Append(point);
            program.Commands.Append(area);
            var measurement = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            measurement.Name = "M1";
            // Program holds only the program's ObjectID, so the tree is tied together through the
            // repository that each export context is given.
            measurement.Program = program.ObjectID;
            return measurement;
        }

        [Fact]
        public void Measurement_is_exported_as_CSV_and_LSV()
        {
            Cmd.Measurement measurement = Measurement(out _);

            string csv = Path.Combine(_dir, "m.csv");
            new ExportCSVcontext(Repository, csv).Output(measurement.ObjectID);   // returns false whatever it wrote
            string text = File.ReadAllText(csv);
            Assert.Contains("<Measurement>", text);
            Assert.Contains("<Points>", text);
            Assert.Contains("MessortP1", text);
            // The point's H 1.5 and V -2 are expected padded to a fixed width, with two decimals,
            // a comma as decimal separator and a trailing semicolon.
            Assert.Contains("   1,50;  -2,00;", text);

            string lsv = Path.Combine(_dir, "m.lsv");
            new ExportLSVcontext(Repository, lsv).Output(measurement.ObjectID);
            string lsvText = File.ReadAllText(lsv);
            Assert.StartsWith("<MPSWM-B>", lsvText);            // type A tag: the measurement has no type-B goniometer
            Assert.Contains("M1", lsvText);
        }

        [Fact]
        public void Area_is_exported_as_PF()
        {
            Measurement(out Cmd.Area area);
            string pf = Path.Combine(_dir, "a.pf");
            Assert.True(new ExportPFcontext(Repository, pf).Output(area.ObjectID));
            double[,,] values = ILuminanceImageFileHelper.FromFile(pf).LuminanceImage.Values;
            // The first dimension of Values runs over the 3 H columns and the second over the 2 V
            // rows.
            Assert.Equal(new[] { 3, 2 }, new[] { values.GetLength(0), values.GetLength(1) });
            // bottom-up: the first line written is the top grid row V = 1
            Assert.Equal(new double[] { 10, 11, 12, 0, 1, 2 },
                new[] { values[0, 0, 0], values[1, 0, 0], values[2, 0, 0], values[0, 1, 0], values[1, 1, 0], values[2, 1, 0] });
            // A null ObjectID names no stored object, and Output reports false for it.
            Assert.False(new ExportPFcontext(Repository, pf).Output(ObjectID.Null));
        }
    }
}
