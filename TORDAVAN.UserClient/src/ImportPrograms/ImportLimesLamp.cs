/*
 * Reads one row of the Lamps table by its id and turns it into one bulb object per filament, each
 * holding a single working point. The filament count comes from the NLamps column. A column whose
 * last character is a filament digit belongs to that filament, and before lookup that digit is
 * replaced by '#', so "Voltage2" becomes "Voltage#". Each column is then checked against three
 * maps, one for bulb fields, one for etalon fields and one for working point fields, and every hit
 * is imported through that field's _ImportMDB. The result holds one bulb id per filament, or is
 * null when the lamp row is not found.
 */
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using System.Collections.Generic;
using System.Text;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesLamp : ImportLimes
    {
        /// <summary>
        /// Maps stripped column names to working point fields; SetVoltage# and SupplyVoltage both
        /// target the Voltage field, so one working point can receive values from both columns.
        /// </summary>
        Dictionary<string, string> WorkingPointFieldMap;
        /// <summary>
        /// Maps stripped column names to fields that exist only on an EtalonBulb; it is consulted
        /// only when the current filament's bulb was created as one.
        /// </summary>
        Dictionary<string, string> EtalonFieldMap;
        /// <summary>
        /// Holds the first character of each filament number from 1 to NLamps. It is rebuilt on
        /// every Execute call and is what separates per-filament columns from shared ones.
        /// </summary>
        List<char> filamentList;

        /// <summary>
        /// The inherited fieldMap receives the bulb columns, and keys ending in '#' stand for
        /// per-filament columns. Entries mapped to "obsolete" are imported only if the bulb type
        /// has a field with that name.
        /// </summary>
        public ImportLimesLamp(ImportLimesContext context) : base(context)
        {
            fieldMap.Add("Application", @"Application");
            fieldMap.Add("Ballast", @"Ballast");
            fieldMap.Add("BurninPeriod#", @"stabilizationTime");
            fieldMap.Add("BurninTolTime#", @"toleranceTime");
            fieldMap.Add("BurninTolerance#", @"tolerancePerc");
            fieldMap.Add("Comments", @"Comment");
            fieldMap.Add("CorrectFlux#", @"CorrectFlux");
            fieldMap.Add("Created", @"CreatinDate");
            fieldMap.Add("Current#", @"LastCurrent");
            fieldMap.Add("Dc", @"ChargeType");
            fieldMap.Add("Flux#", @"lastFlux");
            fieldMap.Add("Frequency", @"Frequency");
            fieldMap.Add("Group", @"BulbGroup");
            fieldMap.Add("LampID", @"obsolete");
            fieldMap.Add("LampName#", @"Name");
            fieldMap.Add("LampRefID", @"obsolete");
            fieldMap.Add("LastUpdated", @"ModificationDate");
            fieldMap.Add("LastUsed", @"LastUsed");
            fieldMap.Add("NLamps", @"obsolete");
            fieldMap.Add("PhotoFile", @"Image");
            fieldMap.Add("Power", @"LastPower");
            fieldMap.Add("PowerFactor", @"PowerFactor");
            fieldMap.Add("Ra", @"Ra");
            fieldMap.Add("Reading#", @"Reading");
            fieldMap.Add("Socket", @"Socket");
            fieldMap.Add("Tc", @"ColorT");
            fieldMap.Add("Temperature#", @"Temperature");
            fieldMap.Add("TotalPower", @"TotalPower");
            fieldMap.Add("User", @"Owner");
            fieldMap.Add("Voltage#", @"LastVoltage");
            fieldMap.Add("x#", @"ColorX");
            fieldMap.Add("y#", @"ColorY");

            WorkingPointFieldMap = new Dictionary<string, string>();
            WorkingPointFieldMap.Add("NominalFlux#", @"LuminousFlux");
            WorkingPointFieldMap.Add("SetCurrent#", @"Current");
            WorkingPointFieldMap.Add("SetVoltage#", @"Voltage");
            WorkingPointFieldMap.Add("SupplyVoltage", @"Voltage");
            WorkingPointFieldMap.Add("Watt#", @"Watt");

            EtalonFieldMap = new Dictionary<string, string>();
            EtalonFieldMap.Add("BurnTime#", @"burningTime");
            EtalonFieldMap.Add("Number#", @"Number");
            EtalonFieldMap.Add("LifeTime#", @"lifeTime");
            EtalonFieldMap.Add("LifeStatus", @"Expired");

            filamentList = new List<char>();
        }

        /// <summary>
        /// lampID goes into the query text unquoted, so it must already be a valid SQL literal.
        /// </summary>
        public override ObjectID[] Execute(string name, string lampID)
        {
            // Stays null when the select fails, so the caller gets null rather than an empty
            // array.
            ObjectID[] idArray = null;

            StandardBulb standardbulb;
            EtalonBulb etalonbulb;
            WorkingPoint wp;

            string sel = @"SELECT * FROM Lamps where LampID = " + lampID;

            if (m_Context.Select(sel))
            {
                System.Console.WriteLine(@"Import lamp : {0}/{1}", name, lampID);

                // When NLamps is 0 the array is empty and no bulb is created.
                int filanents = m_Context.GetInt(@"NLamps");

                idArray = new ObjectID[filanents];
                filamentList.Clear();
                // Only the first character of each number is kept; for NLamps 3 the list is '1',
                // '2', '3'.
                for (int i = 1; i <= filanents; i++)
                {
                    filamentList.Add(i.ToString()[0]);
                }

                for (int i = 1; i <= filanents; i++)
                {
                    string columnName;
                    string strippedColumnName;
                    string fieldName;

                    char fil = i.ToString()[0];

                    ComplexField cf;

                    // A filament becomes an etalon when its Number column is not empty, its
                    // BurnTime column is positive, or the shared LifeStatus column is positive,
                    // and the checks stop at the first hit. LifeStatus has no suffix, so a
                    // positive value there makes every filament of the lamp an etalon.
                    bool setEtalon = false;

                    if (!setEtalon)
                    {
                        if (!string.IsNullOrEmpty(m_Context.GetString(@"Number" + fil.ToString()))) setEtalon = true;
                    }
                    if (!setEtalon)
                    {
                        if (0 < m_Context.GetInt(@"BurnTime" + fil.ToString())) setEtalon = true;
                    }
                    if (!setEtalon)
                    {
                        if (0 < m_Context.GetInt(@"LifeStatus")) setEtalon = true;
                    }

                    if (setEtalon)
                    {
                        // The EtalonBulb also serves as the StandardBulb, so bulb fields and
                        // etalon fields are written to the same object.
                        etalonbulb = m_Context.Repository.create<EtalonBulb>(EtalonBulb._ClassID, false);
                        standardbulb = etalonbulb;
                    }
                    else
                    {
                        etalonbulb = null;
                        standardbulb = m_Context.Repository.create<StandardBulb>(StandardBulb._ClassID, false);
                    }

                    standardbulb.ACL = m_Context.ACL;

                    // Each filament gets its own working point, always named P1, which is appended
                    // to that bulb's workingPoints.
                    wp = m_Context.Repository.create<TORDAVAN.UserClient.Data.WorkingPoint>(TORDAVAN.UserClient.Data.WorkingPoint._ClassID, false);
                    wp.ACL = m_Context.ACL;
                    wp.Name = @"P1";

                    columnName = @"SetValue" + fil.ToString();

                    // A nonzero SetValue column selects current control, and 0 selects voltage
                    // control.
                    if (m_Context.GetInt(columnName) != 0)
                    {
                        wp.Control = SwitchCurrentVoltage.sllCurrent;
                    }
                    else
                    {
                        wp.Control = SwitchCurrentVoltage.sllVoltage;
                    }

                    (standardbulb.workingPoints as IContainerBase).Append(TORDAVAN.UserClient.Data.WorkingPoint._ClassID, wp.ObjectID);

                    columnName = @"Ramping" + fil.ToString();
                    int ramping = m_Context.GetInt(columnName);
                    // Ramping values 1, 2 and 3 map to slow, normal and fast; any other value,
                    // including 0, gives switch.
                    switch (ramping)
                    {
                        case 1:
                            standardbulb.Ramping = PowerRamping.rampSlow;
                            break;
                        case 2:
                            standardbulb.Ramping = PowerRamping.rampNormal;
                            break;
                        case 3:
                            standardbulb.Ramping = PowerRamping.rampFast;
                            break;
                        default:
                            standardbulb.Ramping = PowerRamping.rampSwitch;
                            break;
                    }

                    for (int j = 0; j < m_Context.Columns.Count; j++)
                    {
                        columnName = m_Context.Columns[j];
                        char lastChar = columnName[columnName.Length - 1];
                        // Skips columns suffixed for another filament. For filament 2, "Voltage1"
                        // ends in '1', which is in the list but is not '2', so it is skipped.
                        if (lastChar != fil && filamentList.Contains(lastChar))
                        {
                            continue;
                        }
                        if (filamentList.Contains(lastChar))
                        {
                            // Replace swaps every occurrence of the digit, so "Current2" becomes
                            // "Current#" and matches the map key.
                            strippedColumnName = columnName.Replace(lastChar, '#');
                        }
                        else
                        {
                            strippedColumnName = columnName;
                        }
                        // The original suffixed column name is passed to _ImportMDB, so the value
                        // is read from that filament's own column.
                        if (fieldMap.TryGetValue(strippedColumnName, out fieldName))
                        {
                            if ((standardbulb as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                            {
                                // Every filament's bulb receives all non-suffixed columns. For
                                // suffixed columns, only the entry whose suffix matches this filament
                                // is imported, and the whole row is scanned again for each
                                // filament.
                                cf._ImportMDB(cf._PropertyInfo.GetValue(standardbulb) as IPropertyBase, columnName, m_Context);
                            }
                        }
                        // The three map checks are independent, so one column can feed the bulb,
                        // the etalon part and the working point.
                        if (EtalonFieldMap.TryGetValue(strippedColumnName, out fieldName))
                        {
                            if (etalonbulb != null)
                            {
                                if ((etalonbulb as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                                {
                                    cf._ImportMDB(cf._PropertyInfo.GetValue(etalonbulb) as IPropertyBase, columnName, m_Context);
                                }
                            }
                        }
                        if (WorkingPointFieldMap.TryGetValue(strippedColumnName, out fieldName))
                        {
                            if ((wp as ComplexValue)._ComplexType._FieldNameTable.TryGetValue(fieldName, out cf))
                            {
                                cf._ImportMDB(cf._PropertyInfo.GetValue(wp) as IPropertyBase, columnName, m_Context);
                            }
                        }
                    }

                    m_Context.AddToSummary(standardbulb.Class);

                    // Filament is stored as "i/n", for example "2/3". The name gets " Fil 2"
                    // appended only when the lamp has more than one filament.
                    standardbulb.Filament = fil.ToString() + @"/" + filanents.ToString();
                    if (1 < filanents)
                    {
                        standardbulb.Name = standardbulb.Name + " Fil " + i.ToString();
                    }
                    // Raises lastUsed to ModificationDate when it is earlier, so after import
                    // lastUsed is never before the modification date.
                    if (System.DateTime.Compare(standardbulb.lastUsed, standardbulb.ModificationDate) < 0)
                    {
                        standardbulb.lastUsed = standardbulb.ModificationDate;
                    }

                    // Filaments are numbered from 1, so filament i goes to slot i-1.
                    idArray[i - 1] = standardbulb.ObjectID;
                }
            }

            return idArray;
        }
    }
}
