/*
 * Copies an object graph from a source repository into a destination repository, mapping each
 * source ObjectID to a new destination ID in m_OldNewMap. Copy chooses a full copy, whose result
 * is wrapped in a CopyCollection, or a group copy, which can start from a CopyCollection's
 * Reference. Both run Traverse first, whose callbacks add each visited object to the context and
 * preload group leaders, then switch on pass 2 and call FinalCopy. FinalCopy processes the m_Order
 * queue, registers the copies with the group manager and then reattaches group leaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELNENEX.Core
{
    public class LocalCopyContext : CopyContext
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ACL assigned to the CopyCollection that a full copy returns.
        /// </summary>
        public ObjectID NewACL;
        protected bool m_Pass2;
        /// <summary>
        /// Root source ID of the most recent OldCopy or FinalCopy call.
        /// </summary>
        public ObjectID MainID;
        private IRepository m_SrcRepository;
        private IRepository m_DstRepository;
        public DateTime NewCreationDate;
        private CopyCollection m_FullCopyCollection;
        /// <summary>
        /// Source group IDs a group copy must not descend into; DoGroupCopy fills it when starting
        /// from a CopyCollection and resets it to null when done.
        /// </summary>
        public HashSet<ObjectID> CCexclude;

        /// <summary>
        /// save object from srcRepository to dstRepository
        /// </summary>
        /// <param name="dstRepository"></param>
        /// <param name="fullCopy"></param>
        public LocalCopyContext(IRepository dstRepository, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
            : this(dstRepository.BaseRepository, dstRepository, newACL, fullCopy, excludeCatalogID)
        {
        }
        /// <summary>
        /// The public constructor passes the destination's BaseRepository as the source. Pass2
        /// starts false, so nothing is cleared at construction.
        /// </summary>
        protected LocalCopyContext(IRepository srcRepository, IRepository dstRepository, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
            : base(dstRepository, fullCopy, excludeCatalogID)
        {
            m_SrcRepository = srcRepository;
            m_DstRepository = dstRepository;
            this.NewACL = newACL;
            this.Pass2 = false;
            this.NewCreationDate = DateTime.Now;
        }

        /// <summary>
        /// Turning pass 2 on clears the done set and the remaining queue, so objects handled during
        /// traversal can be processed again; turning it off clears nothing. In pass 2,
        /// ProcessObject looks up the destination ID instead of creating one.
        /// </summary>
        public bool Pass2
        {
            get
            {
                return m_Pass2;
            }
            set
            {
                m_Pass2 = value;

                if (m_Pass2)
                {
                    this.m_Done.Clear();
                    this.m_Remaining.Clear();
                }
            }
        }

        public IRepository SrcRepository
        {
            get
            {
                return m_SrcRepository;
            }
        }

        public IRepository DstRepository
        {
            get
            {
                return m_DstRepository;
            }
        }

        /// <summary>
        /// Created in the destination repository on first read; within this class only the
        /// full-copy paths read it, so a group copy does not create a collection.
        /// </summary>
        public CopyCollection FullCopyCollection
        {
            get
            {
                if (this.m_FullCopyCollection == null)
                {
                    this.m_FullCopyCollection = this.DstRepository.create<CopyCollection>(CopyCollection._ClassID, false);
                }
                return this.m_FullCopyCollection;
            }
        }

        /// <summary>
        /// Creates an empty object of the given class under a fresh ObjectID in the destination
        /// repository, with Copy as the creation reason, and returns only its ID.
        /// </summary>
        public ObjectID CreateObject(ObjectID classID)
        {
            Object obj = m_DstRepository.CreateLocal(classID, ObjectID.New()
                         , true, ComplexValue._CreateReason.Copy, true, Object._ObjectFlags.mObjectPresent).ObjectValue;

            return obj.ObjectID;
        }

        /// <summary>
        /// Memoised by source ID: the first call creates the destination object, queues the source
        /// for processing and records the pair; later calls return the same ID. E.g. an object
        /// referenced from two places is copied once.
        /// </summary>
        public ObjectID CreateCopy(ObjectID srcID, ObjectID srcClassID)
        {
            ObjectID dstID;
            if (!m_OldNewMap.TryGetValue(srcID, out dstID))
            {
                dstID = CreateObject(srcClassID);
                AddRemaining(srcID);
                m_OldNewMap.Add(srcID, dstID);
            }

            return dstID;
        }

        /// <summary>
        /// Registers every non-null destination ID in m_OldNewMap with the destination's group
        /// manager and runs post-initialization; null entries reserved for excluded groups are
        /// skipped. Nothing happens when the repository has no group manager.
        /// </summary>
        public virtual void RegisterObjects()
        {
            IGroupManager gManager = GroupManager.GetGroupManager(this.m_DstRepository);

            if (gManager != null)
            {
                foreach (ObjectID dstID in this.m_OldNewMap.Values)
                {
                    if (!dstID.IsNull())
                    {
                        Object dstObj = this.m_DstRepository.tryGet<Object>(dstID);
                        if (dstObj == null)
                        {
                            Log.Error(string.Format("RegisterObjects ID={0} obj==null", dstID));
                        }
                        gManager.Register(dstObj, true);
                        dstObj._CallPostInitialize();
                    }
                }
            }
        }

        /// <summary>
        /// For a full copy, every copied group leader found in the destination is appended to the
        /// collection's Groups, and those that are not ICapped are reparented under the
        /// FullCopyCollection. For a group copy only the copy of m_Groups[0] is considered; if it
        /// is not ICapped its parent becomes null.
        /// </summary>
        private void OpenGroupLeader()
        {
            if (this.FullCopy)
            {
                foreach (ObjectID groupID in this.m_Groups)
                {
                    ObjectID dstID;
                    if (this.m_OldNewMap.TryGetValue(groupID, out dstID))
                    {
                        Object leader = this.m_DstRepository.tryGet<Object>(dstID);
                        if (leader != null)
                        {
                            if (!(leader is ICapped))
                            {
                                leader.Parent = this.FullCopyCollection.ObjectID;
                            }
                            this.FullCopyCollection.Groups.Append(Standard.ObjectClassID, dstID);
                        }
                    }
                }
            }
            else
            {
                ObjectID dstID;
                if (this.m_Groups.Count > 0 && this.m_OldNewMap.TryGetValue(this.m_Groups[0], out dstID))
                {
                    Object leader = this.m_DstRepository.tryGet<Object>(dstID);
                    if (!(leader is ICapped))
                    {
                        leader.Parent = ObjectID.Null;
                    }
                }
            }
        }

        /// <summary>
        /// The ID is marked done before copying, so an object reached again through a cycle is
        /// skipped. The destination object is flagged modified, and the field copying is delegated
        /// to the source's ComplexValueType._LocalCopyData with this context, the source property
        /// and the destination property.
        /// </summary>
        private void ProcessObject(ObjectID srcID)
        {
            if (!m_Done.Contains(srcID))
            {
                m_Done.Add(srcID);

                IComplexProperty icp = this.m_SrcRepository.getObject(srcID);
                if (icp != null)
                {
                    Object srcObj = icp.ComplexValue as Object;
                    ObjectID dstID;
                    // In pass 2 the destination ID must already be in m_OldNewMap, because it is
                    // only looked up here; the first pass creates it through CreateCopy.
                    if (Pass2)
                    {
                        this.m_OldNewMap.TryGetValue(srcID, out dstID);
                    }
                    else
                    {
                        dstID = CreateCopy(srcObj.ObjectID, srcObj.Class);
                    }

                    {
                        Object dstObjIfc = this.m_DstRepository.@get<Object>(dstID);
                        (dstObjIfc._Property as IObjectProperty).Modified = true;

                        icp.ComplexValueType._LocalCopyData(this, icp, this.m_DstRepository, dstObjIfc._Property);
                    }
                }
                else
                {
                    Log.Error(string.Format("Copy -- Object {0} not found in Repository", srcID));
                }
            }
        }

        /// <summary>
        /// ProcessObject can queue further IDs through CreateCopy, so the loop runs until no newly
        /// discovered object is left.
        /// </summary>
        private void ProcessObjects()
        {
            while (m_Remaining.Count > 0)
            {
                ObjectID nextID = m_Remaining.Dequeue();
                ProcessObject(nextID);
            }
        }

        /// <summary>
        /// Single-pass copy driven by the remaining queue rather than a traversal: the root is
        /// queued, the queue is drained, copies are registered and the root's copy ID is returned.
        /// Any exception, including a root missing from the map, is logged and yields
        /// Standard.NullObjectID.
        /// </summary>
        public ObjectID OldCopy(ObjectID objID)
        {
            ObjectID dstID;
            try
            {
                this.MainID = objID;

                Object obj = this.m_SrcRepository.@get<Object>(objID);
                AddRemaining(objID);
                ProcessObjects();
                RegisterObjects();

                dstID = this.m_OldNewMap[objID];
            }
            catch (Exception ex)
            {
                Log.Error("(OldCopy) " + ex.Message);
                dstID = Standard.NullObjectID;
            }
            return dstID;
        }

        /// <summary>
        /// Processes IDs in m_Order sequence, then registers the copies before OpenGroupLeader
        /// adjusts leader parents. Errors are logged with their stack trace and give
        /// Standard.NullObjectID.
        /// </summary>
        public ObjectID FinalCopy(ObjectID objID)
        {
            ObjectID dstID;
            try
            {
                this.MainID = objID;

                Object obj = this.m_SrcRepository.@get<Object>(objID);
                while (this.m_Order.Count > 0)
                {
                    ObjectID nextID = this.m_Order.Dequeue();
                    ProcessObject(nextID);
                }
                RegisterObjects();
                OpenGroupLeader();

                dstID = this.m_OldNewMap[objID];
            }
            catch (Exception ex)
            {
                Log.Error("(FinalCopy) " + ex.Message + "\r\n" + ex.StackTrace);
                dstID = Standard.NullObjectID;
            }
            return dstID;
        }

        /// <summary>
        /// Maps a source reference to its copy and queues that source again; an ID absent from the
        /// map is returned unchanged, so the reference keeps pointing at the original object.
        /// </summary>
        public ObjectID GetReferencePass2(ObjectID srcID)
        {
            ObjectID dstID;
            if (this.m_OldNewMap.TryGetValue(srcID, out dstID))
            {
                AddRemaining(srcID);
            }
            else
            {
                dstID = srcID;
            }

            return dstID;
        }

        /// <summary>
        /// When the start object is a CopyCollection, the copy starts from its Reference and every
        /// other ID in its Groups goes into CCexclude. E.g. Groups {R, G1, G2} with Reference R
        /// give CCexclude {G1, G2}; traversal then does not enter G1 or G2 and both map to
        /// ObjectID.Null.
        /// </summary>
        private ObjectID DoGroupCopy(ObjectID objID)
        {
            CopyCollection cc = m_SrcRepository.@get<Object>(objID) as CopyCollection;
            if (cc != null)
            {
                objID = cc.Reference;

                CCexclude = new HashSet<ObjectID>();
                foreach (ObjectID id in cc.Groups)
                {
                    if (!CCexclude.Contains(id) && !id.Equals(cc.Reference))
                    {
                        CCexclude.Add(id);
                    }
                }
            }

            Traverse<object, LocalCopyContext>(objID,
                (context, current) =>
                {
                    context.AddObject(current);

                    if (current._IsGroupLeader)
                    {
                        Repository.Preload(current.ObjectID, Guid.Empty, true, false);
                    }
                },
                 (context, current, child) => {
                     if ((context.CCexclude != null) && context.CCexclude.Contains(child.ObjectID))
                     {
                         // если объект присутствует в исключении CC, то
                         // резервируем Null-ссылку для него в m_OldNewMap
                         if (!m_OldNewMap.ContainsKey(child.ObjectID))
                             m_OldNewMap.Add(child.ObjectID, ObjectID.Null);
                         return false;
                     }
                     return DescendDictGroup(context, current, child);
                 },
                 DescendTestField,
                 null);

            // Pass 2 is switched on only after traversal, clearing the done set so FinalCopy
            // processes the objects seen during traversal.
            Pass2 = true;

            ObjectID resultID = FinalCopy(objID);

            if (CCexclude != null)
            {
                // Reset so a later call on this context does not reuse this collection's
                // exclusions.
                CCexclude.Clear();
                CCexclude = null;
            }
            
            return resultID;
        }

        /// <summary>
        /// Returns the FullCopyCollection's ID rather than the root copy; the collection records
        /// the root copy as its Reference and takes NewACL. If FinalCopy fails,
        /// Standard.NullObjectID is returned and the collection's Reference is left unset.
        /// </summary>
        private ObjectID DoFullCopy(ObjectID objID)
        {
            Traverse<object, LocalCopyContext>(objID,
                (context, current) =>
                {
                    context.AddObject(current);

                    if (current._IsGroupLeader)
                    {
                        Repository.Preload(current.ObjectID, Guid.Empty, true, false);
                    }
                },
                 LocalCopyContext.DescendDictFullGroupsWithoutSingleton,
                 DescendTestField,
                 null);

            Pass2 = true;

            ObjectID rootID = this.FinalCopy(objID);
            if (rootID.IsNull())
            {
                return Standard.NullObjectID;
            }
            this.FullCopyCollection.Reference = rootID;
            this.FullCopyCollection.ACL = NewACL;

            return this.FullCopyCollection.ObjectID;
        }

        /// <summary>
        /// FullCopy decides the strategy: DoFullCopy wraps the result in a CopyCollection,
        /// DoGroupCopy returns the root copy itself.
        /// </summary>
        public ObjectID Copy(ObjectID objID)
        {
            return this.FullCopy ? DoFullCopy(objID) : DoGroupCopy(objID);
        }
    }
}
