/*
 * Builds a grid layout from a tree of commands. Each point whose ShowInGrid is true gets a column
 * from its horizontal position and a row from its vertical position, and positions within half of
 * minstep share a line. Columns are collected first by walking the tree, recursing into nested
 * command lists; rows are placed only afterwards, so each row's slot array is sized to the final
 * column count. Enumerating the table yields the TableItems row by row, in column order.
 */
using VELNENEX.Core;
using VELNENEX.Reports.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TORDAVAN.UserClient.Data
{
    public class PositionTable : IEnumerable
    {
        public class Column
        {
            public float Position;

            public Column(float position)
            {
                this.Position = position;
            }
        }

        public class ColumnsList : IEnumerable
        {
            List<Column> m_ColumnsList;

            public int Count
            {
                get
                {
                    if (m_ColumnsList != null)
                        return m_ColumnsList.Count;
                    return 0;
                }
            }
            public ColumnsList()
            {
                m_ColumnsList = new List<Column>();
            }

            /// <summary>
            /// Keeps columns sorted by Position. A position below col-epsilon is inserted before
            /// col, one below col+epsilon reuses col, and otherwise the scan moves on. With epsilon
            /// 5 and columns at 0 and 20, 3 reuses 0 and 12 goes between them. A column keeps the
            /// position that created it, so its window never drifts, and with epsilon 0 no two
            /// positions merge, even equal ones.
            /// </summary>
            public Column _Insert(float position, double epsilon)
            {
                int index = 0;
                foreach (Column col in m_ColumnsList)
                {
                    if (position < col.Position - epsilon)
                    {
                        Column newcol = new Column(position);
                        m_ColumnsList.Insert(index, newcol);
                        return newcol;
                    }
                    else if (position < col.Position + epsilon)
                        return col;
                    index++;
                }

                Column res = new Column(position);
                m_ColumnsList.Add(res);
                return res;
            }
            public int Index(Column col)
            {
                if (m_ColumnsList.Contains(col))
                    return m_ColumnsList.IndexOf(col);
                return -1;
            }

            public IEnumerator GetEnumerator()
            {
                foreach (Column col in m_ColumnsList)
                    yield return col;
            }
        }

        public class Row : IEnumerable
        {

            public float Position;
            public ObjectID[] ColumnsList;

            /// <summary>
            /// Every slot starts as ObjectID.Null except the one at columnindex, which holds objID;
            /// columnindex must be below columnscount.
            /// </summary>
            public Row(float position, ObjectID objID, int columnindex, int columnscount)
            {
                this.Position = position;
                this.ColumnsList = new ObjectID[columnscount];
                for (int i = 0; i < columnscount; i++)
                    this.ColumnsList[i] = ObjectID.Null;

                this.ColumnsList[columnindex] = objID;
            }

            public IEnumerator GetEnumerator()
            {
                foreach (ObjectID id in this.ColumnsList)
                    yield return id;
            }
        }

        public class RowsList : IEnumerable
        {
            List<Row> m_RowsList;
            public int Count
            {
                get
                {
                    if (m_RowsList != null)
                        return m_RowsList.Count;
                    return 0;
                }
            }
            public RowsList()
            {
                m_RowsList = new List<Row>();
            }

            /// <summary>
            /// Uses the same sorted, epsilon-window placement as ColumnsList._Insert. When an
            /// existing row matches, objID is written into its slot and replaces any point already
            /// placed at that row and column.
            /// </summary>
            public Row _Insert(float position, ObjectID objID, int columnindex, int columncount, double epsilon)
            {
                int index = 0;
                foreach (Row row in m_RowsList)
                {
                    if (position < row.Position - epsilon)
                    {
                        Row newrow = new Row(position, objID, columnindex, columncount);
                        m_RowsList.Insert(index, newrow);
                        return newrow;
                    }
                    else if (position < row.Position + epsilon)
                    {
                        row.ColumnsList[columnindex] = objID;
                        return row;
                    }
                    index++;
                }

                Row res = new Row(position, objID, columnindex, columncount);
                m_RowsList.Add(res);
                return res;
            }

            public IEnumerator GetEnumerator()
            {
                foreach (Row row in m_RowsList)
                    yield return row;
            }
        }

        public class TableItem
        {
            public ObjectID ObjID;
            public Column Column;
            public Row Row;

            public TableItem()
            {
                this.ObjID = ObjectID.Null;
                this.Column = null;
                this.Row = null;
            }
        }

        /// <summary>
        /// Maps each grid point's ID to its column and row; because Dictionary.Add is used, a point
        /// ID met twice in the command tree throws.
        /// </summary>
        Dictionary<ObjectID, TableItem> m_PointList;
        ColumnsList m_Columns;
        public ColumnsList Columns { get => m_Columns; }

        RowsList m_Rows;
        public RowsList Rows { get => m_Rows; }

        public int ColumnCount { get { if (m_Columns != null) return m_Columns.Count; return 0; } }
        public int RowCount { get { if (m_Rows != null) return m_Rows.Count; return 0; } }

        double m_MinStep;
        double m_Epsilon;

        /// <summary>
        /// minstep is taken as an absolute value, and half of it sets the merge window; for
        /// example, minstep 10 merges positions within 5 of a line.
        /// </summary>
        public PositionTable(VELNENEX.Core.IRepository repository, VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> commands, float minstep)
        {
            m_MinStep = Math.Abs(minstep);
            m_Epsilon = m_MinStep / 2;

            m_Columns = new ColumnsList();
            m_Rows = new RowsList();

            m_PointList = new Dictionary<ObjectID, TableItem>();

            ProcessList(repository, commands);

            // Rows are placed only here, after ProcessList has fixed all columns, so Index and
            // Count refer to the final column set. Each point is looked up again and rechecked
            // with ShowInGrid.
            foreach (var pair in m_PointList)
            {
                IGridPoint point = repository.TryGet<Commands.Point>(pair.Key);
                if (point != null && point.ShowInGrid())
                    pair.Value.Row = m_Rows._Insert(point.VPosition, pair.Key, m_Columns.Index(pair.Value.Column), m_Columns.Count, m_Epsilon);
            }
        }

        private void ProcessList(IRepository repository, IContainerValueProperty<ObjectID> commands)
        {
            // IDs that are not grid-visible points are tried as command lists and walked
            // recursively, so nested points get columns in command order at any depth.
            foreach (ObjectID id in (IEnumerable<ObjectID>)commands)
            {
                IGridPoint point = repository.TryGet<Commands.Point>(id);
                if (point != null && point.ShowInGrid())
                {
                    TableItem item = new TableItem();
                    item.ObjID = id;
                    item.Column = m_Columns._Insert(point.HPosition, m_Epsilon);
                    m_PointList.Add(id, item);
                }
                else
                {
                    Commands.ListOfCommands subitems = repository.TryGet<Commands.ListOfCommands>(id);
                    if (subitems != null)
                        ProcessList(repository, subitems.Commands);
                }
            }
        }

        /// <summary>
        /// Yields items in row order and, within a row, in column order; slots whose ID is not in
        /// m_PointList are skipped.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Row row in m_Rows)
                foreach (ObjectID id in row)
                    if (m_PointList.TryGetValue(id, out TableItem item))
                        yield return item;
        }
    }
}
