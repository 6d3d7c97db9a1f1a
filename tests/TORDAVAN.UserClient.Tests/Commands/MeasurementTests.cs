/*
 * Each test gets a fresh LabFixture, with its own database and simulated laboratory, and runs a
 * Measurement built by NewMeasurement against it. The tests then check the measurement's state,
 * the laboratory's power, current, voltage and print flags, and the readings stored on the
 * program's points. One test calls ValidateInput directly, to show which missing field or device
 * it refuses first.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.InputValidation;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> A whole measurement run and the input validation before it </summary>
    public class MeasurementTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so no database or laboratory
        /// state carries over between tests; Dispose deletes the fixture's directory.
        /// </summary>
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Commands go into a fresh Program in argument order, and the measurement refers to the
        /// program only by its ObjectID.
        /// </summary>
        private Measurement NewMeasurement(ObjectID channel, params Command[] commands)
        {
            var program = _f.Create<Program>(Program._ClassID);
            foreach (var command in commands)
                program.Commands.Append(command);
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Name = "run";
            measurement.Program = program.ObjectID;
            measurement.Channel = channel;
            // These two values are the ones the first test expects to find on the laboratory after
            // Execute.
            measurement.Current = 2f;
            measurement.Voltage = 13.5f;
            return measurement;
        }

        [Fact]
        public void Measurement_powers_the_lamp_runs_its_program_and_prints()
        {
            var point = _f.Create<Point>(Point._ClassID);
            point.H = -4f; point.V = 6f;
            // Expected reading I(-4, 6) = 500 - 40 - 30 = 430 cd.
            var measurement = NewMeasurement(ObjectID.New(), point);

            ObjectID state = measurement.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            Assert.True(_f.Lab.PowerOn);
            Assert.Equal(2f, _f.Lab.Current);
            Assert.Equal(13.5f, _f.Lab.Voltage);
            Assert.True(_f.Lab.Printed);
            Assert.True(measurement.Bulb.IsValid());      // a manual bulb holds the run's values
            Assert.Equal(LabFixture.Intensity(-4f, 6f), point.maxValue, 2);
        }

        [Fact]
        public void Measurement_whose_channel_the_laboratory_lacks_ends_with_error_and_runs_nothing()
        {
            var point = _f.Create<Point>(Point._ClassID);
            // A Null channel is one the laboratory lacks, so Execute stops before the program; the
            // point stays undone and nothing is printed.
            var measurement = NewMeasurement(ObjectID.Null, point);

            Assert.Equal(CommandState.csError, measurement.Execute(_f.Lab));
            Assert.False(point._IsDone);
            Assert.False(_f.Lab.Printed);
        }

        [Fact]
        public void Validation_refuses_missing_light_function_and_unavailable_device()
        {
            var channel = ObjectID.New();
            var measurement = NewMeasurement(channel, _f.Create<Point>(Point._ClassID));
            // With no light function set, this is the first check to fail; the empty set is the
            // second argument ValidateInput takes.
            Assert.Throws<LightFunctionRequiredException>(() => measurement.ValidateInput(_f.Lab, new System.Collections.Generic.HashSet<ObjectID>()));

            // Light function, customer and project are filled in so that validation reaches the
            // device check, which refuses once the available devices hold only an ID other than
            // this measurement's channel.
            measurement.LightFunction = LightFunction.HeadLamp;
            measurement.Customer = ObjectID.New();
            measurement.Project = ObjectID.New();
            _f.Lab.AvailableDevices.Add(ObjectID.New());
            Assert.Throws<DeviceNotAvailableException>(() => measurement.ValidateInput(_f.Lab, new System.Collections.Generic.HashSet<ObjectID>()));
        }

        [Fact]
        public void Measurement_stabilizes_the_lamp_before_its_program()
        {
            var point = _f.Create<Point>(Point._ClassID);
            var measurement = NewMeasurement(ObjectID.New(), point);
            var stabilize = _f.Create<Stabilize>(Stabilize._ClassID);
            stabilize.H = 3f; stabilize.V = 1f;
            stabilize.StabilizeTime = TimeSpan.FromSeconds(2);
            stabilize.SampleTime = TimeSpan.FromMilliseconds(500);
            // The link is set both ways: the stabilize command names the measurement as its
            // parent, and the measurement names the stabilize command.
            stabilize.Parent = measurement.ObjectID;
            measurement.Stabilize = stabilize.ObjectID;

            Assert.Equal(CommandState.csDone, measurement.Execute(_f.Lab));

            Assert.Equal(CommandState.csDone, stabilize.State);
            // 25 is the distance of the fixture's distribution grid.
            Assert.Equal(25f, stabilize.DeviceDistance);       // the reference reading fixed the distance
            Assert.True(_f.Lab.PowerOn);
            // The program still runs after stabilisation.
            Assert.True(point._IsDone);
        }
    }
}
