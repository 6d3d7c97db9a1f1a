using System;
using static VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
    /// <summary>
    /// Type of the element in a group dictionary, the entry is used for usage statistic and name search
    /// </summary>
    public class GroupMemberInfo
    {
        private ObjectID m_MemberID;

        private string m_Name;

        /// <summary>
        /// groupInfo is not stored; the member holds only its ID and name.
        /// </summary>
        public GroupMemberInfo(GroupInfo groupInfo, ObjectID memberID)
        {
            m_MemberID = memberID;
            // Starts unnamed, so it is not in any name table until a name is set and inserted.
            Name = null;
        }

        public ObjectID MemberID
        {
            get { return m_MemberID; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public void Dispose()
        {
            Name = null;
        }

    }
}
