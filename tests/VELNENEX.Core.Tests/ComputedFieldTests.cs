/*
 * Builds a stored class with a plain double field and a computed field whose expression is Power *
 * 2. It then changes Power on an instance and reads the computed field back.
 */
using System;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ComputedFieldTests
    {
        [Fact]
        public void Computed_field_follows_its_source_field()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ObjectType lampClass = repository.create<ObjectType>(Standard.ObjectTypeID, ObjectID.New(), false);
                lampClass.Name = "Lamp";
                lampClass.Group = lampClass.ObjectID;
                lampClass.BaseType = Standard.ObjectClassID;
                Guid powerID = Guid.NewGuid(), doubleID = Guid.NewGuid();
                lampClass.AddField("Power", Standard.DoubleTypeID, powerID, null, null);
                lampClass.AddField("DoublePower", Standard.DoubleTypeID, doubleID, "Power * 2", null);

                VELNENEX.Core.Object lamp = repository.create<VELNENEX.Core.Object>(lampClass.ObjectID, false);
                // Both handles are taken once by field ID and reused. Each read of doubled
                // reflects the latest Power: 2.5 gives 5.0, and 4 gives 8.0.
                var power = lamp._Property.Field<double>(powerID);
                var doubled = lamp._Property.Field<double>(doubleID);
                power.Value = 2.5;
                Assert.Equal(5.0, doubled.Value);
                power.Value = 4;
                Assert.Equal(8.0, doubled.Value);
            }
        }
    }
}
