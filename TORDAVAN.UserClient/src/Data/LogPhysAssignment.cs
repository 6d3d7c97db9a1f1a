/*
 * Pairs a physical device name with a logical type ID and its own copy of physical device IDs,
 * whose last entry counts as the device to use.
 */
using System.Collections.Generic;

using VELNENEX.Core;

namespace TORDAVAN.UserClient.Data
{
    public class LogPhysAssignment
    {
        public string PhysDevName;
        public ObjectID LogicalID;
        public ObjectID LogicalTypeID;

        public List<ObjectID> PhysicalList;

        public LogPhysAssignment(string devname, ObjectID typeID, List<ObjectID> devlist)
        {
            PhysDevName = devname;
            LogicalID = ObjectID.Null;
            LogicalTypeID = typeID;
            // Copies devlist, so later changes to the caller's list do not affect this assignment.
            PhysicalList = new List<ObjectID>(devlist);
        }
        // get device from physical device list, which should be connected.
        //
        public ObjectID _PhysicalDevice()
        {
            int end = PhysicalList.Count;
            if (end <= 0)
                return ObjectID.Null; // no physical counterpart found
            return PhysicalList[end - 1];
        }
    }
}
