/*
 * Imports one ScanX function line as an Area command that covers a two-dimensional range. It
 * selects the row by ProgID and OrderNo and sets the result unit. X1–X3 give the horizontal from,
 * to and step, Y1–Y3 give the vertical ones, and MinValue and MaxValue give the limits. The line
 * then records its limit expressions, zone and command, so ImportLimesProgram can refer to the
 * area by name. The result always has one element: the new id, or ObjectID.Null when no row
 * matches.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesScanX : ImportLimesFunction
    {
        public ImportLimesScanX(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("MinValue", @"lowerLimit");
            fieldMap.Add("MaxValue", @"upperLimit");
            fieldMap.Add("X1", @"FromH");
            fieldMap.Add("X2", @"ToH");
            fieldMap.Add("X3", @"StepH");
            fieldMap.Add("Y1", @"FromV");
            fieldMap.Add("Y2", @"ToV");
            fieldMap.Add("Y3", @"StepV");
        }

        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;

            Area area = null;

            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNo = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                area = m_Context.Repository.create<Area>(Area._ClassID, false);
                area.ACL = m_Context.ACL;

                // The unit is set before the field import, as in the Maximum importer.
                area.ResultUnit = getUnit();

                string columnName;

                ComplexField cf;
                string fieldName;

                for (int i = 0; i < m_Context.Columns.Count; i++)
                {
                    columnName = m_Context.Columns[i];
                    if (fieldMap.TryGetValue(columnName, out fieldName))
                    {
                        if ((area as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                        {
                            cf._ImportMDB(cf._PropertyInfo.GetValue(area) as IPropertyBase, columnName, m_Context);
                        }
                    }
                }

                setMinExpression(functionline);
                setMaxExpression(functionline);

                functionline.setAttachedZone(m_Context.GetString(@"Zone"));

                functionline.setCommand(area);

                m_Context.AddToSummary(area.Class);
            }

            ObjectID[] idArray = new ObjectID[1];
            if (area != null)
            {
                idArray[0] = area.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
