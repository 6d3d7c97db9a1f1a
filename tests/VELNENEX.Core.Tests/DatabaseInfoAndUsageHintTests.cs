/*
 * Covers three things: how an application compares its product version with the one stored in the
 * database, how re-initialising a tool's configuration keeps the database identity, and how usage
 * hints are read for stored types. The version test builds the Configuration, Info, DatabaseInfo
 * path step by step and checks _CheckVersion after each step.
 */
using Tools.General.Reflection;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.UsageHints;
using Xunit;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// The database's product version checked against the application's
    /// (Application._CheckVersion over Configuration\Info\DatabaseInfo) and the usage hints read
    /// from the classes behind stored types (UsageHintReader).
    /// </summary>
    public class DatabaseInfoAndUsageHintTests
    {
        [Fact]
        public void Application_must_be_at_least_as_new_as_the_database()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                Dictionary root = app._Repository.BaseRepository._Root;
                Assert.False(app._CheckVersion());   // no DatabaseInfo yet

                // Configuration and Info folders are created under the root so that the
                // DatabaseInfo lands where FindAtDefaultLocation looks for it.
                Dictionary info = root._Create<Dictionary>(Standard.DictionaryClassID, "Configuration")
                                      ._Create<Dictionary>(Standard.DictionaryClassID, "Info");
                DatabaseInfo dbInfo = info._Create<DatabaseInfo>(DatabaseInfo._ClassID, "DatabaseInfo");
                Assert.Same(dbInfo, DatabaseInfo.FindAtDefaultLocation(app._Repository));
                Assert.False(app._CheckVersion());   // no version in it

                // This is null when the entry assembly carries no product version, and the checks
                // below then expect _CheckVersion to fail even for an older database.
                string appVersion = AssemblyMetadata.FromEntryAssembly()?.ProductVersion;
                dbInfo.ProductVersion = "0.9";
                // A database at 0.9 is older, so the check passes only if the application has a
                // version to compare with.
                Assert.Equal(appVersion != null, app._CheckVersion());
                dbInfo.ProductVersion = "99999.1";
                // A database newer than the application fails the check.
                Assert.False(app._CheckVersion());
                if (appVersion != null)
                {
                    dbInfo.ProductVersion = appVersion;
                    Assert.True(app._CheckVersion());
                }
            }
        }

        [Fact]
        public void Initializing_a_tool_again_keeps_the_database_identity()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                Tool tool = repository.TryGet<Tool>(new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb"));
                // _InitializeConfiguration fills the tool's Configuration folder, where Info and
                // then DatabaseInfo are looked up.
                tool._InitializeConfiguration(repository);
                DatabaseInfo dbInfo = tool._Configuration._Locate("Info", "DatabaseInfo") as DatabaseInfo;
                // The ID and creation date are read after the first initialisation and compared
                // after the second.
                string databaseID = dbInfo.DatabaseID;
                var created = dbInfo.DatabaseCreationDate;

                tool._InitializeConfiguration(repository);   // e.g. after a tool version change
                Assert.Equal(databaseID, dbInfo.DatabaseID);
                Assert.Equal(created, dbInfo.DatabaseCreationDate);
            }
        }

        [Fact]
        public void Usage_hints_are_read_from_the_class_of_a_stored_type()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                // FunctionBase: [AbstractType], [PrimaryDerivedType(typeof(Intrinsic))]
                Assert.True(UsageHintReader.IsAbstractType(Standard.FunctionBaseTypeID, repository));
                Assert.Equal(Intrinsic._ClassID, UsageHintReader.PrimaryDerivedTypeID(Standard.FunctionBaseTypeID, repository));
                Assert.False(UsageHintReader.IsSealedType(Standard.FunctionBaseTypeID, repository));
                // Parameter: [SealedType]; the attribute is not inherited
                Assert.True(UsageHintReader.IsSealedType(Standard.ParameterTypeID, repository));
                Assert.False(UsageHintReader.IsAbstractType(Standard.IntrinsicTypeID, repository));
                Assert.Equal(ObjectID.Null, UsageHintReader.PrimaryDerivedTypeID(Standard.IntrinsicTypeID, repository));
                // an ID that names no type
                Assert.False(UsageHintReader.IsSealedType(ObjectID.New(), repository));

                // ObjectType constrains its BaseType to object types
                Assert.Equal(Standard.ObjectTypeID, UsageHintReader.PropertyTypeConstraint(typeof(ObjectType), "BaseType"));
                // A property without a type constraint gives the null ID, and
                // SpecialObjectPropertyType gives None where no special type is declared.
                Assert.Equal(ObjectID.Null, UsageHintReader.PropertyTypeConstraint(typeof(ObjectType), "Fields"));
                Assert.Equal(SpecialObjectType.None, UsageHintReader.SpecialObjectPropertyType(typeof(ObjectType), "BaseType"));
            }
        }
    }
}
