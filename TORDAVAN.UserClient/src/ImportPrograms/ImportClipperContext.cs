/*
 * Holds shared state while importing programs from a set of DBF files. It keeps the function lines
 * of the current program, zone commands by name, a per-class count of created objects, and the
 * result and position units. getNames reads one label per database file. GetFunction classifies
 * the current record's coordinates as a point, a scan or an area. Reset clears lines and zones
 * between programs, but the summary counts keep accumulating; Repository, DBFiles and GetFloat
 * come from the ImportDBFContext base.
 */
using System.Collections.Generic;
using VELNENEX.Core;
using Tools.General.FastDBF;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.InputValidation;
using System;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportClipperContext : ImportDBFContext
    {
        private List<FunctionLine> m_FunctionList;
        private Dictionary<string, Command> m_ZoneDict;

        private Dictionary<ObjectID, int> m_Summary;

        private ObjectID m_ResultUnit;
        private ObjectID m_PositionUnit;

        public ObjectID ACL
        {
            get;
            private set;
        }

        public ObjectID ProgramUnit {
            get; set;
        }
        public List<FunctionLine> FunctionList { get { return m_FunctionList; } }

        public Dictionary<string, Command> ZoneDict { get { return m_ZoneDict; } }

        public Dictionary<ObjectID, int> Summary { get { return m_Summary; } }

        public ObjectID ResultUnit { get { return m_ResultUnit; } set { m_ResultUnit = value; } }

        public ObjectID PositionUnit { get { return m_PositionUnit; } set { m_PositionUnit = value; } }

        /// <summary>
        /// Units default to UnitType.Lx for results and UnitDegPerc.unitDeg for positions;
        /// ProgramUnit and the zone dictionary start unset.
        /// </summary>
        public ImportClipperContext(IRepository repository, ObjectID aclID, string[] databaseNames) :
            base(repository, databaseNames)
        {
            ACL = aclID;
            m_FunctionList = new List<FunctionLine>();
            m_Summary = new Dictionary<ObjectID, int>();
            m_ResultUnit = UnitType.Lx;
            m_PositionUnit = UnitDegPerc.unitDeg;
        }

        public string[] getNames()
        {
            // Holds one entry per DBF file, in DBFiles enumeration order. Each name is the last
            // column of that file's first record, or "<empty>" when record 0 comes back null.
            string[] names = new string[DBFiles.Count];
            int cnt = 0;
            foreach (DbfFile dbfile in DBFiles)
            {
                DbfRecord record = dbfile.Read(0); // read first record
                if (record != null)
                {
                    names[cnt] = record[dbfile.Header.ColumnCount - 1];
                }
                else
                {
                    names[cnt] = "<empty>";
                }
                cnt++;
            }


            return names;
        }
        /// <summary>
        /// Summary and the units are left untouched, so counts keep growing across programs.
        /// </summary>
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
            // TryGetValue leaves n at 0 for a new ID, so the first call stores 1 and a third call
            // for the same ID stores 3; removing and re-adding replaces the old count.
            int n = 0;
            if (m_Summary.TryGetValue(limesobject, out n))
            {
                m_Summary.Remove(limesobject);
            }
            n++;
            m_Summary.Add(limesobject, n);
        }

        public string GetFunctionName()
        {
            // This text is returned when the repository has no object for the class ID that
            // GetFunction picks.
            string functionname = "<unkown>";
            IObjectProperty r_Function = base.Repository.TryGetObject(GetFunction());
            if (r_Function != null)
            {
                functionname = r_Function.ObjectValue.Name;
            }
            return functionname;
        }
        public ObjectID GetFunction()
        {
            ObjectID functionID = ObjectID.Null;
            float x0 = GetFloat("X_0");
            float x1 = GetFloat("X1_0");
            float y0 = GetFloat("Y_0");
            float y1 = GetFloat("Y1_0");
            // Absolute spans make the result independent of direction; a span below 0.00999 counts
            // as no movement on that axis.
            float dx = (float)Math.Abs(x1 - x0);
            float dy = (float)Math.Abs(y1 - y0);

            // For example, X_0=10, X1_0=10, Y_0=5, Y1_0=30 gives dx=0 and dy=25: only one axis
            // moves, so the line is a Scan. Both spans under the threshold give a Point, and both
            // at or above it give an Area.
            if (dx < 0.00999 && dy < 0.00999)
            { // POINT
                functionID = Point._ClassID;
            }
            else if (dx < 0.00999 || dy < 0.00999)
            { // SCAN
                functionID = Scan._ClassID;
            }
            else
            {
                functionID = Area._ClassID; // AREA
            }

            return functionID;
        }

        /// <summary>
        /// Represents one program line being imported: its Name and Line, the Command created for
        /// it, the min and max factor/index pairs and an optional attached zone name. All numbers
        /// start at 0 and the zone starts empty.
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
            /// An empty name leaves the previously attached zone unchanged.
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
