/*
 * Checks the adapter and device registries: which types are registered and how they sort, and URI
 * parsing into shared adapter instances with query properties applied. It also covers rejection of
 * unknown names and properties, device creation by name, and adapter support per device type. The
 * remaining tests cover the sensor flag, the address parsers' ranges and formats, and reading a
 * type's summary from its XML doc file.
 */
using System;
using System.Linq;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX.IO.Tinkerforge;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void AdapterRegistryParsesUrisAndSharesInstances()
        {
            var names = Adapter.Types.Select(t => t.Name).ToArray();
            // Superset allows adapter types beyond these, as long as all of these are present.
            Assert.Superset(new[] { "CAN", "FNGEN", "GPIB", "SERIAL", "TCP", "TEXT", "TF", "UDP", "WYDLL" }.ToHashSet(), names.ToHashSet());
            // The registered types must already be in ordinal order.
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
            Assert.Equal(new[] { "TCP" }, Adapter.GetAvailable("TCP"));
            Assert.Contains("GPIB0", Adapter.GetAvailable(typeof(GPIB)));
            Assert.Empty(Adapter.GetAvailable(typeof(CAN)));   // abstract, no concrete CAN board

            var a = Adapter.Parse("TCP://127.0.0.1:1?Listen=2");
            Assert.IsType<TCP>(a);
            Assert.Equal(2, ((TCP)a).Listen);
            // The same URI string returns the same instance, while another port gives a new one.
            Assert.Same(a, Adapter.Parse("TCP://127.0.0.1:1?Listen=2"));
            Assert.NotSame(a, Adapter.Parse("TCP://127.0.0.1:2"));
            Assert.IsType<FNGEN>(Adapter.Parse("FNGEN"));       // bare name gets ":///"
        }

        [Fact]
        public void AdapterRegistryRefusesBadInput()
        {
            Assert.Throws<ArgumentException>(() => Adapter.Parse("NOSUCH://127.0.0.1:5"));
            Assert.Throws<ArgumentException>(() => Adapter.GetAvailable("NOSUCH"));
            Assert.Throws<ArgumentException>(() => Adapter.GetAvailable(typeof(string)));
            // A query key that names no adapter property is rejected.
            Assert.Throws<ArgumentException>(() => Adapter.Parse("TCP://127.0.0.1:3?NoProperty=1"));
        }

        [Fact]
        public void DeviceRegistryCreatesDevicesByName()
        {
            var names = Device.TypeNames;
            Assert.Contains("GenericDevice", names);
            Assert.Contains("KeithleyModel2000", names);
            Assert.Contains("RadiometerUnit", names);
            Assert.DoesNotContain("Unit1600", names);           // abstract
            Assert.DoesNotContain("Goniometer", names);         // composite, not a Device

            var dev = Device.Parse("TFIndustrialPTC?GetDataDoneEventMinDelay=50");
            Assert.IsType<TFIndustrialPTC>(dev);
            // The query part is kept as the device's DefaultProperties string, leading '?'
            // included.
            Assert.Equal("?GetDataDoneEventMinDelay=50", ((Device)dev).DefaultProperties);
            Assert.Throws<ArgumentException>(() => Device.Parse("NoSuchDevice?x=1"));

            // GenericDevice lists neither TF nor WYDLL, and the names come back in ordinal order.
            Assert.Equal(new[] { "CAN", "FNGEN", "GPIB", "SERIAL", "TCP", "TEXT", "UDP" }, Device.GetSupportedAdaptertypeNames(typeof(GenericDevice)));
            Assert.Equal(new[] { typeof(GPIB), typeof(TCP) }, Device.GetSupportedAdaptertypes(typeof(C1210)));
            Assert.Throws<ArgumentException>(() => Device.GetSupportedAdaptertypes(typeof(Unit1600)));

            Assert.True(Device.IsSensor(typeof(TFIndustrialPTC)));
            Assert.True(Device.IsSensor(typeof(RadiometerUnit)));
            Assert.False(Device.IsSensor(typeof(GenericDevice)));
            Assert.False(Device.IsSensor(typeof(Goniometer)));
        }

        [Fact]
        public void AddressParsers()
        {
            var g = new GpibAddr("5,96");
            Assert.Equal((5, 96), (g.PA, g.SA));
            Assert.Equal("5,96", g.ToString());
            Assert.Equal("7", new GpibAddr("7").ToString());
            // 32 is rejected for the primary address, and 50 for the secondary while 96 is
            // accepted; a missing primary address is a format error.
            Assert.Throws<OverflowException>(() => new GpibAddr("32"));
            Assert.Throws<OverflowException>(() => new GpibAddr("5,50"));
            Assert.Throws<FormatException>(() => new GpibAddr(",5"));
            // Only decimal is parsed: 291 is the value of 0x123, but the hex form throws.
            Assert.Equal(291, new CANid("291").id);
            Assert.Throws<FormatException>(() => new CANid("0x123"));
            // 65535 is the largest SPI id accepted.
            Assert.Equal(65535, new SPIid("65535").id);
            Assert.Throws<OverflowException>(() => new SPIid("65536"));
        }

        [Fact]
        public void DocSummaryComesFromTheXmlDocFile()
        {
            var summary = typeof(Adapter).GetDocSummary();
            Assert.StartsWith("Basisklasse für alle Adapter.", summary);
            // The summary comes back as a single line.
            Assert.DoesNotContain("\n", summary);
            Assert.ThrowsAny<Exception>(() => typeof(RegistryTests).GetDocSummary());  // no xml beside the test assembly
        }
    }
}
