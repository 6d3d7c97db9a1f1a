/*
 * Builds a class with two linked fields: Partner refers to another instance of the same class, and
 * PartnerPower computes Partner.Power * 2. The test then changes powers and the reference across
 * three instances and reads PartnerPower back after each change.
 */
using System;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// Dependence: a computed field that reads a field of the object another field refers
    /// to follows that object's changes, and after the reference moves, the new object's only.
    /// </summary>
    public class DependenceTests
    {
        [Fact]
        public void Computed_field_follows_a_field_of_a_referenced_object()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ObjectType lampClass = repository.create<ObjectType>(Standard.ObjectTypeID, ObjectID.New(), false);
                lampClass.Name = "Lamp";
                lampClass.Group = lampClass.ObjectID;
                lampClass.BaseType = Standard.ObjectClassID;
                Guid powerID = Guid.NewGuid(), partnerID = Guid.NewGuid(), partnerPowerID = Guid.NewGuid();
                lampClass.AddField("Power", Standard.DoubleTypeID, powerID, null, null);
                // Partner's field type is the class itself, so the field holds the ObjectID of
                // another lamp.
                lampClass.AddField("Partner", lampClass.ObjectID, partnerID, null, null);
                lampClass.AddField("PartnerPower", Standard.DoubleTypeID, partnerPowerID, "Partner.Power * 2", null);

                VELNENEX.Core.Object first = repository.create<VELNENEX.Core.Object>(lampClass.ObjectID, false);
                VELNENEX.Core.Object second = repository.create<VELNENEX.Core.Object>(lampClass.ObjectID, false);
                first._Property.Field<ObjectID>(partnerID).Value = second.ObjectID;
                // One handle on first's computed field is read after every change, while the
                // changes are made on other objects.
                var partnerPower = first._Property.Field<double>(partnerPowerID);
                second._Property.Field<double>(powerID).Value = 1.5;
                // A Power of 1.5 on second gives 3.0; after it is set to 4 the result is 8.0.
                Assert.Equal(3.0, partnerPower.Value);
                second._Property.Field<double>(powerID).Value = 4;
                Assert.Equal(8.0, partnerPower.Value);

                var third = repository.create<VELNENEX.Core.Object>(lampClass.ObjectID, false);
                third._Property.Field<double>(powerID).Value = 10;
                // Third gets Power 10 before the reference moves, so the value becomes 20.0 as
                // soon as Partner points at third.
                first._Property.Field<ObjectID>(partnerID).Value = third.ObjectID;
                Assert.Equal(20.0, partnerPower.Value);
                // Second is no longer the partner, so its change to 5 leaves the value at 20.0.
                second._Property.Field<double>(powerID).Value = 5;
                Assert.Equal(20.0, partnerPower.Value);
            }
        }
    }
}
