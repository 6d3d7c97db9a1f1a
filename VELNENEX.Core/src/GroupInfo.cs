/*
 * Keeps the membership of one group: Member maps each member ID to its GroupMemberInfo, and
 * NameTable indexes those infos by name. Register adds members, RegisterName and NameModified keep
 * the name index in step, and Unregister or Remove take members out of both tables. GroupModified
 * marks both this info and the group's object as changed. The byte conversions pack member IDs as
 * consecutive 16-byte blocks, and Moveto hands the group's objects and names over to another
 * GroupInfo.
 */
using System;
using System.Collections.Generic;
namespace VELNENEX.Core {
  public class GroupInfo {
    public static readonly ObjectID TestID = new ObjectID("cafb6cd1-f3e7-4772-9023-a86e3d553711");

    public Dictionary<ObjectID, GroupMemberInfo> Member;

    public GroupNameTable NameTable;

    private ObjectID m_GroupID;

    private bool m_Modified;

    internal IRepository m_Repository;

    private GroupInfo() {
    }

    public GroupInfo(IRepository repository, ObjectID groupID) {
      m_Repository = repository;
      m_GroupID    = groupID;
      // Both tables start with a capacity of 1.
      Member       = new Dictionary<ObjectID, GroupMemberInfo>(1);
      NameTable    = new GroupNameTable(1);
    }

    #region Properties
    public ObjectID GroupID {
      get { return m_GroupID; }
    }

    public bool Modified {
      get { return m_Modified; }
      internal set { m_Modified = value; }
    }

    internal IRepository Repository {
      get { return m_Repository; }
    }

    #endregion

    #region Conversion Tools
    public ObjectID[] ToArray() {
      var result = new ObjectID[Member.Keys.Count];
      var n = 0;
      foreach (var key in Member.Keys) {
        result[n++] = key;
      }
      return result;
    }

    public byte[] ToByteArray() {
      // Each ID takes 16 bytes in the dictionary's key order, so three members give 48 bytes.
      var result = new byte[Member.Keys.Count * 16];
      var n = 0;
      foreach (var key in Member.Keys) {
        Buffer.BlockCopy(key.ToByteArray(), 0, result, n, 16);
        n += 16;
      }
      return result;
    }

    public static ObjectID[] FromByteArray(byte[] data) {
      // Integer division drops any trailing partial block: 40 bytes yield two IDs and the last 8
      // bytes are ignored. An empty array yields an empty result.
      var count = data.Length / 16;
      var result = new ObjectID[count];
      var nxt = 0;
      var objIdentifier = new byte[16];
      for (var n = 0; n < count; n++) {
        Buffer.BlockCopy(data, nxt, objIdentifier, 0, 16);
        nxt += 16;
        result[n] = new ObjectID(objIdentifier);
      }
      return result;
    }
    #endregion

    #region Actions

    #region Actions like a "user"
    /// <summary>
    /// Sets the local flag even when GroupID is invalid. The group object is marked only when it
    /// exists in the repository.
    /// </summary>
    public void GroupModified() {
      m_Modified = true;
      if (GroupID.IsValid()) {
        var groupObj = m_Repository.getObject(GroupID);
        if (groupObj != null) {
          groupObj.Modified = true;
        }
      } else {
        Console.WriteLine("WARNING: {0}.GroupModified : GroupID is Null", this.GetType().Name);
      }
    }

    /// <summary>
    /// Can only set the flag; false leaves the current state unchanged.
    /// </summary>
    public void GroupModified(bool modified) {
      if (modified) {
        this.GroupModified();
      }
    }

    #endregion Actions like a "user"

    /// <summary>
    /// Acts only on a non-empty name, a valid ID and an existing member. It does not remove the
    /// member's previous name from NameTable.
    /// </summary>
    public void RegisterName(string name, ObjectID id) {
      if (!string.IsNullOrEmpty(name) && id.IsValid()) {
        GroupMemberInfo memberInfo;
        if (Member.TryGetValue(id, out memberInfo)) {
          memberInfo.Name = name;
          NameTable.Add(name, memberInfo);
        } else {
          Console.WriteLine("ERROR: (GroupManager.RegisterName) Object: {0} not found in Member-Table", id);
        }
      }
    }

    /// <summary>
    /// A known ID returns its existing info unchanged, so a second call with another name keeps the
    /// first name. The name is not added to NameTable here, and an invalid ID returns null.
    /// </summary>
    public GroupMemberInfo Register(ObjectID memberID, string name) {
      GroupMemberInfo result;
      if (memberID.IsValid()) {
        if (!Member.TryGetValue(memberID, out result)) {
          result = new GroupMemberInfo(this, memberID);
          result.Name = name;
          Member.Add(memberID, result);
        }
      } else {
        result = null;
      }
      return result;
    }

    public GroupMemberInfo Register(ObjectID memberID) {
      var result = this.Register(memberID, null);
      return result;
    }

    /// <summary>
    /// Members are registered before names because RegisterName ignores IDs not yet in Member.
    /// </summary>
    public void Register(GroupMemberData data) {
      if (data.Member != null) {
        foreach (var objID in data.Member) {
          this.Register(objID);
        }
      }
      if (data.NameMap != null) {
        foreach (var entry in data.NameMap) {
          foreach (var objId in entry.Value) {
            RegisterName(entry.Key, objId);
          }
        }
      }
    }


    /// <summary>
    /// Registers the ID without a name first, then RegisterName sets the object's name and indexes
    /// it.
    /// </summary>
    public void Register(Object obj) {
      GroupMemberInfo groupMemberInfo;
      groupMemberInfo = Register(obj.ObjectID);
      RegisterName(obj.Name, obj.ObjectID);
    }

    /// <summary>
    /// removes a member without object-deletion
    /// </summary>
    /// <param name="srcMember"></param>
    public void Remove(GroupMemberInfo srcMember) {
      // Unlike Unregister, this does not dispose the info.
      Member.Remove(srcMember.MemberID);
      if (!string.IsNullOrEmpty(srcMember.Name)) {
        NameTable.Remove(srcMember.Name, srcMember, true);
      }
    }

    /// <summary>
    /// Unknown IDs are ignored.
    /// </summary>
    public void Unregister(ObjectID memberID) {
      GroupMemberInfo groupMemberInfo;
      if (Member.TryGetValue(memberID, out groupMemberInfo)) {
        // Both the stored member name and the dispose step depend on finding the member here. The
        // stored name is the name-table key; the object name, or "", is only a fallback.
        if (!Member.Remove(memberID)) {
          Console.WriteLine("ERROR: (GroupInfo.Unregister) Unable to remove ID: {0} from \"Member(s)\"", memberID);
        }
        var memberObject = m_Repository.tryGet<Object>(memberID);
        var memberName = !string.IsNullOrEmpty(groupMemberInfo.Name) ? groupMemberInfo.Name
          : ((memberObject != null) ? memberObject.Name : "");
        NameTable.Remove(memberName, groupMemberInfo, true);
        groupMemberInfo.Dispose();

      }
    }

    public void Unregister(IEnumerable<ObjectID> objects) {
      foreach (var objectId in objects) {
        Unregister(objectId);
      }
    }

    /// <summary>
    /// Does nothing for a non-member. The old name is removed before Name changes, and the new one
    /// is inserted only if not already present, so renaming to the same name leaves one entry.
    /// </summary>
    public void NameModified(ObjectID memberID, string oldName, string newName, bool setModified) {
      GroupMemberInfo groupMemberInfo;
      if (Member.TryGetValue(memberID, out groupMemberInfo)) {
        NameTable.Remove(oldName, groupMemberInfo, true);
        groupMemberInfo.Name = newName;
        if (!NameTable.Contains(newName, groupMemberInfo)) {
          NameTable.Insert(newName, groupMemberInfo, true);
        }
        if (setModified) {
          GroupModified();
        }
      }
    }

    /// <summary>
    /// Writes an info line only when oldGroupID is a key in Member and changes no state.
    /// </summary>
    public void GroupModified(Object member, ObjectID oldGroupID, ObjectID newGroupID) {
      GroupMemberInfo groupMemberInfo;
      if (Member.TryGetValue(oldGroupID, out groupMemberInfo)) {
        var groupObject = member._ComplexType;
        var oldGrp = m_Repository.TryGet<Object>(oldGroupID);
        var newGrp = m_Repository.TryGet<Object>(newGroupID);
        Console.WriteLine("INFO: (GroupInfo.GroupModified) Member: {0} \"{1}\"  Old: {2}  New:  {3}", 
          member.ObjectID, member != null ? member.Name : "", 
          oldGroupID,      newGroupID);
      }
    }

    /// <summary>
    /// Points member objects found in the source repository at the destination group, iterating a
    /// snapshot array so the loop does not depend on Member staying unchanged. Name entries are
    /// merged into the destination directly, and both local tables are then emptied.
    /// </summary>
    public void Moveto(IRepository srcRepository, GroupInfo dstGroupInfo) {
      var memberInfos = new GroupMemberInfo[this.Member.Values.Count];
      this.Member.Values.CopyTo(memberInfos, 0);
      foreach (var memberInfo in memberInfos) {
        var obj = srcRepository.TryGet<Object>(memberInfo.MemberID);
        if (obj != null) {
          obj.Group = dstGroupInfo.GroupID;
        }
      }

      foreach (KeyValuePair<string, GroupNameTable.Entry> item in this.NameTable.Items) {
        dstGroupInfo.NameTable.Merge(item.Key, item.Value);
      }


      Member.Clear();
      NameTable.Clear();
    }

    #endregion Actidons
  }
}
