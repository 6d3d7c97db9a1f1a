/*
 * Runs each batch command of the start application against a temporary database that BatchDatabase
 * builds from the shipped initial XML plus the object XML a test passes in. A test writes its
 * objects with the statically imported helpers (AddTo, Obj, Dict, Field, Container) and runs a
 * command line through Run, which returns the exit code and collects the printed text in Output.
 * It then reopens the saved database with Open and reads fields back through Find, Value, Names
 * and Elements. Objects made by a test get IDs from Id, and the named constants are the class and
 * field IDs the commands read and write.
 */
using System.IO;
using System.Linq;
using VELNENEX.Core;
using Xunit;
using static TORDAVAN.Start.Tests.BatchDatabase;
using Object = VELNENEX.Core.Object;

namespace TORDAVAN.Start.Tests
{
    /// <summary>
    /// The batch commands of ELVIFENBatchApplication, each run by the start command on a database
    /// made from the shipped initial XML plus the objects the command works on.
    /// </summary>
    public class BatchCommandTests
    {
        /// <summary>
        /// Class and field IDs that tests write into object XML or compare, as strings, with
        /// Class.ToString() and field values read back, so each must match the stored ID character
        /// for character.
        /// </summary>
        const string LaborCommunication = "13c55a7c-4fe7-409a-a20c-d89f2017ff04";
        const string CommCommand = "b5f4c724-db97-4c6e-b3ed-1589e8e1cad7";
        const string CommMessage = "e03fe718-db6c-40f4-8c15-f2cc30f41606";
        const string CommProcessID = "131172a3-f3aa-4597-abfb-de69da85ddcc";
        const string CommActiveConnection = "827145c8-fbb6-4240-aa0e-a0b0d0e6dc55";
        const string SimulatedLaboratory = "9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1e01";
        const string HardwareOK = "9b4d2e61-7a3c-4f08-b5e1-3c6d8a2f1f04";
        const string SubCommand = "4010a762-aaa4-4193-bf57-7c66375eee70";
        const string AngleSensorType = "d3ae69cd-2c29-4f98-860f-18cc71665a18";
        const string LookupTablePositive = "00ad9a0c-3be8-4426-a97d-4fb53c54c6f1";
        const string SelectMeasurement = "55e315d8-a4df-464c-b92d-0c9ddaedbf1a";
        const string SelectCustomer = "08a82351-c0d8-413d-ac93-aca1f3032aeb";
        const string Page = "6eb208f1-9971-4dab-beb1-2b6bf7399718";
        const string PageBody = "5b340ce0-e72b-4b38-8255-9753c7e8c0f3";
        const string ReportsGroup = "9d04c323-903b-4f8a-984d-a9f892f40511";
        const string GridTable = "ed48928e-4063-4251-98ae-63c200c6680d";
        const string BrareliaSystemCommand = "105080ff-7b0c-4263-86f4-3efe0554194e";
        const string BrareliaText = "896f6352-19cd-47ed-82ec-424ee68a2cfb";
        const string ToggleRelativeHardware = "03512114-7a3c-419f-9865-717638a61180";
        const string ToggleBrarelia = "f688a5c6-2874-40d0-bf85-e94c658cdaaf";
        const string ToggleRelativePosition = "1d928b62-3233-4bcf-bfbb-1c641aec5879";
        const string MirrorPosition = "1d373e53-31c8-4ee7-9e84-24550228bdc1";
        const string CheckBox = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c06";
        const string CheckBoxEnabled = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d07";
        const string EvaluationPassed = "7e4117e5-4711-f1ed-0102-000000000001";
        const string Iteration = "b9187fea-1e02-42ab-96bc-2ded4ddf5f2f";
        const string Table = "d786d7b4-b781-49e9-b2e3-97acb166bab9";
        const string TableHeaderColumn = "719cf817-86c1-4fd2-a95b-a35df96ea031";
        const string VMSmeasurement = "4150b61c-d166-46df-8b20-e917a1b54596";
        const string MovingTable = "625f3fe7-2402-49d1-957b-56baf1ffed36";
        const string Program = "eda61b41-8a2f-49f8-9f51-f7fa7f8793b3";
        const string ProgramColorArea = "d9120bb1-be0a-4ddf-986e-a39c9a3ba20e";
        const string ColorArea = "c0a7e2d1-5b3f-4e6a-9d84-2f1c3b5a7e01";
        const string StandardBulb = "685a0998-f358-4d0b-b8a2-8173874866fc";
        const string KeyValue = "0ac0ac0a-c0ac-0bec-0001-000000000203";
        const string ToolStripMenuItem = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c05";
        const string Click = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d05";
        const string RemoveAction = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c02";
        const string DialogAction = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c01";
        const string DialogField = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d01";
        const string RemoveObjectDialog = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c03";
        const string Measurement = "292a446a-677f-490f-b02c-350cec66e036";
        const string UnitDeg = "e226a1fb-8487-4f0a-bbc5-08a435c60b77";
        const string UnitCd = "7e4117e5-4711-e70b-0002-000000000002";
        const string CommandDone = "7e4117e5-4711-e70b-0001-000000000003";
        const string CombinedCommands = "9b4b27eb-bd0c-4b50-950e-b0378fb604fa";
        const string CombinedMaxResult = "85b2275b-a916-44b6-864a-124dbc119875";
        const string CombinerResult = "7d6c3453-5161-4d66-aa5c-a5a52937028e";
        const string Point = "7e4117e5-4711-c1a5-0104-000000000001";
        const string Distance = "25a737c2-043d-4d3b-8630-4764758c25c1";
        const string DeviceDistance = "03824c57-201e-4046-b076-f95cce2e31e2";
        const string ResultUnit = "4fc149cb-2a67-4d9d-b798-e42ff2188193";
        const string DeviceUnit = "01a041a4-d88f-4862-8b03-221596d30e30";
        const string FlickerCommand = "bfc8c548-4904-4279-be5a-f3e8b0006af7";
        const string FlickerResults = "9f3d89d0-1cb0-45c7-85f1-b6c0e83670db";
        const string EnergyStarResult = "d0e36f7b-05ec-4934-9fde-3f19e8924848";
        const string FlickerResult = "722e919a-e514-409d-80ce-24efba27e0cb";

        /// <summary>
        /// Gives each test object a fixed, readable ID, e.g. Id(903) →
        /// "aaaaaaaa-0000-4000-8000-000000000903"; the decimal padding never yields hex letters, so
        /// IDs such as Header's ...f001 cannot collide with these.
        /// </summary>
        static string Id(int n)
        {
            return string.Format("aaaaaaaa-0000-4000-8000-{0:D12}", n);
        }

        /// <summary>
        /// Uses Id(900) to Id(903). Extra IDs a caller passes are listed in the Configuration
        /// dictionary Id(901) after the link object Id(902), and callers may hang further objects
        /// under the Data dictionary Id(903).
        /// </summary>
        static string Operator(params string[] configurationObjects)
        {
            // a second user whose Configuration links to the main user under the main user alias
            return AddTo(UserDict, "0ac0ac0a-c0ac-0bec-0003-000000000050", Id(900))
                + Obj(Id(900), UserClass, "Operator", UserDict, Container("Objects", Id(901), Id(903)))
                + Dict(Id(901), "Configuration", Id(900), new[] { Id(902) }.Concat(configurationObjects).ToArray())
                + Obj(Id(902), LinkClass, "JORDAN", Id(901), Field("Reference", Jordan))
                + Dict(Id(903), "Data", Id(900));
        }

        /// <summary>
        /// Field ID of the colour area's corner container, used by RunTwice to count the corners
        /// read back.
        /// </summary>
        const string Corners = "c0a7e2d1-5b3f-4e6a-9d84-2f1c3b5a7f01";

        /// <summary> Data\Database\ColorAreas\Red (three corners) and a program "Lamp" whose colour area it is </summary>
        static string[] RedColorArea()
        {
            // Three Element entries with X 0.6, 0.7 and 0.65 and Y 0.3 each, so the stored
            // container must hold three corners.
            string corners = string.Concat(new[] { "0.6", "0.7", "0.65" }.Select(x => "<Element>" + Field("X", x) + Field("Y", "0.3") + "</Element>"));
            // Uses Id(10) to Id(13): Database, ColorAreas, the Red area and the Lamp program
            // pointing at it, so callers must not reuse those numbers.
            return new[] { AddTo(JordanData, DictionaryClass, Id(10), Id(13)),
                Dict(Id(10), "Database", JordanData, Id(11)), Dict(Id(11), "ColorAreas", Id(10), Id(12)),
                Obj(Id(12), ColorArea, "Red", Id(11), "<Field Name=\"Corners\"><Container>" + corners + "</Container></Field>"),
                Obj(Id(13), Program, "Lamp", JordanData, Field("ColorArea", Id(12))) };
        }

        /// <summary> runs the command, then again in a second run on the database the first one saved </summary>
        static IRepository RunTwice(BatchDatabase db, string command)
        {
            Assert.Equal(0, db.Run(command));
            // Without the init file, the second run has to start from what the first one saved, so
            // anything lost while saving shows up in the asserts below.
            File.Delete(db.InitFile);
            Assert.Equal(0, db.Run(command));
            IRepository repository = db.Open();
            Object red = Find(repository, @"User\JORDAN\Data\Database\ColorAreas\Red");
            // Three corners after two save and load cycles shows the container field survives the
            // command.
            Assert.Equal(3, ((IContainerBase)red._Property[new System.Guid(Corners)]).Count);
            // Lamp must still point at the same Red object ID, not at a copy or a cleared
            // reference.
            Assert.Equal(red.ObjectID, Value<ObjectID>(Find(repository, @"User\JORDAN\Data\Lamp"), ProgramColorArea));
            return repository;
        }

        [Fact]
        public void Analyze_clears_the_sub_command_of_a_labor_communication_and_keeps_the_colour_areas()
        {
            using (var db = new BatchDatabase(RedColorArea().Concat(new[] { AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), LaborCommunication, "Comm", JordanData, Field("SubCommand", JordanData)) }).ToArray()))
            {
                // SubCommand was set to JordanData only so that some existing ID is there to be
                // cleared.
                Object comm = Find(RunTwice(db, @"analyze -main=User\JORDAN"), @"User\JORDAN\Data\Comm");
                Assert.True(Value<ObjectID>(comm, SubCommand).IsNull());
            }
        }

        [Fact]
        public void Anglesensor_stores_the_lookup_table_read_from_a_csv_file()
        {
            using (var db = new BatchDatabase())
            {
                string csv = Path.Combine(db.Directory, "sensor.csv");
                // A header plus 300 rows of index, low and high; the comma-to-dot replacement
                // keeps the file the same under cultures that write decimal commas.
                File.WriteAllLines(csv, new[] { "index;low;high" }.Concat(Enumerable.Range(0, 300).Select(i => string.Format("{0};{1:0.00};{2:0.00}", i, i / 100.0, i / 100.0 + 0.005).Replace(',', '.'))));
                Assert.Equal(0, db.Run(@"anglesensor -target=User\JORDAN\Data -name=Sensor1 -file=" + csv));
                Object sensor = Find(db.Open(), @"User\JORDAN\Data\Sensor1");
                Assert.NotNull(sensor);
                Assert.Equal(AngleSensorType, sensor.Class.ToString());
                // Only checks that the lookup table blob is filled, not its content.
                Assert.False(Value<VELNENEX.Core.Types.Blob.BlobData>(sensor, LookupTablePositive).IsEmpty);
            }
        }

        [Fact]
        public void Anglesensor_with_a_target_that_names_no_dictionary_fails_and_changes_nothing()
        {
            using (var db = new BatchDatabase())
            {
                string csv = Path.Combine(db.Directory, "sensor.csv");
                File.WriteAllLines(csv, new[] { "index;low;high", "0;0;0" });
                // Exit code 1 plus the message shows the failure is reported rather than thrown.
                Assert.Equal(1, db.Run(@"anglesensor -target=User\Nobody -name=Sensor1 -file=" + csv));
                Assert.Contains(@"Target dictionary not found: User\Nobody", db.Output);
                // Nothing was created under the main user's data, so the failed command left no
                // partial result.
                Assert.Null(Find(db.Open(), @"User\JORDAN\Data\Sensor1"));
            }
        }

        [Fact]
        public void Clearusertemplates_clears_the_measurement_filter_of_every_user()
        {
            // The template's Customer field points at JordanData only so that a set reference
            // exists to be cleared.
            using (var db = new BatchDatabase(AddTo(JordanConfiguration, DictionaryClass, Id(1)),
                Dict(Id(1), "ObmeLix", JordanConfiguration, Id(2)),
                Dict(Id(2), "Templates", Id(1), Id(3)),
                Obj(Id(3), SelectMeasurement, "SelectMeasurement", Id(2), Field("Customer", JordanData))))
            {
                Assert.Equal(0, db.Run("clearusertemplates"));
                Object select = Find(db.Open(), @"User\JORDAN\Configuration\ObmeLix\Templates\SelectMeasurement");
                Assert.True(Value<ObjectID>(select, SelectCustomer).IsNull());
            }
        }

        [Fact]
        public void Group2report_gives_a_page_whose_body_is_a_group_a_report_body()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), Page, "ColorPointPage", JordanData, Field("Body", Id(2))),
                Obj(Id(2), ReportsGroup, "Body", Id(1), Field("Left", "10"))))
            {
                Assert.Equal(0, db.Run("group2report"));
                // The printed line names the page by its full path and the old body as a Group.
                Assert.Contains(@"Page Database root\User\JORDAN\Data\ColorPointPage Body:Group[Body]", db.Output);
                ObjectID body = Value<ObjectID>(Find(db.Open(), @"User\JORDAN\Data\ColorPointPage"), PageBody);
                // The page now refers to a new body object rather than the original Group Id(2).
                Assert.NotEqual(Id(2), body.ToString());
                // the new body is a Report (report objects need System.Drawing.Color, which only the
                // program's folder resolves, so the second run tells): it is not converted again
                Assert.Equal(0, db.Run("group2report"));
                // No Group line on the second run shows the page is left alone once converted.
                Assert.DoesNotContain("Body:Group[Body]", db.Output);
                Assert.Equal(body, Value<ObjectID>(Find(db.Open(), @"User\JORDAN\Data\ColorPointPage"), PageBody));
            }
        }

        [Fact]
        public void Icao_reports_a_grid_table_without_functions_and_ends_false()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), GridTable, "Table1", JordanData)))
            {
                // The grid table has no functions field at all; the check reports it and the exit
                // code turns 1.
                Assert.Equal(1, db.Run(@"icao -dict=User\JORDAN\Data"));
                Assert.Contains(@"GridTable Data\Table1 missing functions", db.Output);
            }
        }

        [Fact]
        public void Move_objects_by_name_pattern_to_another_dictionary()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1), Id(2)),
                Dict(Id(1), "A", JordanData, Id(3), Id(4), Id(5)),
                Dict(Id(2), "B", JordanData),
                Dict(Id(3), "X1", Id(1)), Dict(Id(4), "Y", Id(1)), Dict(Id(5), "X2", Id(1))))
            {
                // The pattern X* selects X1 and X2 but not Y.
                Assert.Equal(0, db.Run(@"move -dict=User\JORDAN\Data\A -target=User\JORDAN\Data\B -o=X*"));
                IRepository repository = db.Open();
                Assert.Equal(new[] { "Y" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\A")));
                // Moved objects keep their order, X1 before X2.
                Assert.Equal(new[] { "X1", "X2" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\B")));
            }
        }

        [Fact]
        public void Move_an_object_inside_its_dictionary_in_front_of_a_target()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "A", JordanData, Id(3), Id(4), Id(5)),
                Dict(Id(3), "First", Id(1)), Dict(Id(4), "Second", Id(1)), Dict(Id(5), "Third", Id(1))))
            {
                // The result shows that -target naming an object in the same dictionary, with
                // -index=0, places First directly in front of Third.
                Assert.Equal(0, db.Run(@"move -dict=User\JORDAN\Data\A -o=First -index=0 -target=Third"));
                IRepository repository = db.Open();
                Assert.Equal(new[] { "Second", "First", "Third" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\A")));
            }
        }

        [Fact]
        public void Move_a_field_of_a_class()
        {
            using (var db = new BatchDatabase())
            {
                // Moves the Message entry of the class's Fields list to the front, changing the
                // class definition, not an object.
                Assert.Equal(0, db.Run(@"move -class=ObmeLix\System\Classes\LaborCommunication -field=Fields -o=Message -index=0"));
                var type = (VELNENEX.Core.Types.ObjectType)Find(db.Open(), @"ObmeLix\System\Classes\LaborCommunication");
                Assert.Equal("Message", type.Fields[0].Name);
            }
        }

        [Fact]
        public void Move_userbulbs_takes_the_standard_bulbs_of_other_users_to_the_main_user()
        {
            using (var db = new BatchDatabase(Operator(),
                AddTo(JordanData, DictionaryClass, Id(1)), Dict(Id(1), "Bulbs", JordanData),
                AddTo(Id(903), DictionaryClass, Id(2)), Dict(Id(2), "Bulbs", Id(903), Id(3)),
                Obj(Id(3), StandardBulb, "H4", Id(2))))
            {
                // The operator's own Data\Bulbs (Id(2)) holds H4 before the run; the main user's
                // Bulbs starts empty.
                Assert.Equal(0, db.Run(@"move -s=userbulbs -main=User\JORDAN -default=User\Admin -target=Data\Bulbs -from=Data\Bulbs"));
                IRepository repository = db.Open();
                Assert.Equal(new[] { "H4" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\Bulbs")));
                Assert.Empty(Names(repository, (Dictionary)Find(repository, @"User\Operator\Data\Bulbs")));
            }
        }

        [Fact]
        public void Processing_restructures_the_start_and_stop_processing_of_a_user()
        {
            using (var db = new BatchDatabase(AddTo(JordanConfiguration, DictionaryClass, Id(1)),
                Dict(Id(1), "ObmeLix", JordanConfiguration, Id(2), Id(3)),
                Dict(Id(2), "ProcessStart", Id(1)),
                Dict(Id(3), "ProcessStop", Id(1), Id(4)),
                Dict(Id(4), "Labor Lights ON", Id(3))))
            {
                Assert.Equal(0, db.Run("processing"));
                IRepository repository = db.Open();
                var processing = (Dictionary)Find(repository, @"User\JORDAN\Configuration\ObmeLix\Processing");
                // The new Processing dictionary holds these four entries in exactly this order.
                Assert.Equal(new[] { "Pre", "Post", "Final", "Enable" }, Names(repository, processing));
                // The contents of the old ProcessStop end up under Final.
                Assert.NotNull(Find(repository, @"User\JORDAN\Configuration\ObmeLix\Processing\Final\Labor Lights ON"));
                // The old ProcessStart dictionary is gone once restructured.
                Assert.Null(Find(repository, @"User\JORDAN\Configuration\ObmeLix\ProcessStart"));
                // The literal is the same ID as the Measurement constant, the first object put
                // into Enable.
                Assert.Equal(new[] { "292a446a-677f-490f-b02c-350cec66e036" }, ((Dictionary)Find(repository, @"User\JORDAN\Configuration\ObmeLix\Processing\Enable")).Objects.Take(1).Select(o => o.ToString()));
            }
        }

        [Fact]
        public void Repcmdmirror_replaces_mirror_commands_of_the_users_of_the_main_user()
        {
            // Operator(Id(1)) puts the Programs dictionary into the operator's Configuration, so
            // only a user linked to the main user holds the command.
            using (var db = new BatchDatabase(Operator(Id(1)),
                Dict(Id(1), "Programs", Id(901), Id(2)),
                Obj(Id(2), BrareliaSystemCommand, "Mirror on", Id(1), Field("Text", "MIRROR"))))
            {
                Assert.Equal(0, db.Run(@"repcmdmirror -main=User\JORDAN -dict=Programs"));
                Object command = Find(db.Open(), @"User\Operator\Configuration\Programs\Mirror on");
                // The command object keeps its path but gets a new class.
                Assert.Equal(ToggleRelativeHardware, command.Class.ToString());
                // The old Text field value is carried over into the new class's field.
                Assert.Equal("MIRROR", Value<string>(command, ToggleBrarelia));
                Assert.Equal(MirrorPosition, Value<ObjectID>(command, ToggleRelativePosition).ToString());   // the shipped ObmeLix\System\Hardware\Mirror
            }
        }

        [Fact]
        public void Setcontrolreadonly_disables_the_check_boxes_of_the_passed_field()
        {
            // The check box is bound to the EvaluationPassed field and starts enabled.
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), CheckBox, "Passed", JordanData, Field("FieldID", EvaluationPassed), Field("Enabled", "true"))))
            {
                Assert.Equal(0, db.Run(@"setcontrolreadonly -target=User\JORDAN\Data"));
                Object box = Find(db.Open(), @"User\JORDAN\Data\Passed");
                // Enabled is now an expression whose text is "explicit false" rather than a plain
                // false.
                Assert.Equal("explicit false", Value<VELNENEX.Core.Expression.ExpressionValue<bool>>(box, CheckBoxEnabled).Expression);
            }
        }

        // the stored type of report columns gets a title expression field, as a database defines them
        const string Header = "aaaaaaaa-0000-4000-8000-00000000f001";

        /// <summary>
        /// The first string gives the column type its Header field, an ID Id cannot produce; the
        /// rest nest Iteration Id(1), Table Id(2) and Column Id(3) with the title "Old title".
        /// </summary>
        static string[] TitleObjects()
        {
            return new[] { AddTo(JordanData, DictionaryClass, Id(1)),
                "<Object ID=\"" + TableHeaderColumn + "\" Class=\"0ac0ac0a-c0ac-0bec-0003-000000000001\"><Field Name=\"Fields\"><Container>"
                    + "<ComplexField Name=\"Header\" ID=\"" + Header + "\" Type=\"0ac0ac0a-c0ac-0bec-0001-000000000201\" /></Container></Field></Object>",
                Obj(Id(1), Iteration, "Iteration", JordanData, Container("Elements", Id(2))),
                Obj(Id(2), Table, "Table1", Id(1), Container("ColumnIDs", Id(3))),
                Obj(Id(3), TableHeaderColumn, "Column1", Id(2), Field("Header", "Old title")) };
        }

        [Fact]
        public void Settitle_replaces_text_in_the_column_titles()
        {
            using (var db = new BatchDatabase(TitleObjects()))
            {
                // Replacing "Old" with "New" in "Old title" gives "New title".
                Assert.Equal(0, db.Run(@"settitle -target=User\JORDAN\Data -field=Header -search=Old -replace=New"));
                Object column = db.Open().TryGet<Object>(new ObjectID(Id(3)));
                Assert.Equal("New title", Value<VELNENEX.Core.Expression.ExpressionValue<string>>(column, Header).Expression);
            }
        }

        [Fact]
        public void Settitle_sets_the_column_titles_of_a_named_table()
        {
            using (var db = new BatchDatabase(TitleObjects()))
            {
                // The doubled quotes keep "-value=Total flux" as one argument despite its space;
                // Table1 has one column, and -index=1 selects it here.
                Assert.Equal(0, db.Run(@"settitle -target=User\JORDAN\Data -field=Header -index=1 -o=Table1 ""-value=Total flux"""));
                Object column = db.Open().TryGet<Object>(new ObjectID(Id(3)));
                Assert.Equal("Total flux", Value<VELNENEX.Core.Expression.ExpressionValue<string>>(column, Header).Expression);
            }
        }

        [Fact]
        public void Vmsmeasurement_clears_the_moving_table()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), VMSmeasurement, "Sign", JordanData, Field("MovingTable", JordanData))))
            {
                // This command takes its dictionary as a bare argument rather than a -target
                // switch.
                Assert.Equal(0, db.Run(@"vmsmeasurement User\JORDAN\Data"));
                Object measurement = Find(db.Open(), @"User\JORDAN\Data\Sign");
                Assert.True(Value<ObjectID>(measurement, MovingTable).IsNull());
            }
        }

        [Fact]
        public void Missing_clears_a_reference_to_an_orphaned_none_color_area()
        {
            using (var db = new BatchDatabase(RedColorArea().Concat(new[] { AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), Program, "Program", JordanData, Field("ColorArea", Id(2))),
                Obj(Id(2), ColorArea, "&lt;none&gt;", "00000000-0000-0000-0000-000000000000") }).ToArray()))
            {
                Object program = Find(RunTwice(db, @"missing -target=User\JORDAN"), @"User\JORDAN\Data\Program");
                Assert.True(Value<ObjectID>(program, ProgramColorArea).IsNull());
            }
        }

        [Fact]
        public void Update_with_an_unknown_target_fails_and_the_database_opens_in_the_next_run()
        {
            using (var db = new BatchDatabase())
            {
                // An unknown target gives exit code 1 and the message, but the database is still
                // saved.
                Assert.Equal(1, db.Run(@"update -target=User\Nobody"));
                Assert.Contains(@"Update target not found: User\Nobody", db.Output);
                // the second run opens the database the first one saved (no -initialize needed)
                File.Delete(db.InitFile);
                // The second run works on what the first one saved and succeeds with a valid
                // target.
                Assert.Equal(0, db.Run(@"update -target=User\JORDAN"));
                Assert.Contains("Update measure commands: ", db.Output);
            }
        }

        [Fact]
        public void Update_copies_distance_and_unit_of_measure_commands_to_the_device_fields()
        {
            // ResultUnit points at JordanData only because any ID is enough to see it copied.
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "Programs", JordanData, Id(2)),
                Obj(Id(2), Point, "P1", Id(1), Field("Distance", "25"), Field("ResultUnit", JordanData))))
            {
                Assert.Equal(0, db.Run(@"update -target=User\JORDAN\Data"));
                Object point = Find(db.Open(), @"User\JORDAN\Data\Programs\P1");
                // Distance 25 is copied into the device distance field.
                Assert.Equal(25f, Value<float>(point, DeviceDistance));
                Assert.Equal(JordanData, Value<ObjectID>(point, DeviceUnit).ToString());
            }
        }

        [Fact]
        public void Update_1_6_14_moves_energy_star_results_of_flicker_commands_to_the_flicker_results()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Obj(Id(1), FlickerCommand, "Flicker", JordanData, Container("EnergyStarResult", Id(2))),
                Obj(Id(2), FlickerResult, "Result", Id(1))))
            {
                // -version=1.6.14 selects the update step that moves the flicker results.
                Assert.Equal(0, db.Run(@"update -target=User\JORDAN\Data -version=1.6.14"));
                Object flicker = Find(db.Open(), @"User\JORDAN\Data\Flicker");
                // The result object keeps its ID Id(2), so it is moved, not copied.
                Assert.Equal(new[] { Id(2) }, Elements(flicker, FlickerResults).Select(o => o.ToString()));
                Assert.Empty(Elements(flicker, EnergyStarResult));
            }
        }

        [Fact]
        public void Importatf_of_a_file_that_cannot_be_read_imports_nothing_and_fails()
        {
            using (var db = new BatchDatabase())
            {
                // A relative -file name is resolved against the database folder, where this
                // unreadable file is written.
                File.WriteAllText(Path.Combine(db.Directory, "m.ATF"), "not an ATF file");
                Assert.Equal(1, db.Run(@"importatf -file=m.ATF -target=User\JORDAN\Data"));
                Assert.Contains("Measurement data not imported", db.Output);
                // The target dictionary stays empty, so a failed import adds nothing at all.
                Assert.Empty(((Dictionary)Find(db.Open(), @"User\JORDAN\Data")).Objects);
            }
        }

        [Fact]
        public void Test_combines_the_four_measurements_the_method_names()
        {
            // four measurements (the IDs _m_Test names), each with a program holding a finished point "P" of value i+1
            string[] ids = { "75ad44e6-12ea-4bd9-b26f-bd6947e3762a", "0198b174-3f04-469d-a4fa-f4fc26d20b52", "cb69c1d2-5591-4337-aa12-4914793d1ad5", "7809f658-cf4e-4cb7-83fc-c28b480e6858" };
            // For index i, the measurement refers to program Id(10 + i), which holds point Id(20 +
            // i) with minimum and maximum both i + 1, i.e. 1 to 4.
            var objects = ids.SelectMany((id, i) => new[] {
                Obj(id, Measurement, "M" + i, JordanData, Field("Program", Id(10 + i))),
                Obj(Id(10 + i), Program, "Program", id, Container("Commands", Id(20 + i))),
                Obj(Id(20 + i), Point, "P", Id(10 + i), Field("State", CommandDone), Field("PositionUnit", UnitDeg), Field("ResultUnit", UnitCd), Field("Distance", "25"),
                    Field("minResult", (i + 1).ToString()), Field("maxResult", (i + 1).ToString())) });
            // The main user's Data lists the four measurements by their fixed IDs.
            using (var db = new BatchDatabase(new[] { AddTo(JordanData, DictionaryClass, ids) }.Concat(objects).ToArray()))
            {
                Assert.Equal(0, db.Run("test"));
                IRepository repository = db.Open();
                // The combined result is stored directly under User as "Combiner Test".
                Object result = Find(repository, @"User\Combiner Test");
                Assert.Equal(CombinerResult, result.Class.ToString());
                Object point = repository.TryGet<Object>(Elements(result, CombinedCommands).Single());
                // The combined maximum is the sum of the four maxima: 1 + 2 + 3 + 4 = 10.
                Assert.Equal(10f, Value<float>(point, CombinedMaxResult));
            }
        }

        [Fact]
        public void Repairmeasurement_gives_remove_menu_items_of_views_the_remove_dialog()
        {
            // The View class is given here together with its Items field, whose ID Id cannot
            // produce.
            const string View = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c04";
            const string Items = "aaaaaaaa-0000-4000-8000-00000000f002";
            // The Views dictionary holds a Layouts[Measurement] key-value Id(2) whose value is
            // View Id(3); its Delete item Id(4) clicks RemoveAction Id(5).
            using (var db = new BatchDatabase(
                // views hold their controls in a field the database defines
                "<Object ID=\"" + View + "\" Class=\"0ac0ac0a-c0ac-0bec-0003-000000000001\"><Field Name=\"Fields\"><Container>"
                    + "<ComplexField Name=\"Items\" ID=\"" + Items + "\" Type=\"0ac0ac0a-c0ac-0bec-0003-000000000019\" /></Container></Field></Object>",
                AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "Views", JordanData, Id(2)),
                Obj(Id(2), KeyValue, "Layouts[Measurement]", Id(1), Field("Key", Id(1)), Field("Value", Id(3))),
                Obj(Id(3), View, "View", Id(2), Container("Items", Id(4))),
                Obj(Id(4), ToolStripMenuItem, "Delete", Id(3), Field("Group", Id(3)), Field("Click", Id(5))),
                Obj(Id(5), RemoveAction, "Remove", Id(4), Field("Group", Id(3)))))
            {
                Assert.Equal(0, db.Run(@"repairmeasurement -root=User\JORDAN\Data\Views"));
                IRepository repository = db.Open();
                Object item = repository.TryGet<Object>(new ObjectID(Id(4)));
                // The item keeps its ID, but Click now leads to a different action object.
                Object action = repository.TryGet<Object>(Value<ObjectID>(item, Click));
                Assert.Equal(DialogAction, action.Class.ToString());
                // The new dialog action refers to the RemoveObjectDialog.
                Assert.Equal(RemoveObjectDialog, Value<ObjectID>(action, DialogField).ToString());
            }
        }

        [Fact]
        public void Clearcommunication_of_a_user_without_a_hardware_dictionary_fails()
        {
            using (var db = new BatchDatabase())
            {
                // The shipped database has no Hardware dictionary under the main user's Data, so
                // the command fails with exit code 1.
                Assert.Equal(1, db.Run(@"clearcommunication -root=User\JORDAN"));
                Assert.Contains(@"ClearComm : User Hardware User\JORDAN\Data\Hardware not found", db.Output);
            }
        }

        [Fact]
        public void Clearcommunication_empties_the_communication_of_each_stored_laboratory()
        {
            // Gonio points at Comm through Communication, and Comm has every communication field
            // filled so each clearing can be seen.
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "Hardware", JordanData, Id(2), Id(3)),
                Obj(Id(2), SimulatedLaboratory, "Gonio", Id(1), Field("Communication", Id(3))),
                Obj(Id(3), LaborCommunication, "Comm", Id(1), Field("Command", Id(2)), Field("SubCommand", Id(2)),
                    Field("Message", "busy"), Field("ProcessID", "42"), Field("ActiveConnection", "lab-pc"))))
            {
                Assert.Equal(0, db.Run(@"clearcommunication -root=User\JORDAN"));
                Object comm = db.Open().TryGet<Object>(new ObjectID(Id(3)));
                // References become null, texts become empty and the process ID becomes 0.
                Assert.True(Value<ObjectID>(comm, CommCommand).IsNull());
                Assert.True(Value<ObjectID>(comm, SubCommand).IsNull());
                Assert.Equal("", Value<string>(comm, CommMessage));
                Assert.Equal(0, Value<int>(comm, CommProcessID));
                Assert.Equal("", Value<string>(comm, CommActiveConnection));
            }
        }

        [Fact]
        public void Hardwarecheck_checks_the_laboratories_in_nested_hardware_dictionaries_and_needs_exactly_one_path()
        {
            // distribution files are named relative to the program's working folder (the database folder)
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "Hardware", JordanData, Id(2), Id(3)), Dict(Id(2), "Lab 1", Id(1), Id(4)),
                Obj(Id(3), SimulatedLaboratory, "Gonio", Id(1), Field("DistributionFile", "lamp.ies")),
                Obj(Id(4), SimulatedLaboratory, "Gonio 2", Id(2), Field("DistributionFile", "missing.ies"), Field("HardwareOK", "True"))))
            {
                // A small IES file in LM-63-2002 format under the name Gonio uses; missing.ies is
                // never written.
                File.WriteAllLines(Path.Combine(db.Directory, "lamp.ies"), new[] { "IESNA:LM-63-2002", "TILT=NONE",
                    "1 -1 1 3 2 3 2 0 0 0", "1 1 10", "-10 0 10", "-10 10", "100 110 120", "130 140 150" });
                Assert.Equal(0, db.Run(@"hardwarecheck User\JORDAN\Data\Hardware"));
                IRepository repository = db.Open();
                // Gonio, directly in Hardware, finds its file and is marked OK.
                Assert.True(Value<bool>(repository.TryGet<Object>(new ObjectID(Id(3))), HardwareOK));
                // Gonio 2, one dictionary deeper, started with HardwareOK true and is set false
                // because its file is missing.
                Assert.False(Value<bool>(repository.TryGet<Object>(new ObjectID(Id(4))), HardwareOK));
                // Without a path argument the command fails.
                Assert.Equal(1, db.Run("hardwarecheck"));
            }
        }

        [Fact]
        public void A_command_file_runs_its_lines_in_order_and_stops_at_the_first_failure()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1), Id(2)),
                Dict(Id(1), "A", JordanData, Id(3), Id(4)), Dict(Id(2), "B", JordanData),
                Dict(Id(3), "X1", Id(1)), Dict(Id(4), "Y1", Id(1))))
            {
                // A comment line and an empty line among the commands; the failing update comes
                // before the second move.
                File.WriteAllLines(Path.Combine(db.Directory, "commands.txt"), new[] {
                    "# moves, then a target that is not there",
                    @"move -dict=User\JORDAN\Data\A -target=User\JORDAN\Data\B -o=X*",
                    "",
                    @"update -target=User\Nobody",
                    @"move -dict=User\JORDAN\Data\A -target=User\JORDAN\Data\B -o=Y*" });
                // The file's exit code is that of the failing line, 1.
                Assert.Equal(1, db.Run("-cmdfile=" + Path.Combine(db.Directory, "commands.txt")));
                IRepository repository = db.Open();
                // X1 moved by the first line stays moved, so work done before the failure is
                // saved.
                Assert.Equal(new[] { "X1" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\B")));
                // Y1 is still in A, so the line after the failure never ran.
                Assert.Equal(new[] { "Y1" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\A")));
            }
        }

        [Fact]
        public void Nosaveonexit_keeps_the_changes_of_a_command_out_of_the_database()
        {
            using (var db = new BatchDatabase(AddTo(JordanData, DictionaryClass, Id(1)),
                Dict(Id(1), "A", JordanData, Id(3), Id(4)), Dict(Id(3), "First", Id(1)), Dict(Id(4), "Second", Id(1))))
            {
                // The first run, saved normally, moves Second to the front: Second, First.
                Assert.Equal(0, db.Run(@"move -dict=User\JORDAN\Data\A -o=Second -index=0"));
                // This run would move First back to the front, but -nosaveonexit drops that
                // change.
                Assert.Equal(0, db.Run(@"move -dict=User\JORDAN\Data\A -o=First -index=0", "-nosaveonexit"));
                IRepository repository = db.Open();
                // Still Second, First, so the second run's change never reached the database.
                Assert.Equal(new[] { "Second", "First" }, Names(repository, (Dictionary)Find(repository, @"User\JORDAN\Data\A")));
            }
        }

        [Fact]
        public void An_unknown_command_fails()
        {
            using (var db = new BatchDatabase())
            {
                // An unrecognised command name gives exit code 1 and names the command in the
                // output.
                Assert.Equal(1, db.Run("nosuchcommand"));
                Assert.Contains("unknown command 'nosuchcommand'", db.Output);
            }
        }
    }
}
