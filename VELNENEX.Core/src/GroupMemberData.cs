/*
 * Stores a group's member IDs and name table as two byte blocks, each prefixed by its Int32
 * length, and reads them back into plain arrays; Write uses only the GroupInfo given to the first
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VELNENEX.Core
{
    public class GroupMemberData
    {
        private GroupInfo m_GroupInfo;

        public GroupMemberData(GroupInfo groupInfo)
        {
            m_GroupInfo = groupInfo;
        }

        public GroupMemberData(BinaryReader input)
        {
            try
            {
                // Blocks come in Write's order: members first, then the name table.
                int count = input.ReadInt32();
                byte[] data = input.ReadBytes(count);
                Member = GroupInfo.FromByteArray(data);
                count = input.ReadInt32();
                data = input.ReadBytes(count);
                NameMap =  GroupNameTable.FromByteArray(data);

            } catch ( Exception ex)
            {
                // Any read failure is only printed, so Member or NameMap stays null from the
                // failed block onward.
                Console.WriteLine("ERROR: (GroupManager.GroupMemberData) Error reading Groupmember Data : {0}", ex.Message);
            }
        }

        public ObjectID[] Member { get; private set; }

        public KeyValuePair<string, List<ObjectID>>[] NameMap { get; private set; }

        public void Write(BinaryWriter output)
        {
            byte[] data = m_GroupInfo.ToByteArray();
            output.Write(data.Length);
            output.Write(data);

            data = m_GroupInfo.NameTable.ToByteArray();
            output.Write(data.Length);
            output.Write(data);

        }
    }
}
