/*
 * Holds shared state while importing programs from one MDB database. It keeps the function lines
 * of the current program, zones by name and a per-class count of created objects, plus the ACL
 * assigned to new commands and the program unit. Importers such as ImportLimesGradient read
 * records through this context's base and register each created command with AddToSummary. Reset
 * clears the lines and zones between programs, while the counts keep accumulating.
 */
using System.Collections.Generic;
using VELNENEX.Core;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.InputValidation;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesContext : ImportMDBContext
    {
        ObjectID m_ACL;
        ObjectID m_ProgramUnit;

        private List<FunctionLine> m_FunctionList;
        private Dictionary<string, Command> m_ZoneDict;

        private Dictionary<ObjectID, int> m_Summary;

        public ObjectID ACL
        {
            get { return m_ACL; }
        }

        public ObjectID ProgramUnit {
            get { return m_ProgramUnit; }
            set { m_ProgramUnit = value; }
        }
        public List<FunctionLine> FunctionList { get { return m_FunctionList; } }

        public Dictionary<string, Command> ZoneDict { get { return m_ZoneDict; } }

        public Dictionary<ObjectID, int> Summary { get { return m_Summary; } }

        /// <summary>
        /// ACL is fixed here and is read-only afterwards. ProgramUnit keeps its default until it is
        /// set, and ZoneDict stays null until the first AddZone.
        /// </summary>
        public ImportLimesContext(IRepository repository, ObjectID aclID, string databaseName) :
            base(repository, databaseName)
        {
            m_ACL = aclID;
            m_FunctionList = new List<FunctionLine>();
            m_Summary = new Dictionary<ObjectID, int>();
        }

        public void Reset()
        {
            m_FunctionList.Clear();
            if (m_ZoneDict != null)
            {
                m_ZoneDict.Clear();
            }
        }
        // zone-management
        public void AddZone(Command zonecommand)
        {
            if (zonecommand != null && 0 < zonecommand.Name.Length)
            {
                if (m_ZoneDict == null)
                {
                    m_ZoneDict = new Dictionary<string, Command>();
                }
                m_ZoneDict.Add(zonecommand.Name, zonecommand);
            }
        }

        public void AddToSummary(ObjectID limesobject)
        {
            // TryGetValue leaves n at 0 for a new ID, so the first call stores 1 and each later
            // call adds one.
            int n = 0;
            if (m_Summary.TryGetValue(limesobject, out n))
            {
                m_Summary.Remove(limesobject);
            }
            n++;
            m_Summary.Add(limesobject, n);
        }


        /// <summary>
        /// Represents one program line under import: the table Name and the Line value that
        /// ImportLimesGradient uses as OrderNo in its query, the created Command, and the min/max
        /// factor and index pairs. ImportLimesFunction stores index -1 in a pair when its factor is
        /// a plain limit value.
        /// </summary>
        public class FunctionLine
        {
            public string Name;
            public string Line;
            public Command Command;
            public float minfactor;
            public int minindex;
            public float maxfactor;
            public int maxindex;
            public string attachedZone;
            public FunctionLine(string name, string line)
            {
                Name = name;
                Line = line;
                Command = null;
                minfactor = 0;
                minindex = 0;
                maxfactor = 0;
                maxindex = 0;
                attachedZone = "";
            }
            public void setCommand(Command cmd)
            {
                Command = cmd;
            }
            public void setMinimum(float fmin, int imin)
            {
                minfactor = fmin;
                minindex = imin;
            }
            public void setMaximum(float fmax, int imax)
            {
                maxfactor = fmax;
                maxindex = imax;
            }
            /// <summary>
            /// Empty names are ignored, so any zone already attached is kept.
            /// </summary>
            public void setAttachedZone(string zonename)
            {
                if (0 < zonename.Length)
                {
                    attachedZone = zonename;
                }
            }
        }

    }
}
