/*
 * Runs the measurement combiner on stored commands in a standalone database. Helper methods build
 * points, areas, maxima, scans and groups with fixed results, wrap them in programs and
 * measurements, and Run puts the measurements, a Formula and a MatchingRule into a CombinerInput
 * before running a Combiner. The assertions read the combined commands back from the result
 * measurement, together with the warnings the combiner collects. They cover formula arithmetic,
 * the matching rules, transfer of limits and rating against them, the type filter, converting
 * stored combination settings, and the exceptions for unfinished or ambiguous commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.MeasurementCombination.Formulas;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using TORDAVAN.UserClient.MeasurementCombination.Warnings;
using Tools.Math.Ranges;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;
using Blocks = TORDAVAN.UserClient.Data.Blocks;
using Mc = TORDAVAN.UserClient.MeasurementCombination;
using Combined = TORDAVAN.UserClient.MeasurementCombination.CombinedData;

namespace TORDAVAN.UserClient.Tests.Combination
{
    public class CombinerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own database folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// Min and max are equal, so a combined min and max both equal the formula's value. Graded
        /// results are twice the result so they can be told apart. The point is marked csDone
        /// because a command in another state makes the combiner throw, as the unfinished-command
        /// test shows.
        /// </summary>
        private Cmd.Point CreatePoint(string name, float value, float h = 1, float v = -2)
        {
            var point = Repository.create<Cmd.Point>(Cmd.Point._ClassID, false);
            point.Name = name;
            point.H = h;
            point.V = v;
            point.minHPosition = point.maxHPosition = h;
            point.minVPosition = point.maxVPosition = v;
            point.minResult = point.maxResult = value;
            point.minGradedResult = point.maxGradedResult = 2 * value;
            point.ResultUnit = UnitType.Cd;
            point.PositionUnit = UnitDegPerc.unitDeg;
            point.Distance = 25;
            point.State = CommandState.csDone;
            return point;
        }

        private Cmd.Program CreateProgram(params Cmd.Command[] commands)
        {
            var program = Repository.create<Cmd.Program>(Cmd.Program._ClassID, false);
            foreach (var command in commands)
                program.Commands.Append(command);
            return program;
        }

        private Cmd.Measurement CreateMeasurement(string name, params Cmd.Command[] commands)
        {
            var measurement = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            measurement.Name = name;
            // The measurement refers to its program by ObjectID, so the program must already be
            // stored in the same repository.
            measurement.Program = CreateProgram(commands).ObjectID;
            return measurement;
        }

        /// <summary>
        /// Uses the default MatchingRule, which pairs points only when both name and position
        /// agree, as the matching test below shows.
        /// </summary>
        private Combiner Run(string formula, params Cmd.Measurement[] measurements)
            => Run(formula, new MatchingRule(), measurements);

        private Combiner Run(string formula, MatchingRule rule, params Cmd.Measurement[] measurements)
        {
            // Bounds are ignored here; only the scan test asks for the intersection of ranges.
            var input = new CombinerInput
            {
                SourceRepository = Repository,
                TargetRepository = Repository,
                MatchingRule = rule,
                BoundsCombinationRule = BoundsCombinationRule.Ignore,
            };
            foreach (var measurement in measurements)
                input.AppendMeasurement(measurement.ObjectID);
            // The formula is told how many measurements there are. A, B and so on refer to the
            // measurements in the order they were appended, so a letter beyond that count is
            // rejected.
            input.Formula = new Formula(formula, measurements.Length);
            var combiner = new Combiner(input);
            combiner.Run();
            return combiner;
        }

        /// <summary>
        /// Single throws if the result holds no command with that name or more than one, so each
        /// lookup also checks uniqueness.
        /// </summary>
        private Combined.Point Point(Combiner combiner, string name)
            => combiner.Result.GetCommands(Repository).OfType<Combined.Point>().Single(p => p.Name == name);

        [Theory]
        [InlineData("A+B", 14f)]
        [InlineData("A-B", 6f)]
        [InlineData("2*A", 20f)]
        [InlineData("A/B", 2.5f)]
        [InlineData("-A", -10f)]
        [InlineData("(A+B)/2", 7f)]
        public void Points_of_two_measurements_are_combined_by_the_formula(string formula, float expected)
        {
            var a = CreateMeasurement("A", CreatePoint("P1", 10));
            var b = CreateMeasurement("B", CreatePoint("P1", 4));

            Combiner combiner = Run(formula, a, b);

            // With A = 10 and B = 4, for example "(A+B)/2" gives 7 and "A/B" gives 2.5.
            Combined.Point p1 = Point(combiner, "P1");
            Assert.Equal(expected, p1.MinResult, 4);
            Assert.Equal(expected, p1.MaxResult, 4);
            // graded results are twice the results; in a quotient the factors cancel
            Assert.Equal(formula == "A/B" ? expected : 2 * expected, p1.MinGradedResult, 4);
            // Both points sit at H 1, so the position carries over unchanged.
            Assert.Equal(1f, p1.Position.H);
            // A quotient of two candela values has no unit, while every other formula keeps Cd.
            Assert.Equal(formula == "A/B" ? UnitType.None : UnitType.Cd, p1.ResultUnit);
        }

        [Fact]
        public void Unmatched_and_unsupported_commands_give_warnings_and_limits_are_transferred()
        {
            var color = Repository.create<Cmd.ColorPoint>(Cmd.ColorPoint._ClassID, false);
            color.Name = "C1";
            // P2 exists only in A and P3 only in B, giving the two MissingMatchWarnings. The
            // colour point gives the single UnsupportedCommandTypeWarning.
            var a = CreateMeasurement("A", CreatePoint("P1", 10), CreatePoint("P2", 3), color);
            var b = CreateMeasurement("B", CreatePoint("P1", 4), CreatePoint("P3", 5, h: 7));
            // The regulation source supplies limits for commands with the same name; its own
            // result plays no part in the assertions.
            var regulation = CreatePoint("P1", 0);
            regulation.lowerLimit = 12;
            regulation.upperLimit = 20;
            regulation.miniTest = true;
            regulation.maxiTest = false;

            var input = new CombinerInput
            {
                SourceRepository = Repository,
                TargetRepository = Repository,
                MatchingRule = new MatchingRule(),
                RegulationSource = CreateProgram(regulation),
                Name = "A plus B",
            };
            input.AppendMeasurement(a.ObjectID);
            input.AppendMeasurement(b.ObjectID);
            input.Formula = new Formula("A+B", 2);
            var combiner = new Combiner(input);
            combiner.Run();

            Assert.Equal("A plus B", combiner.Result.Name);
            Assert.Equal("A plus B", Point(combiner, "P1").GetMeasurementName());
            Combined.Point p1 = Point(combiner, "P1");
            // Only P1 pairs, so the result holds exactly one command.
            Assert.Single(combiner.Result.GetCommands(Repository));
            Assert.Equal(12f, p1.LowerLimit);
            Assert.Equal(20f, p1.UpperLimit);
            // With miniTest set and maxiTest clear, both limits are reported as applying to the
            // minimum.
            Assert.True(p1.BothLimitsReferToMin);

            var warnings = AggregateWarning.GroupByType(combiner.Warnings);
            Assert.Equal(2, warnings[typeof(MissingMatchWarning)].Count);
            Assert.Equal(1, warnings[typeof(UnsupportedCommandTypeWarning)].Count);
            // P1 exists in the regulation program, so no warning about a missing regulation
            // command arises.
            Assert.False(warnings.ContainsKey(typeof(MissingRegulationSourceCommandWarning)));
        }

        [Fact]
        public void Combined_point_is_rated_against_its_limits()
        {
            var a = CreateMeasurement("A", CreatePoint("P1", 10));
            var b = CreateMeasurement("B", CreatePoint("P1", 4));
            Combined.Point p1 = Point(Run("A+B", a, b), "P1");
            // the rating names one of the stored PassedState objects
            foreach (var id in new[] { PassedState.OK, PassedState.NotOK, PassedState.MaybeOK, PassedState.NoLimits, PassedState.Error })
                Repository.create<PassedState>(PassedState._ClassID, id, false);

            // Both limits at 0 count as no limits at all.
            p1.LowerLimit = 0;
            p1.UpperLimit = 0;
            Assert.Equal(PassedState.NoLimits, RatingOf(p1));

            p1.LowerLimit = 10;
            p1.UpperLimit = 30;
            // The graded result is 2 * (10 + 4) = 28, which lies inside 10..30.
            Assert.Equal(PassedState.OK, RatingOf(p1));

            p1.UpperLimit = 20;
            Assert.Equal(PassedState.NotOK, RatingOf(p1));   // graded result 28 above 20

            p1.LowerLimit = 40;
            Assert.Equal(PassedState.Error, RatingOf(p1));   // lower limit above upper limit
        }

        private ObjectID RatingOf(Combined.MeasureCommand command)
        {
            PassedState state = command._func_AdheresToLimits(null);
            Assert.NotNull(state);
            return state.ObjectID;
        }

        [Fact]
        public void Unfinished_command_stops_the_combination()
        {
            var unfinished = CreatePoint("P1", 10);
            // Any state other than csDone counts as unfinished. The exception comes out of Run,
            // before a result is checked.
            unfinished.State = CommandState.csError;
            var a = CreateMeasurement("A", unfinished);
            var b = CreateMeasurement("B", CreatePoint("P1", 4));

            Assert.Throws<Mc.Exceptions.UnfinishedCommandException>(() => Run("A+B", a, b));
        }
    
        [Fact]
        public void Points_are_matched_by_name_and_position_as_the_rule_says()
        {
            var a = CreateMeasurement("A", CreatePoint("P1", 10), CreatePoint("P2", 3, h: 5));
            // A has P1 at H 1 and P2 at H 5; B has P1 at H 2 and Q2 at H 5. Names and positions
            // each pair only some of them.
            var b = CreateMeasurement("B", CreatePoint("P1", 4, h: 2), CreatePoint("Q2", 1, h: 5));

            // by name and position nothing pairs: four unmatched commands
            Combiner strict = Run("A+B", a, b);
            // P1 differs in position and P2/Q2 differ in name, so all four commands stay
            // unmatched.
            Assert.Empty(strict.Result.GetCommands(Repository));
            Assert.Equal(4, strict.Warnings.OfType<MissingMatchWarning>().Count());

            // by name P1 pairs; the positions differ, so the combined point loses its position
            Combiner byName = Run("A+B", new MatchingRule { PointMatchingRule = PointMatchingRule.ByName }, a, b);
            Combined.Point p1 = Point(byName, "P1");
            // Matched by name, P1 gives 10 + 4 = 14, and the differing positions raise the
            // IncompatiblePointPositionsWarning.
            Assert.Equal(14f, p1.MinResult);
            Assert.True(p1.Position.IsNull);
            Assert.Single(byName.Warnings.OfType<IncompatiblePointPositionsWarning>());

            // by position P2 pairs with Q2 and keeps the name of the first operand
            Combiner byPosition = Run("A-B", new MatchingRule { PointMatchingRule = PointMatchingRule.ByPosition }, a, b);
            // By position, P2 (3) and Q2 (1) pair at H 5, and A - B gives 2.
            Assert.Equal(2f, Point(byPosition, "P2").MinResult);
        }

        [Fact]
        public void Two_candidates_for_one_command_are_an_ambiguous_match()
        {
            // Both P1 points of A could pair with the one P1 of B. This is an error, and the
            // exception names the command.
            var a = CreateMeasurement("A", CreatePoint("P1", 10), CreatePoint("P1", 11));
            var b = CreateMeasurement("B", CreatePoint("P1", 4));

            var e = Assert.Throws<Mc.Exceptions.AmbiguousMatchException>(() => Run("A+B", a, b));
            Assert.Equal("P1", e.AmbiguousMatch.Name);
        }

        [Fact]
        public void Stored_combination_settings_are_converted_and_run()
        {
            var a = CreateMeasurement("A", CreatePoint("P1", 10));
            var b = CreateMeasurement("B", CreatePoint("P1", 4));
            var c = CreateMeasurement("C", CreatePoint("P1", 1));

            var formula = Repository.create<Mc.Input.Formula>(Mc.Input.Formula._ClassID, false);
            formula.Type = CombinationFormulaType.Average;
            var rule = Repository.create<Mc.Input.MatchingRule>(Mc.Input.MatchingRule._ClassID, false);
            rule.PointMatchingRule = PointMatchingRuleType.ByName;
            rule.ScanMatchingRule = RangeMatchingRuleType.ByName;
            rule.GridMatchingRule = RangeMatchingRuleType.ByRange;
            var stored = Repository.create<Mc.Input.CombinerInput>(Mc.Input.CombinerInput._ClassID, false);
            stored.Name = "Average";
            stored.Formula = formula.ObjectID;
            stored.MatchingRule = rule.ObjectID;
            stored.BoundsCombinationRule = RangeBoundsCombinationType.Intersection;
            foreach (var measurement in new[] { a, b, c })
                stored.Measurements.Append(measurement);

            // The stored enums are translated into their internal counterparts, as the next two
            // assertions check.
            CombinerInput input = stored.ToInternalFormat(Repository);
            Assert.Equal(BoundsCombinationRule.Intersection, input.BoundsCombinationRule);
            Assert.Equal(RangeMatchingRule.ByRange, input.MatchingRule.GridMatchingRule);
            var combiner = new Combiner(input);
            combiner.Run();

            // An average of three measurements: (10 + 4 + 1) / 3 = 5.
            Assert.Equal(5f, Point(combiner, "P1").MinResult, 4);
            // Running the combination writes the result measurement's ID back into the stored
            // settings.
            Assert.Equal(combiner.Result.ObjectID, stored.ResultMeasurement);
            Assert.True(stored.ChildIsContainerOfObjects);
            Assert.Single(stored.GetContainedObjects(Repository, false));

            formula.Type = CombinationFormulaType.Custom;
            formula.Text = "A+D";
            // A custom formula that names D needs four measurements, and only three are stored, so
            // conversion fails.
            Assert.Throws<Mc.Formulas.Exceptions.MoreMeasurementsExpectedException>(() => stored.ToInternalFormat(Repository));
        }
    
        private Cmd.Area CreateArea(string name, float offset, bool zone = false)
        {
            // Axes H -10, 0, 10 and V -5, 5 give 3 x 2 cells. Each value is offset + 10 y + x, so
            // the values run from offset to offset + 12, which matches minResult and maxResult
            // below.
            var grid = new Blocks.GridData(new[] { -10f, 0f, 10f }, new[] { -5f, 5f }, 25, TORDAVAN.General.Result.ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = offset + 10 * y + x;
            // A Zone is returned as an Area, so callers can treat both alike.
            var area = zone ? Repository.create<Cmd.Zone>(Cmd.Zone._ClassID, false) : Repository.create<Cmd.Area>(Cmd.Area._ClassID, false);
            area.Name = name;
            area.FromH = -10; area.ToH = 10; area.StepH = 10;
            area.FromV = -5; area.ToV = 5; area.StepV = 10;
            area.Data = grid.Pack();
            area.Factor = 1;
            area.InterimFactor = 1;
            area.GradeFactor = 1;
            area.minResult = offset;
            area.maxResult = offset + 12;
            area.minGradedResult = offset;
            area.maxGradedResult = offset + 12;
            area.ResultUnit = UnitType.Cd;
            area.PositionUnit = UnitDegPerc.unitDeg;
            area.Distance = 25;
            area.State = CommandState.csDone;
            return area;
        }

        [Fact]
        public void Areas_are_combined_cell_by_cell_from_their_grids()
        {
            var a = CreateMeasurement("A", CreateArea("Field", 100));
            var b = CreateMeasurement("B", CreateArea("Field", 1));

            Combiner combiner = Run("A-B", a, b);

            var area = combiner.Result.GetCommands(Repository).OfType<Combined.Area>().Single();
            Assert.True(area.HadSufficientRawData);
            // Both grids share their layout, so each cell is (100 + k) - (1 + k) = 99.
            Assert.Equal(99f, area.MinResult);       // every cell differs by 99
            Assert.Equal(99f, area.MaxResult);
            var grid = (Blocks.GridData)Blocks.BlockData.Unpack(area.ResultData);
            Assert.Equal(new[] { 99f, 99f, 99f, 99f, 99f, 99f }, grid.GetAllValues().ToArray());
            Assert.Empty(combiner.Warnings);
        }
    
        private Cmd.Maximum CreateMaximum(float value)
        {
            var maximum = Repository.create<Cmd.Maximum>(Cmd.Maximum._ClassID, false);
            maximum.Name = "Max";
            maximum.FromH = -10; maximum.ToH = 10; maximum.FromV = -5; maximum.ToV = 5;
            maximum.minResult = maximum.maxResult = value;
            maximum.minGradedResult = maximum.maxGradedResult = value;
            // Both maxima share this position and search range, so only their results differ.
            maximum.maxHPosition = 2; maximum.maxVPosition = 1;
            maximum.ResultUnit = UnitType.Cd;
            maximum.PositionUnit = UnitDegPerc.unitDeg;
            maximum.Distance = 25;
            maximum.State = CommandState.csDone;
            return maximum;
        }

        [Fact]
        public void Maxima_are_combined_from_their_results_and_keep_their_search_range()
        {
            var a = CreateMeasurement("A", CreateMaximum(10));
            var b = CreateMeasurement("B", CreateMaximum(4));

            Combiner combiner = Run("A+B", a, b);

            var maximum = combiner.Result.GetCommands(Repository).OfType<Combined.Maximum>().Single();
            Assert.Equal(14f, maximum.MaxResult, 4);
            Assert.Equal(0f, maximum.MinResult);           // a maximum search gives no minimum
            Assert.Equal((-10f, -5f, 10f, 5f), (maximum.From.H, maximum.From.V, maximum.To.H, maximum.To.V));
            // This warning is expected even when the maxima match fully.
            Assert.Contains(combiner.Warnings, w => w is MaximumCommandWarning);
        }

        private Cmd.Scan CreateScan(string name, float from, float[] values)
        {
            // Samples are 5 apart, so for example from -10 with five values the scan ends at 10.
            float to = from + 5 * (values.Length - 1);
            var data = new Blocks.ScanData(from, to, 0, 5, false, 25, TORDAVAN.General.Result.ResultUnit.Candela);
            for (int i = 0; i < values.Length; i++)
                data[i] = values[i];
            var scan = Repository.create<Cmd.Scan>(Cmd.Scan._ClassID, false);
            scan.Name = name;
            scan.From = from; scan.To = to; scan.At = 0; scan.Step = 5;
            scan.Direction = Direction.Horizontal;
            scan.Data = data.Pack();
            scan.Factor = 1; scan.InterimFactor = 1; scan.GradeFactor = 1;
            scan.minResult = values.Min(); scan.maxResult = values.Max();
            scan.minGradedResult = values.Min(); scan.maxGradedResult = values.Max();
            scan.ResultUnit = UnitType.Cd;
            scan.PositionUnit = UnitDegPerc.unitDeg;
            scan.Distance = 25;
            scan.State = CommandState.csDone;
            return scan;
        }

        [Fact]
        public void Scans_are_combined_over_the_common_range()
        {
            var a = CreateMeasurement("A", CreateScan("H", -10, new[] { 1f, 2f, 3f, 4f, 5f }));
            var b = CreateMeasurement("B", CreateScan("H", -5, new[] { 10f, 20f, 30f, 40f, 50f }));

            var input = new CombinerInput
            {
                SourceRepository = Repository,
                TargetRepository = Repository,
                MatchingRule = new MatchingRule(),
                BoundsCombinationRule = BoundsCombinationRule.Intersection,
            };
            input.AppendMeasurement(a.ObjectID);
            input.AppendMeasurement(b.ObjectID);
            input.Formula = new Formula("A+B", 2);
            var combiner = new Combiner(input);
            combiner.Run();

            var scan = combiner.Result.GetCommands(Repository).OfType<Combined.Scan>().Single();
            var data = (Blocks.ScanData)Blocks.BlockData.Unpack(scan.ResultData);
            // A holds 1..5 at -10..10 and B holds 10..50 at -5..15. On the shared -5..10, the sums
            // are 2 + 10, 3 + 20, 4 + 30 and 5 + 40.
            Assert.Equal(new[] { 12f, 23f, 34f, 45f }, data.GetAllValues().ToArray());   // -5 .. 10
            Assert.Equal(-5f, scan.From);
            Assert.Equal(10f, scan.To);
            Assert.Equal(12f, scan.MinResult);
            Assert.Equal(45f, scan.MaxResult);

            Assert.Empty(combiner.Warnings);
        }
    
        [Fact]
        public void Command_kinds_left_out_by_the_type_filter_are_not_combined()
        {
            var a = CreateMeasurement("A", CreatePoint("P1", 10), CreateScan("H", 0, new[] { 1f, 2f }));
            var b = CreateMeasurement("B", CreatePoint("P1", 4), CreateScan("H", 0, new[] { 3f, 4f }));
            var filter = new CommandTypeFilter();
            ((ICommandTypeFilterTarget)Repository.TryGet<Cmd.Point>(a.GetProgramCommands()[0].ObjectID)).IncludeTypeInFilter(filter, false);
            Assert.False(filter.IncludePoint);
            Assert.True(filter.IncludeScan);

            var input = new CombinerInput
            {
                SourceRepository = Repository,
                TargetRepository = Repository,
                MatchingRule = new MatchingRule(),
                TypeFilter = filter,
            };
            input.AppendMeasurement(a.ObjectID);
            input.AppendMeasurement(b.ObjectID);
            input.Formula = new Formula("A+B", 2);
            var combiner = new Combiner(input);
            combiner.Run();

            Assert.IsType<Combined.Scan>(combiner.Result.GetCommands(Repository).Single());
            // One warning for each of the two points left out.
            Assert.Equal(2, combiner.Warnings.OfType<ExcludedByTypeFilterWarning>().Count());
        }
    
        private Cmd.Group CreateGroup(string name, string maxExpression)
        {
            var group = Repository.create<Cmd.Group>(Cmd.Group._ClassID, false);
            group.Name = name;
            group.maxGroupResult.Expression = maxExpression;
            // Every group gets the same minimum expression, so only the maximum expression can
            // differ between groups.
            group.minGroupResult.Expression = "MRmin(\"P1\")";
            group.ResultUnit = UnitType.Cd;
            group.PositionUnit = UnitDegPerc.unitDeg;
            group.Distance = 25;
            group.State = CommandState.csDone;
            return group;
        }

        [Fact]
        public void Groups_pair_only_with_equal_expressions_keep_them_and_combine_their_results()
        {
            Cmd.Group ga = CreateGroup("G", "MRmax(\"P1\")"), gb = CreateGroup("G", "MRmax(\"P1\")");
            ga.minResult = ga.maxResult = 10;
            gb.minResult = gb.maxResult = 4;
            var a = CreateMeasurement("A", ga, CreateGroup("H", "MRmax(\"P1\")"));
            // The H groups differ in their max expression, so they stay unmatched and give the two
            // MissingMatchWarnings. G pairs and gives 10 - 4 = 6.
            var b = CreateMeasurement("B", gb, CreateGroup("H", "2*MRmax(\"P1\")"));

            Combiner combiner = Run("A-B", a, b);

            var group = combiner.Result.GetCommands(Repository).OfType<Combined.Group>().Single();
            Assert.Equal("G", group.Name);
            Assert.Equal(6f, group.MinResult);
            Assert.Equal(6f, group.MaxResult);
            Assert.Equal("MRmax(\"P1\")", group.MaxGroupResult.Expression);
            Assert.Equal("MRmin(\"P1\")", group.MinGroupResult.Expression);
            Assert.Equal(2, combiner.Warnings.OfType<MissingMatchWarning>().Count());
        }
    
        [Fact]
        public void Zone_pairs_with_area_only_when_the_rule_allows_it()
        {
            var a = CreateMeasurement("A", CreateArea("Field", 100, zone: true));
            var b = CreateMeasurement("B", CreateArea("Field", 1));

            Combiner combiner = Run("A+B", a, b);
            var zone = Assert.IsType<Combined.Zone>(combiner.Result.GetCommands(Repository).Single());
            // The zone starts at 100 and the area at 1, so the minimum is 100 + 1 = 101 and the
            // maximum is 112 + 13 = 125.
            Assert.Equal(101f, zone.MinResult);
            Assert.Equal(125f, zone.MaxResult);

            // When ZoneIsArea is false, the zone and the area no longer pair, and each is reported
            // as unmatched.
            Combiner strict = Run("A+B", new MatchingRule { ZoneIsArea = false }, a, b);
            Assert.Empty(strict.Result.GetCommands(Repository));
            Assert.Equal(2, strict.Warnings.OfType<MissingMatchWarning>().Count());
        }
    }
}
