/*
 * Declares the Table report object: a container of column object IDs, created on first access and
 * cached, and Columns, which resolves those IDs to TableHeaderColumn objects through the
 * repository. Column order follows ColumnIDs, and IDs that do not resolve are dropped.
 */
using System;
using VELNENEX.Core;
using System.Collections.Generic;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Report table; Columns are its TableHeaderColumn objects.
    /// </summary>
    public class Table : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "d786d7b4-b781-49e9-b2e3-97acb166bab9";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Table(IComplexProperty parent) : base(parent)
        {
        }

        public static readonly Guid _fieldID_ColumnIDs = new Guid("437f653a-5bee-4c9e-aa4e-cfbdbeeb82ac");
        private IContainerValueProperty<ObjectID> _m_prop_ColumnIDs;
        public virtual IContainerValueProperty<ObjectID> _prop_ColumnIDs
        {
            get
            {
                // Created on the first get and cached; assigning _prop_ColumnIDs replaces the
                // container that ColumnIDs and Columns use.
                if (_m_prop_ColumnIDs == null)
                    _CreateProperty(_fieldID_ColumnIDs, ref _m_prop_ColumnIDs);
                return _m_prop_ColumnIDs;
            }
            set { _m_prop_ColumnIDs = value; }
        }
        public IContainerValueProperty<ObjectID> ColumnIDs
        {
            get { return _prop_ColumnIDs; }
        }

        /// <summary>
        /// The column objects; IDs that do not resolve to a TableHeaderColumn are skipped.
        /// </summary>
        public IEnumerable<TableHeaderColumn> Columns
        {
            // An iterator, so the lookups run anew on each enumeration and see the current
            // contents of ColumnIDs.
            get
            {
                foreach (ObjectID id in ColumnIDs)
                {
                    // TryGet gives null for an ID without a matching TableHeaderColumn; with three
                    // IDs of which one is unresolved, two columns come out.
                    TableHeaderColumn column = _Repository.TryGet<TableHeaderColumn>(id);
                    if (column != null) yield return column;
                }
            }
        }
    }
}
