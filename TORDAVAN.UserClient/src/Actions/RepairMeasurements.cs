/*
 * Rewrites menu items in a repository so that a removal action is replaced by a dialog action.
 * Activation walks from the Root object to collect views found under key values, then walks each
 * of those views and hands every visited object to one handler. That handler points each matching
 * menu item's Click at a new dialog action and counts objects and changes. m_Views and both
 * counters are fields shared by the two traversal callbacks, so they are reset at the start of
 * each run.
 */
using VELNENEX.Core;
using VELNENEX.Core.Actions;
using VELNENEX.Core.Types;
using VELNENEX.Forms.Actions;
using VELNENEX.Forms.Controls;
using VELNENEX.Forms.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.General;
using Action = VELNENEX.Core.Actions.Action;
using Object = VELNENEX.Core.Object;
using KeyValue = VELNENEX.Core.KeyValue;

namespace TORDAVAN.UserClient.Actions
{
    /// <summary>
    /// Repairs menu items that were saved with a removal action instead of a dialog action.
    ///
    /// Starting at the configured root, the class collects the views that are reachable through key values.
    /// In each of these views every removal action attached to a menu item is replaced by a dialog action
    /// that opens the RemoveObjectDialog. Progress and results are written to the console.
    /// </summary>
    public class RepairMeasurements : Action
    {
        #region Constants and Fields

        public const string _ClassIDString = "2aee22f8-d825-4cac-be7c-51ae896785ad";
        public static readonly ObjectID _ClassID = new ObjectID(RepairMeasurements._ClassIDString);
        public static readonly Guid _fieldID_Root = new Guid("8b613b28-5b20-4908-92e0-324ff281ab37");
        /// <summary>
        /// Maps the ID of each view found to the name of the object its key value refers to;
        /// created on first activation and reused after that.
        /// </summary>
        private Dictionary<ObjectID, string> m_Views;
        private int m_ObjectCount = 0;
        private int m_InsertCount = 0;

        #endregion

        #region Construction

        public RepairMeasurements(IComplexProperty parent)
                : base(parent)
        {
            m_Views = null;
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        #endregion

        #region Action

        public override void _Activate(IActionSource source)
        {
            Console.WriteLine("INFO:  (TORDAVAN.UserClient.Actions.InsertRemoveDialog) Start...");

            // Clearing keeps views from an earlier activation from being walked again.
            if (m_Views != null)
            {
                m_Views.Clear();
            }
            else
            {
                m_Views = new Dictionary<ObjectID, string>();
            }

            // Root is fetched only to check that it resolves; if it does not, nothing is traversed
            // and no summary is printed.
            Object root = _Repository.TryGet<Object>(this.Root);
            if (root != null)
            {
                VELNENEX.Core.Types.Type._TraverseObjectHandler<TraverseContext> objectHandler =
                    new VELNENEX.Core.Types.Type._TraverseObjectHandler<TraverseContext>(_m_internHandler);

                // The first walk also gets the change handler, so objects visited on the way to
                // the views are handled and counted; the counters are reset right after it.
                new TraverseContext(this._Repository).Traverse<object, TraverseContext>(this.Root, objectHandler,
                    new VELNENEX.Core.Types.Type._DescendTestHandler<TraverseContext>(_m_DescendToViews<TraverseContext>));

                Console.WriteLine("Views : {0}", m_Views.Count);

                m_ObjectCount = 0;
                m_InsertCount = 0;
                // An empty view set skips straight to the summary line, which then shows 0 and 0.
                if (0 < m_Views.Count)
                {
                    foreach (KeyValuePair<ObjectID, string> kvp in m_Views)
                    {
                        View view = _Repository.TryGet<View>(kvp.Key);
                        if (view != null)
                        {
                            Console.WriteLine("================= {0}[{1}] ==================", view._ComplexType.Name, kvp.Value);
                            // Each view gets its own context and is descended with the library's
                            // group test rather than the view search.
                            new TraverseContext(this._Repository).Traverse<object, TraverseContext>(kvp.Key, objectHandler,
                                new VELNENEX.Core.Types.Type._DescendTestHandler<TraverseContext>(TraverseContext.DescendGroups<TraverseContext>));
                        }
                    }
                }

                Console.WriteLine("Objects {0} ; Commands changed {1}", m_ObjectCount, m_InsertCount);
            }
        }

        /// <summary>
        /// Takes note of the views that are reachable through key values.
        /// </summary>
        private bool _m_DescendToViews<TContextType>(TContextType context, Object current, Object child)
            where TContextType : TraverseContext
        {
            // Returning true lets the traversal descend into child, false stops it. A null current
            // or child stops; any other non-KeyValue parent descends.
            if (current != null)
            {
                if (child != null)
                {
                    KeyValue keyValue = current as KeyValue;
                    if (keyValue != null)
                    {
                        if (child is View)
                        {
                            IObjectProperty prop = _Repository.TryGetObject(keyValue.Key);
                            if (prop != null)
                            {
                                // Dictionary.Add throws on a duplicate key, so a view reached
                                // through two key values ends the activation with an exception. If
                                // the key does not resolve, the view is not recorded, but the
                                // branch still stops.
                                m_Views.Add(child.ObjectID, prop.ObjectValue.Name);
                            }

                            // do not go into children of found view
                            return false;
                        }
                        return true;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Searches for removal actions attached to menu items.
        /// These are replaced with dialog actions that open the removal dialog.
        /// </summary>
        private void _m_internHandler(TraverseContext context, Object current)
        {
            if (current != null)
            {
                Console.WriteLine("{0}[{1}]", current._ComplexType.Name, current.Name);
                // Only objects whose class is the Remove action class are replaced; all others are
                // just logged and counted.
                if (current.Class.Equals(Remove._ClassID))
                {
                    if (current.Parent.IsValid())
                    {
                        // A replacement happens only when the parent is valid and resolves to a
                        // menu item; otherwise the object is left as it is and not counted as a
                        // change.
                        ToolStripMenuItem item = _Repository.TryGet<ToolStripMenuItem>(current.Parent);
                        if (item != null)
                        {
                            // The new action is created in the menu item's own repository, so its
                            // ID belongs with the item.
                            DialogAction action = item._Repository.create<DialogAction>(DialogAction._ClassID);
                            item.Click = action.ObjectID;
                            action.Dialog = RemoveObjectDialog._ClassID;

                            Console.WriteLine("{0}[{1}]->{2}[{3}]", item._ComplexType.Name, item.Name, current._ComplexType.Name, current.Name);

                            m_InsertCount++;
                        }
                    }
                }
            }
            // Every call is counted, including those with a null object.
            m_ObjectCount++;
            // Prints progress once per thousand objects, e.g. at 1000 or 2000, where the remainder
            // is 0.
            int count = m_ObjectCount % 1000;
            if (count == 0)
            {
                Console.WriteLine("{0}:{1}[{2}]", m_ObjectCount, current._ComplexType.Name, current.Name);
            }
        }

        #endregion

        #region Properties

        public virtual IValueProperty<ObjectID> _prop_Root
        {
            get
            {
                if (_m_prop_Root == null)
                {
                    // Created on first access and bound to _fieldID_Root, so Root can be read or
                    // set before the property exists.
                    _CreateProperty(RepairMeasurements._fieldID_Root, ref _m_prop_Root);
                }

                return _m_prop_Root;
            }
            set { _m_prop_Root = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Root;

        public ObjectID Root
        {
            get { return this._prop_Root.Value; }
            set { this._prop_Root.Value = value; }
        }

        #endregion
    }
}
