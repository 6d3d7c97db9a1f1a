/*
 * Creates a zone Group for one Zones line, whose order number ImportLimesProgram assigns from 1 to
 * NZone. It selects by OrderNr, unlike the OrderNo column the other function tables use. The name
 * comes from the Zone column and the unit from the ProgramUnit stored in the context. MaxZone and
 * MinZone values above 1e-6 become limit expressions. The group is registered with the context so
 * that ImportLimesProgram can later fill its sum expressions from the lines attached to the zone.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesZone : ImportLimesFunction
    {
        public ImportLimesZone(ImportLimesContext context) : base(context)
        {
        }

        public override ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;

            Group group = null;

            string sel = @"SELECT * FROM " + functionline.Name + @" WHERE ProgID = " + progID + @" AND OrderNr = " + functionline.Line;

            if (m_Context.Select(sel))
            {
                group = m_Context.Repository.create<Group>(Group._ClassID, false);
                // Without a group, nothing is registered and the result holds ObjectID.Null.
                if (null != group)
                {
                    group.ACL = m_Context.ACL;

                    group.Name = m_Context.GetString(@"Zone");
                    group.ResultUnit = m_Context.ProgramUnit;

                    float factor = m_Context.GetFloat(@"MaxZone");
                    // A value of 0 or a negative value leaves the limit unset. Otherwise it is
                    // written with nfi_us, so 1.5 becomes "1.5" whatever the current culture.
                    if (0.000001f < factor)
                    {
                        group.upperLimitSpec.Expression = factor.ToString(VELNENEX.Core.Types.Type.nfi_us);
                        group.maxiTest = true;
                    }

                    factor = m_Context.GetFloat(@"MinZone");
                    if (0.000001f < factor)
                    {
                        group.lowerLimitSpec.Expression = m_Context.GetFloat(@"MinZone").ToString(VELNENEX.Core.Types.Type.nfi_us);
                        group.miniTest = true;
                    }

                    // ImportLimesProgram walks the context's ZoneDict after all lines have run and
                    // matches its keys against each line's attached zone.
                    m_Context.AddZone(group);
                    m_Context.AddToSummary(group.Class);
                }
            }

            ObjectID[] idArray = new ObjectID[1];
            if (group != null)
            {
                idArray[0] = group.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
