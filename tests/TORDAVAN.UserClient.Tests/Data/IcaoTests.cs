/*
 * Builds a 5 by 3 candela grid in an Area and evaluates it through a GridTable with one
 * MinMaxFunction confined to an elliptic TestEllipsis region, then checks which table cells are
 * filled and the function's extremes, mean and ratio. The repository objects are linked by
 * ObjectID: the table's Data points at the area and the function's Region at the ellipse, so all
 * of them must exist before PrepairFunctions runs. At the end a zero horizontal step is expected
 * to make preparation fail.
 */
using System;
using System.Linq;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.ICAO;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// ICAO grid-table evaluation of an Area over an elliptic test region.
    /// </summary>
    public class IcaoTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void Min_max_function_fills_the_cells_inside_an_ellipse()
        {
            // H -2..2, V -1..1, value = 10 * (V + 1) + (H + 2) + 1
            var grid = new GridData(-2, 2, 1, -1, 1, 1, false, 25, ResultUnit.Candela);
            // Row y = 0 is V = -1 and column x = 0 is H = -2, so H 0, V 1 holds 10 * 2 + 2 + 1 =
            // 23 and H 0, V -1 holds 10 * 0 + 2 + 1 = 3.
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x + 1;
            var area = Repository.create<Cmd.Area>(Cmd.Area._ClassID, false);
            area.FromH = -2; area.ToH = 2; area.StepH = 1;
            area.FromV = -1; area.ToV = 1; area.StepV = 1;
            area.ResultUnit = UnitType.Cd;
            area.Distance = 25;
            area.Data = grid.Pack();

            // (h / 1.5)^2 + v^2 <= 1 keeps (0, 1), (-1, 0), (0, 0), (1, 0) and (0, -1)
            var ellipse = Repository.create<TestEllipsis>(TestEllipsis._ClassID, false);
            ellipse.ParameterA = 1.5f;
            ellipse.ParameterB = 1f;
            var function = Repository.create<MinMaxFunction>(MinMaxFunction._ClassID, false);
            function.Region = ellipse.ObjectID;

            var table = Repository.create<GridTable>(GridTable._ClassID, false);
            table.Data = area.ObjectID;
            table.HLower = -2; table.HUpper = 2; table.HStep = 1;
            table.VLower = -1; table.VUpper = 1; table.VStep = 1;
            table.Functions.Append(function.Class, function.ObjectID);

            Assert.True(table.PrepairFunctions());
            // 5 columns times 3 rows, stored row by row with the rows running from V = 1 down to V
            // = -1.
            Assert.Equal(15, table.Cells.Length);
            Assert.Equal(5, table.Cells.Count(c => c != null));
            Assert.Equal(23f, table.Cells[0 * 5 + 2].Value);   // top row is V = 1
            Assert.Null(table.Cells[0]);

            Assert.Equal(3f, function.MinimumValue);
            Assert.Equal((0f, -1f), (function.MinimumHor, function.MinimumVer));
            Assert.Equal(23f, function.MaximumValue);
            // (23 + 12 + 13 + 14 + 3) / 5 = 65 / 5 = 13.
            Assert.Equal(13f, function.Median);                 // the mean of the five cells
            // Maximum over minimum, 23 / 3, compared to four decimal places.
            Assert.Equal(23f / 3f, function.Ratio, 4);

            table.HStep = 0;
            Assert.False(table.PrepairFunctions());
        }
    }
}
