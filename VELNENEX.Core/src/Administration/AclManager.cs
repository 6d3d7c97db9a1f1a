/*
 * Changes the ACL of one repository object, or of the object and all its subobjects, on behalf of
 * the repository's current user. With IncludeSubobjects set, PrepareTree walks the repository from
 * the target and builds a tree of AclManagerItem nodes, and Apply then writes the new ACL through
 * that tree recursively. Otherwise only the target itself is changed. LocksOutUser lets a caller
 * check beforehand whether the new ACL would deny that user read or write access. PrepareTree may
 * be called before Apply to inspect the tree or exclude items, and Apply reuses that tree.
 */
using log4net;
using VELNENEX.Core.Types;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VELNENEX.Core.Administration
{
    public class AclManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each visited object ID to its tree node, so a child found later in the traversal
        /// can be attached to its parent's node.
        /// </summary>
        private readonly Dictionary<ObjectID, AclManagerItem> _itemMap = new Dictionary<ObjectID, AclManagerItem>();

        /// <summary>
        /// Resolves the repository from the target, and the current user from the repository
        /// adapter's user ID.
        /// </summary>
        public AclManager(Object target, ACL newACL)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            Target = target;
            NewACL = newACL;
            Repository = Target._Repository;
            User = ((IObjectAccess) Repository).TryGet<User>(Repository.Adapter.UserID);
        }

        public Object Target { get; }

        public ACL NewACL { get; }

        public IRepository Repository { get; }

        public User User { get; }

        public bool IncludeSubobjects { get; set; }

        public AclManagerItem TargetTree { get; private set; }

        /// <summary>
        /// True when the user's allowed rights miss the read set or the write set of NewACL. A null
        /// NewACL never locks the user out.
        /// </summary>
        public bool LocksOutUser()
        {
            if (NewACL == null)
                return false;

            var readable = IsReadable(NewACL);
            var writeable = IsWriteable(NewACL);
            var lockedOut = readable && writeable;
            return !lockedOut;
        }

        private bool IsReadable(ACL acl)
        {
            return UserHasRight(acl, x => x._Read);
        }

        private bool IsWriteable(ACL acl)
        {
            return UserHasRight(acl, x => x._Write);
        }


        /// <summary>
        /// A null ACL grants every right. Otherwise the user holds the right unless BitSet.Disjunct
        /// reports the user's allowed set and the ACL's selected set as disjunct.
        /// </summary>
        private bool UserHasRight(ACL acl, Func<ACL, Tools.General.BitSet<int>> right)
        {
            if (acl == null)
                return true;

            var userRights = User._Rights._Allowed;
            var aclRights = right.Invoke(acl);
            var userHasRight = !Tools.General.BitSet<int>.Disjunct(userRights, aclRights);
            return userHasRight;
        }

        public bool Apply()
        {
            if (IncludeSubobjects)
                return ApplyTree();
            else
                return ApplySingle();
        }

        /// <summary>
        /// Fails without changing anything when the target's object property is not writeable.
        /// </summary>
        private bool ApplySingle()
        {
            if (!Target._ObjectProperty.IsWriteable())
                return false;

            // A null NewACL clears the object's ACL.
            Target.ACL = NewACL?.ObjectID ?? ObjectID.Null;
            return true;
        }

        private bool ApplyTree()
        {
            PrepareTree();
            TargetTree.Apply(NewACL);
            return TargetTree.SuccessfullyAppliedToAll();
        }

        /// <summary>
        /// Builds the tree once. It does nothing when IncludeSubobjects is off or a tree already
        /// exists, so a reused tree does not reflect later repository changes. The traversal calls
        /// AddToTree for each visited object and DescendTest to decide whether to enter a child.
        /// </summary>
        public void PrepareTree()
        {
            if (!IncludeSubobjects)
                return;

            if (TargetTree != null)
                return;

            _itemMap.Clear();
            VELNENEX.Core.Types.Type._TraverseObjectHandler<TraverseContext> addToTreeHandler = AddToTree;
            var context = new TraverseContext(Repository);
            context.Traverse<object, TraverseContext>(Target.ObjectID, addToTreeHandler, DescendTest<TraverseContext>);

        }

        private void AddToTree(TraverseContext context, Object current)
        {
            if (current == null)
            {
                Log.Error("TraverseContext returned a null object");
                return;
            }

            if (current.ObjectID == Target.ObjectID)
            {
                AddRootToTree(current);
            }
            else
            {
                AddChildToTree(current);
            }
        }

        private void AddRootToTree(Object current)
        {
            ObjectID currentID = current.ObjectID;
            if (_itemMap.ContainsKey(currentID) || TargetTree != null)
            {
                Log.Error("Root of object tree already created. Traversed root twice?");
                return;
            }

            var newItem = new AclManagerItem(current);
            _itemMap[currentID] = newItem;
            TargetTree = newItem;
        }

        /// <summary>
        /// A child can only be attached when its parent's node is already in the map, so parents
        /// must be visited before their children. An orphan is logged and skipped, and so are its
        /// descendants, because they then find no parent either.
        /// </summary>
        private void AddChildToTree(Object current)
        {
            ObjectID currentID = current.ObjectID;
            ObjectID parentID = current.Parent;

            if (!_itemMap.ContainsKey(parentID))
            {
                Log.Error($"Cannot find parent of {current} ({current.ObjectID}) in internal tree.");
                return;
            }

            var parentItem = _itemMap[parentID];
            var newItem = new AclManagerItem(current);
            _itemMap[currentID] = newItem;
            parentItem.AddChild(newItem);
        }

        /// <summary>
        /// Never descends into the children of a Link object, so those children stay out of the
        /// tree and Apply does not touch them.
        /// </summary>
        private bool DescendTest<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
        {
            if (current is Link)
                return false;

            return TraverseContext.DescendDictGroup(context, current, child);
        }
    }
}
