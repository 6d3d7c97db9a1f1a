using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace VELNENEX.Core
{
    /// <summary>
    /// GroupManager Inforomation/Verwaltungsklasse für eine bestehende Gruppe
    /// </summary>
    public class GroupManager
        : IGroupManager
    {
        private IRepository m_Repository;

        private GroupManager() { }

        public GroupManager(IRepository repository) : this()
        {
            this.m_Repository = repository;
        }

        #region Table
        /// <summary>
        /// Returns null for a null repository instead of throwing, so callers can pass an
        /// unresolved repository directly.
        /// </summary>
        public static IGroupManager GetGroupManager(IRepository repository)
        {
            if (repository == null)
                return null;

            return repository.GroupManager;
        }

        /// <summary>
        /// Lazy iterator over the local objects only; each enumeration re-reads the repository, and
        /// objects that carry no leader data are skipped.
        /// </summary>
        public IEnumerable<GroupInfo> KnownGroups
        {
            get 
            {
                foreach (IObjectProperty cur in m_Repository.LocalObjects)
                {
                    GroupInfo groupInfo = cur.GroupLeaderData;
                    if (groupInfo != null)
                        yield return groupInfo;
                }
            }
        }

        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        ObjectID _TestID = new ObjectID("51204eb0-52ac-407b-9672-c0edda9613ed");

        /// <summary>
        /// try to get the group information of an object property, create a new group information structure if requested and nessesary 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public GroupInfo GetGroup(IObjectProperty obj, bool create = false)
        {
            // A null object gives null whether or not create is set.
            if (obj != null)
            {
                // A non-leader object is swapped for its leader, so group data is only ever read
                // from or attached to the object whose ID equals its Group.
                if (obj.ObjectValue.ObjectID != obj.ObjectValue.Group)
                {
                    // If the leader is not in the local repository, obj becomes null and the
                    // method returns null even when create is true.
                    obj = m_Repository.getLocalObject(obj.ObjectValue.Group);
                }
                if (obj != null)
                {
                    GroupInfo groupInfo = obj.GroupLeaderData;
                    // Group data is attached only when create is set; otherwise a leader without a
                    // group gives null.
                    if (groupInfo == null & create)
                    {
                        groupInfo = new GroupInfo(m_Repository, obj.ObjectValue.Group);
                        obj.GroupLeaderData = groupInfo;
                    }
                    return groupInfo;
                }
                return null;

            }
            return null;
        }

        /// <summary>
        /// try to get a group information by destinction lederid, create a new group information structure if requested and nessesary 
        /// </summary>
        /// <param name="leaderid"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public GroupInfo GetGroup(ObjectID leaderID, bool create = false)
        {
            // The local repository is tried first; any other repository reachable through
            // TryGetObject is only a fallback, and that case is logged as a warning.
            IObjectProperty crit = m_Repository.getLocalObject(leaderID);
            if (crit == null)
            {
                crit = m_Repository.TryGetObject(leaderID);
                if (crit != null)
                {
                    Log.Warn(String.Format("GetGroup Leader {0}:{1}[{2}] not found in local repository >{3}< but in >{4}<",
                        leaderID, crit.ComplexValueType.Name, crit.ObjectValue.FullPath(), m_Repository.Name, crit._Repository.Name));
                }
            }
            if (crit != null)
            {
                GroupInfo groupInfo = crit.GroupLeaderData;
                // A newly created GroupInfo is bound to this manager's repository, even when the
                // leader object came from another repository.
                if (groupInfo == null & create)
                {
                    groupInfo = new GroupInfo(m_Repository, leaderID);
                    crit.GroupLeaderData = groupInfo;
                }
                return groupInfo;
            }
            // Also reached when leaderID is invalid, so every lookup of an unknown leader writes
            // an error log entry.
            Log.Error(String.Format("GetGroup Leader {0} not found in any repository", leaderID));
            return null;
        }

        public void RemoveGroup(ObjectID groupID)
        {
            // Only the leader data on a local object is cleared; the group's member objects keep
            // their group IDs.
            IObjectProperty crit = m_Repository.getLocalObject(groupID);
            if (crit != null)
            {
                crit.GroupLeaderData = null;
            }
        }

        /// <summary>
        /// Debug function dump a set of objects to the log
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="objects"></param>
        public void Dump(IRepository repository, HashSet<ObjectID> objects)
        {
            foreach (ObjectID objID in objects)
            {
                Core.Object obj = repository.tryGet<Core.Object>(objID);
                if (obj != null)
                {
                    Log.InfoFormat(" {0} ID; {1}", obj.Name, objID);
                }
            }
        }

        /// <summary>
        /// traverse hierarchie and collect all objects all children and all MemberOf/UsedBy 
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="start"></param>
        /// <param name="barrier"></param>
        /// <returns></returns>
        public HashSet<ObjectID> CollectGroupMember(IRepository repository, ObjectID start, HashSet<ObjectID> barrier)
        {
            HashSet<ObjectID> member = new HashSet<ObjectID>();
            // A start ID inside the barrier gives an empty set without traversing.
            if (barrier == null || ! barrier.Contains(start))
            {
                TraverseContext traverse = new TraverseContext(repository);
                traverse.TryGet = true;
                traverse.Traverse<object, TraverseContext>(start, 
                    (TraverseContext context, Core.Object current) =>
                    {
                        member.Add(current.ObjectID);
                    },
                    (TraverseContext context, Core.Object current, Core.Object child) =>
                    {
                        // Barrier objects are neither descended into nor added, so the result
                        // stops at the barrier's edge.
                        if (barrier != null && barrier.Contains(child.ObjectID))
                            return false;

                        return TraverseContext.DescendGroup(context, current, child);
                    });
            }
            return member;
        }

        /// <summary>
        /// traverse hierarchie and collect all objects all children and all MemberOf/UsedBy 
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public HashSet<ObjectID> CollectGroupMember(IRepository repository, ObjectID start)
        {
            return CollectGroupMember(repository, start, null);
        }

        /// <summary>
        /// add a object to a group with a gived group id
        /// the object will added to the dynamic part of the group member hierarchy only
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private GroupInfo AddToGroup(ObjectID groupID, Core.Object obj)
        {
            // Invalid group IDs and null objects are ignored and return null, so callers must
            // tolerate null.
            if (groupID.IsValid() && obj != null)
            {
                // Creates the group on the leader if needed; this still gives null when the leader
                // is not in any repository.
                GroupInfo groupInfo = GetGroup(groupID, true);
                if (groupInfo != null)
                {
                    groupInfo.Register(obj);
                    return groupInfo;
                }

            }
            return null;
        }

        /// <summary>
        /// register a info object in context of a group leader object. The object contain the group member hierarchy
        /// </summary>
        /// <param name="obj"></param>
        public void RegisterGroup(Core.Object obj, GroupMemberData data, bool modified)
        {
            if (obj!= null)
            {
                // No null check on groupInfo: the object must be its own leader or have a local
                // leader, otherwise Register throws.
                GroupInfo groupInfo = GetGroup(obj._ObjectProperty, true);
                // The saved member hierarchy is registered before the object itself, so the object
                // is added on top of the restored data.
                groupInfo.Register(data);
                groupInfo.Register(obj);
                groupInfo.GroupModified(modified);
            }
            
        }

        /// <summary>
        /// register a object to his group leader (dynamic part). If the object or the leader not persistent they will merge together
        /// </summary>
        /// <param name="obj"></param>
        public void Register(Core.Object obj, bool modified)
        {
            // obj must not be null here; obj._GroupID is read before AddToGroup checks it.
            GroupInfo groupInfo = AddToGroup(obj._GroupID, obj);
            if (groupInfo != null)
                groupInfo.GroupModified(modified);
        }

        /// <summary>
        /// unregister the object from the group leader
        /// </summary>
        /// <param name="obj"></param>
        public void Unregister(Core.Object obj)
        {
            if (obj != null)
            {
                GroupInfo groupInfo = GetGroup(obj._GroupID, false);
                if (groupInfo != null)
                {
                    groupInfo.Unregister(obj.ObjectID);
                    // A group whose last member has left loses its leader data, so a later
                    // GetGroup without create gives null.
                    if (groupInfo.Member.Count == 0)
                    {
                        RemoveGroup(obj._GroupID);
                    }
                }
            }
        }

        /// <summary>
        /// forwards a name change of memberID to its group
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="memberID"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <param name="setModified"></param>
        public void NameModified(ObjectID groupID, ObjectID memberID, String oldName, String newName, bool setModified = true)
        {
            if (groupID.IsValid())
            {
                GroupInfo groupInfo = GetGroup(groupID, false);
                if (groupInfo != null)
                {
                    groupInfo.NameModified(memberID, oldName, newName, setModified);
                }
            }
        }
        /// <summary>
        /// treat a change of <member has a new leader
        /// </summary>
        /// <param name="member">new group member</param>
        /// <param name="oldGroupID">prior account</param>
        /// <param name="newGroupID">new group id</param>
        public void GroupModified(Core.Object member, ObjectID oldGroupID, ObjectID newGroupID)
        {
            if (oldGroupID.IsValid()) // have been a valid group
            {
                GroupInfo oldGroup = GetGroup(oldGroupID, false);
                GroupMemberInfo memberInfo;
                // Only a member actually listed in the old group is moved; an unlisted member is
                // left unchanged, and the new group is not created either.
                if (oldGroup != null && oldGroup.Member.TryGetValue(member.ObjectID, out memberInfo))
                {

                    // The new group is created before the move so the member is never without a
                    // group when the new leader exists; newGroup is null when newGroupID has no
                    // leader.
                    GroupInfo newGroup = GetGroup(newGroupID, true);

                    // remove memberInfo entry from old group 
                    MoveSingleGroupMember(memberInfo, oldGroup, newGroup);

                    oldGroup.GroupModified();
                    if (newGroup != null)
                        newGroup.GroupModified();
                }
            }
            else if (newGroupID.IsValid())  // new groupid is valid but before this object has no valid group id
            {
                GroupInfo newGroup = GetGroup(newGroupID, true);
                if (newGroup != null)
                {
                    // Register and NameTable.Insert both run here, so the member is listed by ID
                    // and also becomes the first match for its name.
                    GroupMemberInfo memberInfo = newGroup.Register(member.ObjectID, member.Name);
                    if (!String.IsNullOrEmpty(member.Name))
                    {
                        // Insert with eval set notifies the dependants that are waiting on this
                        // name.
                        newGroup.NameTable.Insert(member.Name, memberInfo, true);
                    }
                    newGroup.GroupModified();
                }
            }
        }

        /// <summary>
        /// The member is removed from the source group before it is added to the destination, so
        /// the same GroupMemberInfo object is reused rather than copied.
        /// </summary>
        private void MoveSingleGroupMember(GroupMemberInfo srcMember, GroupInfo srcGroup, GroupInfo dstGroup)
        {
            // check old group
            if (srcGroup != null)
            {
                // remove from src group
                srcGroup.Remove(srcMember);
            }

            if (dstGroup != null)
            {
                // add to dst group
                if (!dstGroup.Member.ContainsKey(srcMember.MemberID))
                {
                    // The ID table keeps at most one entry per member; a member already present is
                    // not added again.
                    dstGroup.Member.Add(srcMember.MemberID, srcMember);
                }

                // add to name dictionary
                if (!string.IsNullOrEmpty(srcMember.Name)) 
                {
                    // Inserted at the front, so the moved member becomes the one that name lookups
                    // in the destination group find.
                    dstGroup.NameTable.Insert(srcMember.Name, srcMember, true);
                }
            }
        }


        /// <summary>
        /// a specific object has been moved in context of ist group
        /// 
        /// previously group information must be removed from old group leader object
        /// after this the object can be added to the new group leader info
        /// </summary>
        /// <param name="srcGroup"></param>
        /// <param name="dstGroupID"></param>
        protected void MoveGroupMember(Core.Object srcGroup, ObjectID dstGroupID)
        {
            if (srcGroup != null && dstGroupID.IsValid())
            {
                ObjectID srcGroupID = srcGroup._GroupID;
                // A move to the same group does nothing and marks nothing as modified.
                if (srcGroupID == dstGroupID)
                    return;

                // remove group information from former group leader
                GroupInfo groupInfo = GetGroup(srcGroupID, false);
                if (groupInfo != null)
                {
                    // When srcGroup leads a group of its own, all of that group's members are
                    // moved into the destination and its leader data is dropped afterwards.
                    GroupInfo dstGroup = GetGroup(dstGroupID, true);
                    groupInfo.Moveto(srcGroup._Repository, dstGroup);
                    groupInfo.GroupModified(); 
                    if (dstGroup != null)
                        dstGroup.GroupModified();  

                    // remove group leader property
                    RemoveGroup(srcGroupID);
                }
                else
                {
                    // update group id
                    srcGroup.Group = dstGroupID;
                    // add to new group leader group
                    GroupInfo addTonewGroup = AddToGroup(dstGroupID, srcGroup);
                    if (addTonewGroup != null)
                        addTonewGroup.GroupModified();
                }
            }

        }

        protected void Remove(ObjectID groupID, ObjectID oldObjectID)
        {
        }

        /// <summary>
        /// a specific object value has been changed
        /// previously group information must be removed from old group leader object
        /// after this the object can be added to the new group leader info
        /// 
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="oldID"></param>
        public void ObjectValueChanged(IValueProperty<ObjectID> prop, ObjectID oldID)
        {
            // Assigning the same ID again changes nothing.
            if (prop.Value != oldID)  // if a real change happend
            {
                Core.Object dbgSrcObject = prop._This;

                IRepository dbgSrcRpo = prop._This._Repository;

                
                Core.Object newObject = prop._This._Repository.tryGet<Core.Object>(prop.Value);

                // early treatment of group leader
                if ( newObject != null && newObject._Repository == dbgSrcRpo) // not null and value ist a object in the same repository
                {
                    // An IGroupBarrier owner never pulls the referenced object's group into its
                    // own group.
                    if (! (prop._This is IGroupBarrier))
                    {
                        // Only a top-level leader that is not marked IForceGroupLeader is
                        // absorbed; a leader with a parent already belongs to another hierarchy.
                        if (newObject.Parent.IsNull()
                            && newObject._IsGroupLeader
                            && !(newObject is IForceGroupLeader))
                        {
                            // An owner with no group becomes its own leader first, so
                            // MoveGroupMember has a valid destination.
                            if (prop._This.Group.IsNull())
                            {
                                prop._This.Group = prop._This.ObjectID;
                                // add to new group leader group
                                GroupInfo groupInfo = AddToGroup(prop._This.Group, prop._This);
                                if (groupInfo != null)
                                     groupInfo.GroupModified();
                            }
                            // The referenced leader's whole group is merged into the owner's
                            // group.
                            MoveGroupMember(newObject, prop._This._GroupID);
                        }
                    }
                    if (! (prop._This is INoParent)
                        && ! (newObject is ICapped))
                    {
                        // An object that has no parent yet is adopted by the owner; an existing
                        // parent is never overwritten.
                        if (newObject.Parent.IsNull())
                        {
                            newObject._prop_Parent.Value = prop._This.ObjectID;
                        }
                    }
                }

                // treat old change old
                Degroup(prop._This, oldID);
            }

        }


        private void Degroup(Core.Object src, ObjectID removedID)
        {


            if ( removedID.IsValid())
            {
                IRepository thisRepo = src._Repository;

                Core.Object removedObject = ((IObjectAccess)thisRepo).TryGet<Core.Object>(removedID);
                if (removedObject != null)
                {
                    // Only objects in the same repository and the same group as src are separated;
                    // barriers keep their members.
                    if ( ! (src is IGroupBarrier)
                        && removedObject._Repository == thisRepo
                        && removedObject._GroupID == src._GroupID)
                    {

                        // get former group
                        GroupInfo oldGroupInfo = GetGroup(removedObject._GroupID, false);

                        if (oldGroupInfo != null)
                            {
                            // deathSet is everything still reachable from the group leader;
                            // aliveSet is what is reachable from the removed object without
                            // passing through deathSet. Only aliveSet leaves the group, so objects
                            // also linked through another path stay in it.
                            HashSet<ObjectID> deathSet = CollectGroupMember(thisRepo, (src)._GroupID);
                            HashSet<ObjectID> aliveSet = CollectGroupMember(thisRepo, removedID, deathSet);
                            oldGroupInfo.Unregister(aliveSet);
                        }
                    }
                }
                else
                {
                    // An old ID that no longer resolves is only logged; group data is not changed.
                    Log.WarnFormat("TODO: GroupManager:ObjectValueChanged : Invalid old Object", new Object[] { });
                }
            }

        }
        /// <summary>
        /// handle all after effects of removed objects ( see ItemContainer.Remove)
        /// </summary>
        /// <param name="container"></param>
        /// <param name="removedID"></param>
        /// <returns></returns>
        public void ObjectValueRemoved(IContainerBase container, ObjectID removedID)
        {
            Degroup(container._This, removedID);
        }


        /// <summary>
        /// debug function for dump current group
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="name"></param>
        public bool ShowGroupMember(ObjectID groupID, string name = null)
        {
            if (!groupID.IsValid())
                return false;

            GroupInfo groupInfo = GetGroup(groupID, false);
            string findName = null;
            // The search name is trimmed to match the trimmed keys in the name table.
            if (!String.IsNullOrEmpty(name))
            {
                findName = name.Trim();
            }
            if (groupInfo != null)
            {
                // info
                IObjectProperty groupLeaderProperty = m_Repository.TryGetObject(groupID);
                // Looked up through TryGetObject, so a leader in another repository can still be
                // printed.
                Core.Object groupLeader = groupLeaderProperty != null ? groupLeaderProperty.ObjectValue : null;
                if (groupLeader == null)
                {
                    Log.Warn(String.Format( "GroupLeader not found: {0}", groupID));
                    return false;
                }
                Log.Info(String.Format("GroupLeader {0}[{1}] ID={2}{3}>>>",
                    groupLeader._ComplexType.Name, groupLeader.FullPath(), groupID, String.IsNullOrEmpty(findName) ? "" : " >" + findName + "<"));

                bool found = false;

                // debug output name table
                foreach (KeyValuePair<String, GroupNameTable.Entry> entry in groupInfo.NameTable.Items)
                {
                    // Only the first member of each name is used; found is true only if the
                    // trimmed name is a key.
                    if (!String.IsNullOrEmpty(findName) && entry.Key.Equals(findName))
                    {
                        found = true;
                        Log.Info(String.Format(">{0}<<<<", entry.Key));
                    }
                    else
                    {
                        Log.Info(String.Format(">{0}<", entry.Key));
                    }
                }
                    
                Log.Info("<<< Group " + (String.IsNullOrEmpty(findName) ? "" : String.Format(" >{0}< {1}",findName, found)));
                return found;
            }
            return false;
        }

        /// <summary>
        /// find a group member by group id and name
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public ObjectID FindMember(ObjectID groupID, String name)
        {
            ObjectID value = ObjectID.Null;
            if (groupID.IsValid() && !String.IsNullOrEmpty(name))
            {
                GroupInfo groupInfo = GetGroup(groupID, false);
                GroupMemberInfo memberInfo;

                // Only the first member of the name entry counts; an entry with no members gives
                // ObjectID.Null.
                if (groupInfo != null && groupInfo.NameTable.TryGetValue(name, out memberInfo))
                {
                    value = memberInfo.MemberID;
                }
            }
            return value;
        }

        /// <summary>
        /// find group member by name > if not found an empty name entry is kept and the target is registered on it
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Core.Object FindMember(IDependenceTarget target,ObjectID groupID, String name)
        {
            Core.Object value = null;
            if (target != null && groupID.IsValid() && !String.IsNullOrEmpty(name))
            {
                IRepository repository = m_Repository;
                // create is set: asking for a name creates the leader's group, so the dependency
                // can be recorded before any member exists.
                GroupInfo groupInfo = GetGroup(groupID, true);

                if (groupInfo != null)
                {
                    // An empty entry is kept for an unknown name, so a later Insert under that
                    // name can reach this target through EvalTargets.
                    GroupNameTable.Entry resultEntry = groupInfo.NameTable.TryAdd(name);

                    if (resultEntry != null)
                    {
                        if ( resultEntry.Members.Count > 0 )
                        {
                            GroupMemberInfo memberInfo = resultEntry.Members[0]; // find name found in list
                            // The member can have a name entry without resolving in this
                            // repository; value is then null, but the target is still recorded.
                            value = ((IObjectAccess)m_Repository).TryGet<Core.Object>(memberInfo.MemberID);
                        }
                        resultEntry.AddTarget(target);
                    }
                }
            }
            return value;
        }

        #endregion

    }
}
