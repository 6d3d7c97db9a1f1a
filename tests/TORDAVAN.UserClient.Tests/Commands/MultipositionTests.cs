/*
 * Builds a two-row Multiposition command on a powered laboratory fixture, runs it, and checks each
 * filled cell's device intensity and its converted scope value. The second row gets a third column
 * at h = 7 whose slot is then set to null, so the run has to pass over an empty cell while keeping
 * it in the row.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using Xunit;
using ResultUnit = TORDAVAN.General.Result.ResultUnit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// Multiposition: a grid of rows (vertical positions) of columns (horizontal
    /// positions), each cell read on I(h, v) = 500 + 10 h - 5 v cd at 25 m and translated into the
    /// laboratory's scope (lx at 10 m: E = I / 100).
    /// </summary>
    public class MultipositionTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Extends the row's Columns container by one MultipositionColumn and returns that new last
        /// entry, so column indices follow the order of the calls.
        /// </summary>
        private static MultipositionColumn AddColumn(MultipositionRow row, float h)
        {
            row.Columns.Extend(MultipositionColumn._ClassID);
            var column = row.Columns[row.Columns.Count - 1];
            column.horizontalPosition = h;
            return column;
        }

        [Fact]
        public void Every_cell_gets_its_device_and_scope_reading_and_a_null_column_is_skipped()
        {
            _f.Lab.PowerOn = true;
            _f.Lab._SetScope(ResultUnit.Lux, 10f);
            var multi = _f.Create<Multiposition>(Multiposition._ClassID);
            var cells = new MultipositionColumn[2, 2];
            float[] v = { 2f, -4f };
            float[,] h = { { -1f, 3f }, { 0f, 5f } };
            for (int r = 0; r < 2; r++)
            {
                multi.Rows.Extend(MultipositionRow._ClassID);
                var row = multi.Rows[r];
                row.verticalPosition = v[r];
                cells[r, 0] = AddColumn(row, h[r, 0]);
                if (r == 1)
                {
                    AddColumn(row, 7f);
                    row.Columns[1] = null;      // an empty cell between the two
                }
                // In row 1 this column lands at index 2, behind the nulled slot, so cells[1, 1] is
                // the third column, with h = 5.
                cells[r, 1] = AddColumn(row, h[r, 1]);
            }
            Assert.Null(multi.Rows[1].Columns[1]);

            // Execute reports csDone even though one column in the list is null.
            Assert.Equal(CommandState.csDone, multi.Execute(_f.Lab));
            // (h, v) -> I: (-1, 2) 480, (3, 2) 520, (0, -4) 520, (5, -4) 570
            float[,] expected = { { 480f, 520f }, { 520f, 570f } };
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 2; c++)
                {
                    // Traced for (5, -4): 500 + 10 * 5 - 5 * (-4) = 570 cd, which the scope turns
                    // into 5.7 lx.
                    Assert.Equal(expected[r, c], cells[r, c].DeviceResult, 2);
                    Assert.Equal(expected[r, c] / 100f, cells[r, c].measureResult, 3);
                }
            // The skipped null slot stays in place, so the row still counts three columns.
            Assert.Equal(3, multi.Rows[1].Columns.Count);
            Assert.Equal(5f, _f.Lab.AbsH, 3);              // the goniometer ends at the last cell
            Assert.Equal(-4f, _f.Lab.AbsV, 3);
            // The command keeps both scopes: the device reading in cd at 25 m and the result in lx
            // at the laboratory's 10 m.
            Assert.Equal(25f, multi.DeviceDistance);
            Assert.Equal(UnitType.Cd, multi.DeviceUnit);
            Assert.Equal(10f, multi.Distance);
            Assert.Equal(UnitType.Lx, multi.ResultUnit);
        }
    }
}
