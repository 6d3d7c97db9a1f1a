using System;
using TORDAVAN.UserClient.Commands;
using Vehicle = TORDAVAN.UserClient.Data.Vehicle;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> The measurements with behaviour of their own (VMS offsets, GOCL headlamp selection) </summary>
    public class MeasurementKindsTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void Vms_measurement_measures_its_program_relative_to_its_offsets()
        {
            var point = _f.Create<Point>(Point._ClassID);
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(point);
            var measurement = _f.Create<VMSmeasurement>(VMSmeasurement._ClassID);
            measurement.Program = program.ObjectID;
            measurement.Channel = ObjectID.New();
            measurement.HorOffset = 5f;
            measurement.VerOffset = -3f;

            Assert.Equal(CommandState.csDone, measurement.Execute(_f.Lab));

            // the point at relative 0/0 lies at the offsets
            Assert.Equal(LabFixture.Intensity(5f, -3f), point.maxValue, 2);
        }

        [Fact]
        public void Gocl_measurement_selects_the_headlamp_position_of_its_mounting_and_light_function()
        {
            // the second initialisation phase runs when the repository reads an object: there a measurement
            // without vehicle gets a test vehicle, and a vehicle without positions gets its positions
            var measurement = _f.Create<GOCLMeasurement>(GOCLMeasurement._ClassID);
            measurement._CallPostInitialize();
            var vehicle = _f.Repository.TryGet<Vehicle>(measurement.Vehicle);
            Assert.Equal("Test vehicle", vehicle.Name);
            vehicle._CallPostInitialize();

            measurement.Mounting = Mounting.Right;
            measurement.LightFunction = LightFunction.DippedBeam;

            Assert.Equal(vehicle.RightLowBeamPosition, measurement.SelectedHeadlampLocation3DRotated);
            Assert.Equal(vehicle.RightLowBeamRAWPosition, measurement.SelectedHeadlampLocation3DUNRotated);
            Assert.True(measurement.RightLBSelected);

            measurement.LightFunction = LightFunction.MainBeam;
            Assert.Equal(vehicle.RightHighBeamPosition, measurement.SelectedHeadlampLocation3DRotated);
            Assert.True(measurement.RightHBSelected);
            Assert.False(measurement.RightLBSelected);
        }
    }
}
