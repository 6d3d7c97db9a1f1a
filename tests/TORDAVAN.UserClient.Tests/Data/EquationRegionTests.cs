using System;
using System.IO;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// The chromaticity acceptance region. EquationRegion and Equation carry no _ClassID,
    /// so the program knows them only as stored types of the database (an ObjectType naming the
    /// class by AssemblyName/PrebuiltType, Equation as the ComplexType of its Equations container).
    /// The test imports such types as XML (the way the database gets its types), creates a region
    /// of the stored class, extends its Equations container and asks _Inside.
    /// </summary>
    public class EquationRegionTests : IDisposable
    {
        private const string RegionClass = "e9a10000-0000-4000-8000-000000000001";
        private const string EquationClass = "e9a10000-0000-4000-8000-000000000002";
        private const string EquationContainer = "e9a10000-0000-4000-8000-000000000003";
        private const string FloatType = "0ac0ac0a-c0ac-0bec-0003-000000000028";
        private const string ObjectIDType = "0ac0ac0a-c0ac-0bec-0003-000000000002";
        private const string ColorType = "6f2b1d9e-0c3a-4d51-9a07-1b3c5e7d0131";

        private static readonly string Types = @"<?xml version=""1.0"" encoding=""utf-8""?>
<VELNENEX Version=""1.0"" Main=""" + RegionClass + @""">
  <Object ID=""" + RegionClass + @""" Class=""0ac0ac0a-c0ac-0bec-0003-000000000001"" Name=""EquationRegion"">
    <Field Name=""AssemblyName"">TORDAVAN.UserClient.dll</Field>
    <Field Name=""PrebuiltType"">TORDAVAN.UserClient.Data.EquationRegion</Field>
    <Field Name=""BaseType"">0ac0ac0a-c0ac-0bec-0003-000000000002</Field>
    <Field Name=""Fields"">
      <Container>
        <ComplexField Name=""LineColor"" ID=""4156daed-5eee-4220-aa2e-4b699236ea9a"" Type=""" + ColorType + @""" />
        <ComplexField Name=""LineWidth"" ID=""84334535-d357-461d-92cb-e9ff9f55c210"" Type=""" + FloatType + @""" />
        <ComplexField Name=""LineType"" ID=""1fe36732-8efc-4a03-b374-b3df7914e584"" Type=""" + ObjectIDType + @""" />
        <ComplexField Name=""FillColor"" ID=""b89ac9d6-0c38-4978-a7bb-c8a2b485592c"" Type=""" + ColorType + @""" />
        <ComplexField Name=""Equations"" ID=""c0414a80-6323-47ba-8ddc-129af722be4d"" Type=""" + EquationContainer + @""" />
      </Container>
    </Field>
  </Object>
  <Object ID=""" + EquationClass + @""" Class=""0ac0ac0a-c0ac-0bec-0003-000000000004"" Name=""Equation"">
    <Field Name=""AssemblyName"">TORDAVAN.UserClient.dll</Field>
    <Field Name=""PrebuiltType"">TORDAVAN.UserClient.Data.Equation</Field>
    <Field Name=""Fields"">
      <Container>
        <ComplexField Name=""leftComponent"" ID=""909fddd5-06aa-4ed1-890e-58b7e4543047"" Type=""" + ObjectIDType + @""" />
        <ComplexField Name=""EquationType"" ID=""159c162f-d535-4141-bdbb-dad28a642331"" Type=""" + ObjectIDType + @""" />
        <ComplexField Name=""A"" ID=""86a5f045-8be3-44e6-8c76-3342bbf572ea"" Type=""" + FloatType + @""" />
        <ComplexField Name=""rightComponent"" ID=""f17e2dab-06ac-4fbd-b23a-79dc4b1e33c7"" Type=""" + ObjectIDType + @""" />
        <ComplexField Name=""B"" ID=""56b34a34-365f-45bb-b3a0-9e73cf04ffae"" Type=""" + FloatType + @""" />
      </Container>
    </Field>
  </Object>
  <Object ID=""" + EquationContainer + @""" Class=""0ac0ac0a-c0ac-0bec-0003-000000000007"" Name=""Container"">
    <Field Name=""ComponentType"">" + EquationClass + @"</Field>
  </Object>
</VELNENEX>
";

        private readonly CombinationDatabase _db = new CombinationDatabase();
        private readonly string _file = Path.Combine(Path.GetTempPath(), "equationregion_" + Guid.NewGuid().ToString("N") + ".xml");
        private IRepository Repository => _db.Repository;

        public void Dispose()
        {
            _db.Dispose();
            try { File.Delete(_file); } catch (IOException) { }
        }

        private EquationRegion NewRegion()
        {
            File.WriteAllText(_file, Types);
            Dictionary root = Repository._Root;
            Assert.NotNull(ImportContextHelper.ImportXML(root._Application, Repository, root, root._prop_Objects, ObjectID.Null, _file));
            // as CombinationDatabase does for the _ClassID types: the test host has no entry assembly
            ((VELNENEX.Core.Types.Type)Repository.TryGetObject(new ObjectID(RegionClass)).ObjectValue)._UnderlyingType = typeof(EquationRegion);
            ((VELNENEX.Core.Types.Type)Repository.TryGetObject(new ObjectID(EquationClass)).ObjectValue)._UnderlyingType = typeof(Equation);
            return Repository.create<EquationRegion>(new ObjectID(RegionClass), false);
        }

        private static void AddEquation(EquationRegion region, ObjectID left, ObjectID type, float a, float b)
        {
            region.Equations.Extend(new ObjectID(EquationClass));
            Equation equation = region.Equations[region.Equations.Count - 1];
            equation.leftComponent = left;
            equation.EquationType = type;
            equation.A = a;
            equation.B = b;
        }

        [Fact]
        public void Diagram_outline_is_clipped_by_the_stored_limits()
        {
            EquationRegion region = NewRegion();
            // y <= 0.4; x >= 0.2 y + 0.25; z = 1 - x - y <= 0.4 (i.e. x + y >= 0.6)
            AddEquation(region, ColorComponents.componentY, EquationType.eqtLessOrEqual, 0, 0.4f);
            AddEquation(region, ColorComponents.componentX, EquationType.eqtGreaterOrEqual, 0.2f, 0.25f);
            AddEquation(region, ColorComponents.componentZ, EquationType.eqtLessOrEqual, 0, 0.4f);

            Assert.True(region._Inside(0.35f, 0.35f));     // 0.35 >= 0.32, x + y = 0.7
            Assert.False(region._Inside(0.35f, 0.45f));    // y above 0.4
            Assert.False(region._Inside(0.31f, 0.35f));    // x below 0.2*0.35 + 0.25 = 0.32
            Assert.False(region._Inside(0.33f, 0.25f));    // x + y = 0.58
            Assert.True(region._Inside(0.6f, 0.3f));
            // the diagram outline itself still bounds the region: below the purple line
            // (at x = 0.6 it lies at y = 0.23) and right of the spectrum locus
            Assert.False(region._Inside(0.6f, 0.15f));
            Assert.False(region._Inside(0.75f, 0.3f));
        }

        [Fact]
        public void Region_without_limits_is_the_whole_diagram_and_is_rebuilt_only_by_Update()
        {
            EquationRegion region = NewRegion();
            Assert.True(region._Inside(0.33f, 0.33f));
            Assert.True(region._Inside(0.1f, 0.7f));        // green corner of the locus
            Assert.False(region._Inside(0.7f, 0.7f));
            Assert.False(region._Inside(0.05f, 0.05f));

            // a limit added later takes effect with the next Update only
            AddEquation(region, ColorComponents.componentY, EquationType.eqtLessOrEqual, 0, 0.5f);
            Assert.True(region._Inside(0.1f, 0.7f));
            region.Update();
            Assert.False(region._Inside(0.1f, 0.7f));
            Assert.True(region._Inside(0.33f, 0.33f));
        }
    }
}
