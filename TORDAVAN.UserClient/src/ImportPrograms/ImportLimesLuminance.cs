/*
 * Imports one luminance function line as a PointOnLicensePlate command. It selects the row of the
 * function's table whose ProgID and OrderNo match the program and the line, copies X1 and Y1 into
 * the Y and Z fields, and sets the result unit and limit expressions. It then stores the command
 * on the function line so that ImportLimesProgram can refer to it by name. The result always has
 * one element: the new id, or ObjectID.Null when no row matches.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesLuminance : ImportLimesFunction
    {
        public ImportLimesLuminance(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("X1", @"Y");
            fieldMap.Add("Y1", @"Z");
        }

        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;

            PointOnLicensePlate luminance = null;

            // The table name is the function line's name, for example "Luminance", and OrderNo is
            // the line's execution order number.
            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNo = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                luminance = m_Context.Repository.create<PointOnLicensePlate>(PointOnLicensePlate._ClassID, false);
                luminance.ACL = m_Context.ACL;

                string columnName;

                ComplexField cf;
                string fieldName;

                for (int i = 0; i < m_Context.Columns.Count; i++)
                {
                    columnName = m_Context.Columns[i];
                    if (fieldMap.TryGetValue(columnName, out fieldName))
                    {
                        if ((luminance as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                        {
                            cf._ImportMDB(cf._PropertyInfo.GetValue(luminance) as IPropertyBase, columnName, m_Context);
                        }
                    }
                }
                // Here the unit is set after the field import, so a unit column would not override
                // it.
                luminance.ResultUnit = getUnit();

                setMinExpression(functionline);
                setMaxExpression(functionline);

                // ImportLimesProgram later reads each line's Command to build MRmin and MRmax
                // limit expressions, so the command has to be registered here.
                functionline.setCommand(luminance);

                m_Context.AddToSummary(luminance.Class);
            }

            ObjectID[] idArray = new ObjectID[1];
            if (luminance != null)
            {
                idArray[0] = luminance.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
