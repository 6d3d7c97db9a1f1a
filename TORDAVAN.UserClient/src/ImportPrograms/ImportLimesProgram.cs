/*
 * Builds a Program from three tables. First it reads the Functions rows for the progID, in
 * ExeOrderNr order, into the context's FunctionList. Next it reads the Programs row to set the
 * unit, light function, ambit, flags and plain fields, and appends one "Zones" line per zone. Each
 * line is then passed to the importer registered for its name, and the ids it returns are appended
 * to the program's commands. Once every command exists, it writes limit expressions that name
 * other commands and builds each zone group's sum expressions, so that pass must run after all
 * lines are imported.
 */
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using System.Collections.Generic;
using System.Text;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesProgram : ImportLimes
    {
        /// <summary>
        /// One ProgramFlags instance is passed to every function importer; it is filled from the
        /// Programs row before any function runs.
        /// </summary>
        public class ProgramFlags
        {
            public bool UseSpecialFunctions;
            public bool DoReaim;
            public ProgramFlags()
            {
                UseSpecialFunctions = false;
                DoReaim = false;
            }
        }

        ProgramFlags m_Flags;

        /// <summary>
        /// Maps function names to importers. Names not in the dictionary are skipped without error.
        /// </summary>
        Dictionary<string, ImportLimesFunction> m_FunctionDict;

        public ImportLimesProgram(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("Version", @"Version");
            fieldMap.Add("Description", @"Description");
            fieldMap.Add("Date", @"CreationDate");
            fieldMap.Add("Comment", @"Comment");
            fieldMap.Add("DoReaim", @"Reaim");

            m_FunctionDict = new Dictionary<string, ImportLimesFunction>();

            // A single generic ImportLimesFunction instance is shared by all names that have no
            // dedicated importer.
            ImportLimesFunction function = new ImportLimesFunction(context);
            m_FunctionDict.Add(@"CHScan", function);
            m_FunctionDict.Add(@"Color", function);
            m_FunctionDict.Add(@"ECEZone315", function);
            m_FunctionDict.Add(@"Gradient", new ImportLimesGradient(context));
            m_FunctionDict.Add(@"Luminance", new ImportLimesLuminance(context));
            m_FunctionDict.Add(@"Maximum", new ImportLimesMaximum(context));
            m_FunctionDict.Add(@"Pause", function);
            m_FunctionDict.Add(@"Retro1000", function);
            m_FunctionDict.Add(@"Retro2000", function);
            m_FunctionDict.Add(@"ScanH", new ImportLimesScanH(context));
            m_FunctionDict.Add(@"ScanV", new ImportLimesScanV(context));
            m_FunctionDict.Add(@"ScanX", new ImportLimesScanX(context));
            m_FunctionDict.Add(@"ScanY", function);
            m_FunctionDict.Add(@"TextLine", function);
            m_FunctionDict.Add(@"Uniform", function);
            m_FunctionDict.Add(@"Zones", new ImportLimesZone(context));

            m_FunctionDict.Add(@"Point", new ImportLimesPoint(context));

            m_Flags = new ProgramFlags();
        }

        public override ObjectID[] Execute(string name, string progID)
        {
            Program program = null;

            // Ordering by ExeOrderNr makes FunctionList follow execution order; minindex and
            // maxindex are 1-based positions in this list.
            string sel = @"SELECT * FROM Functions where ProgID = " + progID + @" order by ExeOrderNr ASC";

            if (m_Context.Select(sel))
            {
                System.Console.WriteLine(@"Import Program : {0}/{1}", name, progID);

                // Walks the selected rows with Reset, RecordOK and NextRecord, turning each into a
                // FunctionLine of name and order number.
                m_Context.Reset();

                {
                    string functionType;
                    string exeOrderNumber;

                    bool cont = m_Context.RecordOK;
                    while (cont)
                    {
                        exeOrderNumber = m_Context.GetString(@"ExeOrderNr");
                        functionType = m_Context.GetString(@"FunctionName");
                        m_Context.FunctionList.Add(new ImportLimesContext.FunctionLine(functionType, exeOrderNumber));

                        cont = m_Context.NextRecord();
                    }
                }

                // Without function rows no Program is created and the result holds ObjectID.Null.
                if (0 < m_Context.FunctionList.Count)
                {
                    sel = @"SELECT * FROM Programs WHERE ProgID = " + progID;

                    if (m_Context.Select(sel))
                    {
                        // ProgramUnit is stored in the context before any function runs because
                        // zone groups take it as their result unit.
                        m_Context.ProgramUnit = getUnit(@"Cd");

                        program = m_Context.Repository.create<Program>(Program._ClassID, false);
                        program.ACL = m_Context.ACL;
                        program.LightFunction = LightFunction.getLightFunction(m_Context.GetString(@"TestProgGroup"));
                        program.Ambit = AmbitType.getAmbit(m_Context.GetString(@"TestProgLibrary"));

                        m_Flags.UseSpecialFunctions = m_Context.GetBoolean(@"UseSfm");
                        m_Flags.DoReaim = m_Context.GetBoolean(@"DoReaim");

                        string columnName;
                        ComplexField cf;
                        string fieldName;

                        bool useZones = m_Context.GetBoolean(@"UseZones");
                        int nZones = m_Context.GetInt(@"NZone");

                        // Zone lines are appended after the Functions rows, so they run last with
                        // order numbers 1 to NZone; NZone 3 adds lines "1", "2" and "3".
                        if (useZones && 0 < nZones)
                        {
                            for (int i = 0; i < nZones; i++)
                            {
                                m_Context.FunctionList.Add(new ImportLimesContext.FunctionLine(@"Zones", (i + 1).ToString()));
                            }
                        }

                        for (int i = 0; i < m_Context.Columns.Count; i++)
                        {
                            columnName = m_Context.Columns[i];
                            if (fieldMap.TryGetValue(columnName, out fieldName))
                            {
                                if ((program as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                                {
                                    cf._ImportMDB(cf._PropertyInfo.GetValue(program) as IPropertyBase, columnName, m_Context);
                                }
                            }
                        }
                        for (int i = 0; i < m_Context.FunctionList.Count; i++)
                        {
                            ImportLimesFunction function;
                            // TryGetValue leaves function null for an unknown name, and that line
                            // adds no command.
                            m_FunctionDict.TryGetValue(m_Context.FunctionList[i].Name, out function);
                            if (function != null)
                            {
                                ObjectID[] idList = function.Execute(progID, m_Context.FunctionList[i], m_Flags);
                                for (int j = 0; j < idList.Length; j++)
                                {
                                    // Null ids are skipped, so a line whose row is missing leaves
                                    // no gap in Commands.
                                    if (idList[j] != VELNENEX.Core.Standard.NullObjectID)
                                    {
                                        (program.Commands as IContainerBase).Append(VELNENEX.Core.Standard.ObjectClassID, idList[j]);
                                    }
                                }
                            }
                        }

                        StringBuilder sb = new StringBuilder();

                        ImportLimesContext.FunctionLine fl;
                        MeasureCommand mc;

                        for (int i = 0; i < m_Context.FunctionList.Count; i++)
                        {
                            fl = m_Context.FunctionList[i];
                            mc = fl.Command as MeasureCommand;
                            if (mc != null)
                            {
                                // Only a factor above 1e-6 sets a limit, so 0 or a negative factor
                                // leaves the lower limit unset. With minfactor 0.8 and minindex 2
                                // the expression is 0.8*MRmin("name"), where name is the command
                                // of the second line. Without an index it is the plain number,
                                // written with nfi_us so the decimal separator is a point.
                                if (0.000001f < fl.minfactor)
                                {
                                    sb.Length = 0;
                                    sb.Append(fl.minfactor.ToString(VELNENEX.Core.Types.Type.nfi_us));
                                    if (0 < fl.minindex)
                                    {
                                        sb.Append(@"*MRmin(""");
                                        // minindex is 1-based, hence the -1.
                                        sb.Append(m_Context.FunctionList[fl.minindex - 1].Command.Name);
                                        sb.Append(@""")");
                                    }
                                    mc.lowerLimitSpec.Expression = sb.ToString();
                                    mc.miniTest = true;
                                }
                                // Same as the lower limit, using maxfactor and maxindex to build
                                // an MRmax term for the upper limit.
                                if (0.000001f < fl.maxfactor)
                                {
                                    sb.Length = 0;
                                    sb.Append(fl.maxfactor.ToString(VELNENEX.Core.Types.Type.nfi_us));
                                    if (0 < fl.maxindex)
                                    {
                                        sb.Append(@"*MRmax(""");
                                        sb.Append(m_Context.FunctionList[fl.maxindex - 1].Command.Name);
                                        sb.Append(@""")");
                                    }
                                    mc.upperLimitSpec.Expression = sb.ToString();
                                    mc.maxiTest = true;
                                }
                            }
                        }

                        // For each zone group, joins the MRmax terms of every line attached to
                        // that zone with "+". Lines A and B in one zone give
                        // MRmax("A")+MRmax("B"), and a zone with no lines gets empty expressions.
                        if (null != m_Context.ZoneDict)
                        {
                            foreach (KeyValuePair<string, Command> kv in m_Context.ZoneDict)
                            {
                                Group g = kv.Value as Group;
                                if (null != g)
                                {
                                    sb.Length = 0;
                                    for (int i = 0; i < m_Context.FunctionList.Count; i++)
                                    {
                                        fl = m_Context.FunctionList[i];

                                        if (0 < fl.attachedZone.Length)
                                        {
                                            if (fl.attachedZone == kv.Key)
                                            {
                                                if (0 < sb.Length)
                                                {
                                                    sb.Append(@"+");
                                                }
                                                sb.Append(@"MRmax(""");
                                                sb.Append(fl.Command.Name);
                                                sb.Append(@""")");
                                            }
                                        }
                                    }
                                    g.maxGroupResult.Expression = sb.ToString();
                                    // The min expression reuses the finished max text, so the
                                    // replacement has to come after the max expression is
                                    // assigned.
                                    sb.Replace("MRmax(", "MRmin(");
                                    g.minGroupResult.Expression = sb.ToString();
                                }
                            }
                        }
                    }
                }
            }

            ObjectID[] idArray = new ObjectID[1];
            if (program != null)
            {
                idArray[0] = program.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
