using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
    /// <summary>
    /// The GroupNameTable is a single dymensional string table, every string is calculated only some info are absolut valid
    /// </summary>
    public class GroupNameTable
    {
        private Dictionary<string, Entry> m_Items;

        public GroupNameTable(int capacity)
        {
            m_Items = new Dictionary<string, Entry>(capacity);
        }

        public Dictionary<string, Entry> Items { get { return m_Items; } }

        /// <summary>
        /// test if a membersID is indexed with a specific name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public bool Contains(String name, GroupMemberInfo member)
        {
            if (String.IsNullOrEmpty(name))
                return false;
            // " a " and "a" map to the same key; a name that is only whitespace is never indexed.
            string key = name.Trim();
            if (String.IsNullOrEmpty(key))
                return false;

            Entry entry;
            if (!m_Items.TryGetValue(key, out entry))
                return false;

            return entry.Members.Contains(member);
        }

        /// <summary>
        /// insert a index name for one member
        /// </summary>
        /// <param name="name"></param>
        /// <param name="memberInfo"></param>
        public Entry TryAdd(string name)
        {
            // Returns the existing entry unchanged, or a new empty one; it never adds a member.
            if (String.IsNullOrEmpty(name))
                return null;

            string key = name.Trim();
            if (string.IsNullOrEmpty(key))
                return null;

            Entry entry;
            if (m_Items.TryGetValue(key, out entry))
            {
                return entry;
            }

            entry = new Entry(1);
            m_Items.Add(key, entry);

            return entry;

        }

        /// <summary>
        /// insert a index name for one member
        /// </summary>
        /// <param name="name">name to insert</param>
        /// <param name="member">member info</param>
        /// <returns>the prior count of members inside the entry</returns>
        public int Add(string name, GroupMemberInfo member)
        {
            if (String.IsNullOrEmpty(name))
                return -1;
            string key = name.Trim();
            if (String.IsNullOrEmpty(key))
                return -1;

            Entry entry;
            if (!m_Items.TryGetValue(key, out entry))
            {
                entry = new Entry(1);
                m_Items.Add(key, entry);
                entry.Members.Add(member);
            }
            else if (!entry.Members.Contains(member))
            {
                entry.Members.Add(member);
            }

            // The count before the add, e.g. 0 for a new key or 2 when a third member joins; a
            // member that is already present gives Count-1 without an add.
            return entry.Members.Count - 1;
        }

        /// <summary>
        /// insert a member info with a specific name
        /// the member is first, this is important 
        /// the evaluation of targets will be initated if the insert flag is set
        /// </summary>
        /// <param name="name"></param>
        /// <param name="member"></param>
        /// <param name="eval">test entry and evaluate targets</param>
        /// <returns>test</returns>
        public GroupMemberInfo Insert(string name, GroupMemberInfo member, bool eval)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            string key = name.Trim();
            if (String.IsNullOrEmpty(key))
                return null;

            Entry entry;
            if (!m_Items.TryGetValue(key, out entry))
            {
                entry = new Entry(1);
                m_Items.Add(key, entry);
            }

            GroupMemberInfo oldFirst;
            // The current first member is saved before the insert so it can be returned to the
            // caller.
            if (entry.Members.Count > 0)
                oldFirst = entry.Members[0];
            else
                oldFirst = null;

            // Inserted at index 0 with no duplicate check, so the newest member wins lookups, and
            // the same member can appear twice.
            entry.Members.Insert(0, member);
            if (eval)
                entry.EvalTargets();

            return oldFirst;
        }

        /// <summary>
        /// merge from src enty to dest entry
        /// </summary>
        /// <param name="name"></param>
        /// <param name="srcEntry"></param>
        /// <returns></returns>
        public Entry Merge(string name, Entry srcEntry)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            string key = name.Trim();
            if (String.IsNullOrEmpty(key))
                return null;

            Entry entry;
            if (!m_Items.TryGetValue(key, out entry))
            {
                entry = new Entry(1);
                m_Items.Add(key, entry);
            }

            // The source members go in front of the existing ones, in the same order, so the
            // source's first member becomes the first here.
            entry.Members.InsertRange(0, srcEntry.Members);
            // Dependants move along with the members, so one EvalTargets call covers both sets.
            srcEntry.MoveTargets(entry);
            entry.EvalTargets();

            return entry;
        }

        /// <summary>
        /// remove name entry for a specific member info
        /// </summary>
        /// <param name="name"></param>
        /// <param name="memberInfo"></param>
        /// <param name="eval"></param>
        /// <returns></returns>
        public bool Remove(string name, GroupMemberInfo memberInfo, bool eval)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            string key = name.Trim();
            if (string.IsNullOrEmpty(name))
                return false;

            Entry e;
            if (!m_Items.TryGetValue(key, out e))
                return false;

            int idx = e.Members.IndexOf(memberInfo);
            if (idx < 0)
                return false;

            e.Members.RemoveAt(idx);
            if (eval)
            {
                // Targets are re-evaluated only when the resolving member changed: the first one
                // was removed, or the entry is now empty.
                if (idx == 0 || e.Members.Count == 0)
                    e.EvalTargets();
            }

            return true;
        }

        public void Clear()
        {
            // Removes the entries along with their registered targets, without evaluating them.
            m_Items.Clear();
        }

        /// <summary>
        /// Try it member can be found with name as index
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out GroupMemberInfo value)
        {
            value = null;
            if (String.IsNullOrEmpty(key))
                return false;
            string test = key.Trim();

            Entry entry;
            if (!m_Items.TryGetValue(test, out entry))
                return false;

            // A placeholder entry with no members counts as not found.
            if ( entry.Members.Count > 0)
            {
                value = entry.Members[0];
                return true;
            }

            return false;
        }


        /// <summary>
        /// persist the group member info as byte array
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter output = new BinaryWriter(stream);

            // count
            output.Write(m_Items.Count);

            // index name 
            foreach (KeyValuePair<string, Entry> entryKeyValue in m_Items)
            { 
                output.Write(entryKeyValue.Key); // index
                output.Write(entryKeyValue.Value.Members.Count);
                foreach(GroupMemberInfo member in entryKeyValue.Value.Members)
                {
                    // FromByteArray reads exactly 16 bytes per ID, so the ID byte form must stay
                    // 16 bytes long.
                    output.Write(member.MemberID.ToByteArray());
                }
            }
            output.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// restore from byte array
        /// </summary>
        /// <param name="data"></param>
        public static KeyValuePair<string, List<ObjectID>>[] FromByteArray(byte[] data)
        {
            BinaryReader input = new BinaryReader(new MemoryStream(data));
            int count = input.ReadInt32();
            // Gives name-to-ID pairs rather than an Entry table; turning them back into
            // GroupMemberInfo entries is left to the caller.
            KeyValuePair<string, List<ObjectID>>[] nameTable = new KeyValuePair<string, List<ObjectID>>[count];
            for (int i = 0; i < count; i++)
            {
                string key = input.ReadString();
                int itemCount = input.ReadInt32();
                List<ObjectID> list = new List<ObjectID>(itemCount);
                nameTable[i] = new KeyValuePair<string, List<ObjectID>>(key, list);
                for (int j = 0; j < itemCount; j++)
                {
                    byte[] idData =input.ReadBytes(16);
                    ObjectID id = new ObjectID(idData);
                    list.Add(id);
                }
            }
            return nameTable;
        }

        /// <summary>
        /// Dependants register on the entry through DependenceSource and are notified through
        /// EvalTargets when its first member changes.
        /// </summary>
        public class Entry : DependenceSource
        {
            public List<GroupMemberInfo> Members;

            public Entry(int capacity)
            {
                Members = new List<GroupMemberInfo>(capacity);
            }
        }
    }
}
