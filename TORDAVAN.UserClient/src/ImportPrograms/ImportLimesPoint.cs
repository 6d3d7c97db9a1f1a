/*
 * Imports one Point function line as a Point command. It selects the row by ProgID and OrderNo,
 * maps X1 to the horizontal position H and Y1 to the vertical position V, and sets the result unit
 * and limit expressions. It also records the line's zone and command for use by
 * ImportLimesProgram. The result always has one element: the new id, or ObjectID.Null when no row
 * matches.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesPoint : ImportLimesFunction
    {
        public ImportLimesPoint(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("X1", @"H");
            fieldMap.Add("Y1", @"V");
        }

        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;

            Point point = null;

            // The table is chosen by the function line's name, and OrderNo ties the row to this
            // line's position in the program.
            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNo = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                point = m_Context.Repository.create<Point>(Point._ClassID, false);
                point.ACL = m_Context.ACL;

                string columnName;

                ComplexField cf;
                string fieldName;

                for (int i = 0; i < m_Context.Columns.Count; i++)
                {
                    columnName = m_Context.Columns[i];
                    if (fieldMap.TryGetValue(columnName, out fieldName))
                    {
                        if ((point as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                        {
                            cf._ImportMDB(cf._PropertyInfo.GetValue(point) as IPropertyBase, columnName, m_Context);
                        }
                    }
                }
                point.ResultUnit = getUnit();

                setMinExpression(functionline);
                setMaxExpression(functionline);

                // An empty Zone value leaves the line outside every zone group.
                functionline.setAttachedZone(m_Context.GetString(@"Zone"));

                functionline.setCommand(point);

                m_Context.AddToSummary(point.Class);
            }

            ObjectID[] idArray = new ObjectID[1];
            if (point != null)
            {
                idArray[0] = point.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
