/*
 * Base importer for one record type. It holds the shared context and a map from source column
 * names to target field names, which starts with Name to Name. It also offers a unit lookup from
 * an integer column.
 */
using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.Datatypes;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimes
    {
        protected ImportLimesContext m_Context;
        protected Dictionary<string, string> fieldMap;

        public ImportLimes(ImportLimesContext context)
        {
            m_Context = context;
            fieldMap = new Dictionary<string, string>();
            fieldMap.Add("Name", "Name");
        }

        public virtual VELNENEX.Core.ObjectID[] Execute(string name, string recid)
        {
            // Used when a subclass does not override Execute: it writes a console notice and
            // returns a single NullObjectID instead of throwing.
            Console.WriteLine("Execute not implemented");
            return new VELNENEX.Core.ObjectID[]{
                VELNENEX.Core.Standard.NullObjectID
            };
        }

        public virtual VELNENEX.Core.ObjectID getUnit()
        {
            return getUnit("Unit");
        }

        public virtual VELNENEX.Core.ObjectID getUnit(string fieldname)
        {
            VELNENEX.Core.ObjectID ret = VELNENEX.Core.ObjectID.Null;
            // A value of 1 gives UnitType.Cd; any other value gives UnitType.Lx.
            int LCDLunit = m_Context.GetInt(fieldname);
            if (LCDLunit == 1)
            { // LCDL not supported
                ret = UnitType.Cd;
            }
            else
            {
                ret = UnitType.Lx;
            }
            return ret;
        }
    }

}
