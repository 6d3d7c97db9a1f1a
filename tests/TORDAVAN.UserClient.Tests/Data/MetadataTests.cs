/*
 * Checks that a Combiner run over two measurements gives its result a metadata snapshot taken from
 * the master measurement, the one whose variable the formula uses. The Measurement helper builds
 * each source with a one-point program and distinctive laboratory, context and execution fields,
 * so every asserted value shows which measurement it came from. After Run the test changes the
 * master measurement and expects the snapshot to keep the old values. It then expects the
 * snapshot's timestamp to fall between the start of the run and the assertion.
 */
using System;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.MeasurementCombination.Formulas;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using TORDAVAN.UserClient.Tests.Combination;
using Tools.Math.Ranges;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The measurement metadata snapshots (Measurement*Metadata.CopyFrom) as the combiner
    /// takes them: each measurement's metadata copied from the measurement, the result's from the
    /// master measurement (the lowest formula variable), the comment from the combiner input.
    /// </summary>
    public class MetadataTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// The value becomes the point's min and max result, Current is set to twice the ratio, and
        /// the customer doubles as UserID, so each field traced into the result shows which
        /// measurement supplied it.
        /// </summary>
        private Cmd.Measurement Measurement(string name, string country, ObjectID customer, ObjectID channel, float ratio, float value)
        {
            // A done point at H 1, V -2 gives each measurement a measured result for the combiner
            // to read.
            var point = Repository.create<Cmd.Point>(Cmd.Point._ClassID, false);
            point.Name = "P1";
            point.H = 1;
            point.V = -2;
            point.minHPosition = point.maxHPosition = 1;
            point.minVPosition = point.maxVPosition = -2;
            point.minResult = point.maxResult = value;
            point.ResultUnit = UnitType.Cd;
            point.PositionUnit = UnitDegPerc.unitDeg;
            point.Distance = 25;
            point.State = CommandState.csDone;
            var program = Repository.create<Cmd.Program>(Cmd.Program._ClassID, false);
            program.Commands.Append(point);

            var measurement = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            measurement.Name = name;
            measurement.Program = program.ObjectID;
            measurement.Country = country;
            measurement.Customer = customer;
            measurement.SampleIdent = name + "-sample";
            measurement.Channel = channel;
            measurement.Ratio = ratio;
            measurement.Current = 2 * ratio;
            measurement.Comment = name + " comment";
            measurement.UserID = customer;
            return measurement;
        }

        [Fact]
        public void Result_takes_the_metadata_of_the_master_measurement()
        {
            // Separate IDs per measurement let customer, channel and user be told apart in the
            // result.
            ObjectID customerA = ObjectID.New(), customerB = ObjectID.New();
            ObjectID channelA = ObjectID.New(), channelB = ObjectID.New();
            var a = Measurement("A", "DE", customerA, channelA, 1.5f, 10);
            var b = Measurement("B", "FR", customerB, channelB, 3f, 4);

            var input = new CombinerInput
            {
                SourceRepository = Repository,
                TargetRepository = Repository,
                MatchingRule = new MatchingRule(),
                BoundsCombinationRule = BoundsCombinationRule.Ignore,
            };
            input.AppendMeasurement(a.ObjectID);
            input.AppendMeasurement(b.ObjectID);
            // only variable B (the second measurement) is used, so B is the master
            input.Formula = new Formula("2*B", 2);
            // Taken before the combiner is built, so the InRange check below brackets the whole
            // run.
            DateTime before = DateTime.Now;
            var combiner = new Combiner(input);
            combiner.Run();

            // the snapshot is taken: later changes of the measurement do not reach it
            b.Country = "IT";
            // channelA belongs to A, so a live link to B would now show A's channel instead of
            // channelB.
            b.Channel = channelA;

            var metadata = combiner.Result.Metadata;
            Assert.Equal("FR", metadata.Laboratory.Country);
            Assert.Equal(customerB, metadata.Context.Customer);
            Assert.Equal("B-sample", metadata.Context.SampleIdent);
            Assert.Equal(channelB, metadata.Execution.Channel);
            Assert.Equal(3f, metadata.Execution.Ratio);
            // B's Current is 2 * 3 = 6 from the helper.
            Assert.Equal(6f, metadata.Execution.Current);
            Assert.Equal("B comment", metadata.Comment);
            Assert.Equal(customerB, metadata.UserID);
            // the time of the snapshot, not of the measurement
            Assert.InRange(metadata.DateTime, before, DateTime.Now);
        }
    }
}
