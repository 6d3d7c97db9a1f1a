/*
 * Defines a stored class in a fresh database, exports it as C# source and compiles it at run time.
 * The test checks the generated files and the resulting type.
 */
using System;
using System.IO;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ClassExportCompileTests
    {
        static ObjectType DefineLampClass(IRepository repository, Dictionary folder)
        {
            // The type gets a new ID and is its own group. PrebuiltType supplies the namespace and
            // class name that the export shows: Lab.Classes and Lamp.
            ObjectType lamp = repository.create<ObjectType>(Standard.ObjectTypeID, ObjectID.New(), false);
            lamp.Name = "Lamp";
            lamp.Parent = folder.ObjectID;
            lamp.Group = lamp.ObjectID;
            lamp.BaseType = Standard.ObjectClassID;
            lamp.PrebuiltType = "Lab.Classes.Lamp";
            lamp.AddField("Power", Standard.DoubleTypeID, Guid.NewGuid(), null, null);
            // Besides setting Parent, the type is appended to the folder's Objects so that the
            // folder lists it.
            folder.Objects.Append(Standard.ObjectClassID, lamp.ObjectID);
            return lamp;
        }

        [Fact]
        public void Stored_class_is_exported_as_csharp_and_compiled_at_run_time()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Classes");
                ObjectType lamp = DefineLampClass(repository, folder);

                string outDir = db.Directory + Path.DirectorySeparatorChar;
                lamp._ExportCS(outDir);
                string main = File.ReadAllText(Path.Combine(db.Directory, "Lamp.cs"));
                string props = File.ReadAllText(Path.Combine(db.Directory, "Lamp.Properties.cs"));
                Assert.Contains("namespace Lab.Classes", main);
                Assert.Contains("class Lamp", main);
                Assert.Contains("Power", props);

                // The compiled type derives from VELNENEX.Core.Object and has a Power property for
                // the stored field.
                System.Type compiled = lamp.Compile();
                Assert.True(typeof(VELNENEX.Core.Object).IsAssignableFrom(compiled));
                Assert.NotNull(compiled.GetProperty("Power"));
            }
        }
    }
}
