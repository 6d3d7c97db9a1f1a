/*
 * Imports one ScanV function line as a vertical Scan command. It mirrors ScanH with the axes
 * swapped: Y1, Y2 and Y3 give the from, to and step along the scan, and X1 gives the fixed
 * position At. MinValue and MaxValue give the limits. After setting Direction to Vertical and the
 * result unit, it records the line's limit expressions, zone and command for ImportLimesProgram.
 * The result always has one element: the new id, or ObjectID.Null when no row matches.
 */
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesScanV : ImportLimesFunction
    {
        public ImportLimesScanV(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("MinValue", @"lowerLimit");
            fieldMap.Add("MaxValue", @"upperLimit");
            // The Y columns carry the scanned range here, while in ScanH they carry the fixed
            // position.
            fieldMap.Add("Y1", @"From");
            fieldMap.Add("Y2", @"To");
            fieldMap.Add("Y3", @"Step");
            fieldMap.Add("X1", @"At");
        }

        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;

            Scan scan = null;

            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNo = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                scan = m_Context.Repository.create<Scan>(Scan._ClassID, false);
                scan.ACL = m_Context.ACL;

                scan.Direction = Direction.Vertical;
                scan.ResultUnit = getUnit();

                string columnName;

                ComplexField cf;
                string fieldName;

                for (int i = 0; i < m_Context.Columns.Count; i++)
                {
                    columnName = m_Context.Columns[i];
                    if (fieldMap.TryGetValue(columnName, out fieldName))
                    {
                        if ((scan as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                        {
                            cf._ImportMDB(cf._PropertyInfo.GetValue(scan) as IPropertyBase, columnName, m_Context);
                        }
                    }
                }

                setMinExpression(functionline);
                setMaxExpression(functionline);

                // An empty Zone value keeps this scan out of every zone sum.
                functionline.setAttachedZone(m_Context.GetString(@"Zone"));

                functionline.setCommand(scan);

                m_Context.AddToSummary(scan.Class);
            }

            ObjectID[] idArray = new ObjectID[1];
            if (scan != null)
            {
                idArray[0] = scan.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
