/*
 * Represents one node of the tree that AclManager builds, holding an object, whether that object
 * was writeable when the node was made, and its child nodes. Apply writes the new ACL to this node
 * if it is allowed, then to every child. Children are visited even when this node is excluded or
 * not writeable. SuccessfullyAppliedToAll then reports whether every node that counts received the
 * ACL.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace VELNENEX.Core.Administration
{
    public class AclManagerItem
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<AclManagerItem> _children = new List<AclManagerItem>();

        public AclManagerItem(Object o)
        {
            Object = o;
            // Writeability is read once here, not at the time Apply runs.
            PermissionToModify = Object._ObjectProperty.IsWriteable();
        }

        public bool ApplyNewAcl { get; set; } = true;

        public Object Object { get; }

        public bool PermissionToModify { get; }

        public bool SuccessfullyAppliedNewAcl { get; private set; }

        public void Apply(ACL newAcl)
        {
            bool successfullyAppliedNewAcl;
            if (ApplyNewAcl && PermissionToModify)
            {
                Object.ACL = newAcl?.ObjectID ?? ObjectID.Null;
                successfullyAppliedNewAcl = true;
            }
            else
            {
                successfullyAppliedNewAcl = false;
            }

            SuccessfullyAppliedNewAcl = successfullyAppliedNewAcl;
            foreach (var child in Children)
            {
                child.Apply(newAcl);
            }
        }

        /// <summary>
        /// When skipExcludedItems is true, a node whose ApplyNewAcl is false is ignored, but its
        /// children still count. For example, an excluded root with one successful child gives true
        /// by default and false when skipExcludedItems is false.
        /// </summary>
        public bool SuccessfullyAppliedToAll(bool skipExcludedItems = true)
        {
            var skipThisItem = skipExcludedItems && !ApplyNewAcl;

            if (!skipThisItem && !SuccessfullyAppliedNewAcl)
                return false;

            return Children.All(x => x.SuccessfullyAppliedToAll(skipExcludedItems));
        }

        public IList<AclManagerItem> Children => new ReadOnlyCollection<AclManagerItem>(_children);

        internal void AddChild(AclManagerItem child)
        {
            _children.Add(child);
        }
    }
}
