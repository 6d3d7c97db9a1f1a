/*
 * Imports one Maximum function line as a Maximum command. It selects the matching row by ProgID
 * and OrderNo and sets the result unit. It copies the MinValue and MaxValue limits and the
 * horizontal (X1–X3) and vertical (Y1–Y3) from, to and step values. The line then records its
 * limit expressions, the zone named in its Zone column and the command, which ImportLimesProgram
 * uses to build cross-command expressions and zone sums. The result always has one element: the
 * new id, or ObjectID.Null when no row matches.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesMaximum : ImportLimesFunction
    {
        public ImportLimesMaximum(ImportLimesContext context) : base(context)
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

            Maximum maximum = null;

            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNo = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                maximum = m_Context.Repository.create<Maximum>(Maximum._ClassID, false);
                maximum.ACL = m_Context.ACL;

                // The unit is set before the field import, unlike in the luminance and point
                // importers.
                maximum.ResultUnit = getUnit();

                string columnName;

                ComplexField cf;
                string fieldName;

                for (int i = 0; i < m_Context.Columns.Count; i++)
                {
                    columnName = m_Context.Columns[i];
                    if (fieldMap.TryGetValue(columnName, out fieldName))
                    {
                        if ((maximum as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                        {
                            cf._ImportMDB(cf._PropertyInfo.GetValue(maximum) as IPropertyBase, m_Context.Columns[i], m_Context);
                        }
                    }
                }

                setMinExpression(functionline);
                setMaxExpression(functionline);

                // Records the zone this line belongs to. ImportLimesProgram adds the MRmax and
                // MRmin results of every line in a zone into that zone group's expressions.
                functionline.setAttachedZone(m_Context.GetString(@"Zone"));

                functionline.setCommand(maximum);

                m_Context.AddToSummary(maximum.Class);
            }

            // Has one element even on failure, so the caller can loop over it and skip Null ids.
            ObjectID[] idArray = new ObjectID[1];
            if (maximum != null)
            {
                idArray[0] = maximum.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
