/*
 * Imports one gradient function line. It selects the line's record, creates a
 * GradientOnLicensePlate in the repository and fills it from the mapped columns and the limit
 * fields.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesGradient : ImportLimesFunction
    {
        public ImportLimesGradient(ImportLimesContext context) : base(context)
        {
        }
        /// <summary>
        /// basically create command for specified line and store command in function
        /// </summary>
        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;
            GradientOnLicensePlate newOne = null;
            // Selects the record of the table named by the function line whose ProgID and OrderNo
            // match; progID and Line are inserted into the text as given.
            string Select4OneLine = "SELECT * FROM " + functionline.Name + " WHERE ProgID = " + progID + " AND OrderNo = " + functionline.Line;
            if ( m_Context.Select(Select4OneLine) )
            {
                newOne = m_Context.Repository.create<GradientOnLicensePlate>(GradientOnLicensePlate._ClassID, false);

                newOne.ACL = m_Context.ACL;
                // update common data
                foreach (string key in m_Context.Columns)
                {
                    string typeName;
                    if (fieldMap.TryGetValue(key, out typeName))
                    {
                        if (newOne._ComplexType._FieldNameTable.TryGetValue(typeName, out ComplexField newField))
                        {
                            newField._ImportMDB(
                                newField._PropertyInfo.GetValue(newOne, null) as IPropertyBase,
                                key, m_Context);
                        }
                    }
                }
                // Reads the Unit column: 1 gives UnitType.Cd, and any other value gives
                // UnitType.Lx.
                newOne.ResultUnit = getUnit();
                setMinExpression(functionline);
                setMaxExpression(functionline);

                // The command is stored on the line and counted under its class in the context
                // summary.
                functionline.setCommand(newOne);
                m_Context.AddToSummary(newOne.Class);
            }

            // The array always has one element: the new ID, or ObjectID.Null when Select returned
            // false.
            ObjectID[] ret = new ObjectID[1];
            if (newOne != null)
            {
                ret[0] = newOne.ObjectID;
            }
            else
            {
                ret[0] = ObjectID.Null;
            }
            return ret;
        }
    }
}
