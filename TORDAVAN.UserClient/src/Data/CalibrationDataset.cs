/*
 * Defines a persisted calibration record (operator, timestamp, type name, comment and a data blob)
 * and the static helpers that store and look up such records in a "Data/Hardware/Calibrations"
 * folder under the main user. Each lookup and save comes in two forms: one takes an Application
 * and resolves the main user through a configuration alias, falling back to the application's own
 * user; the other is handed the main-user dictionary directly. Saving always appends a new record,
 * and loading filters by type name and returns the one with the latest timestamp. The instance
 * side handles "Load" and "Save" actions, importing JSON or CNF files into this object and
 * exporting its blob to a JSON file.
 */
using log4net;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.L2I.Calibrations;
using Microsoft.Win32;
using TORDAVAN.General;
using VELNENEX.Core;
using VELNENEX.Core.Definitions;
using VELNENEX.Core.Definitions.Attributes;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Forms.Actions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Object = VELNENEX.Core.Object;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Framework-registered persistent class; the Version in the Class attribute and the class ID
    /// below identify it to the repository, so neither should change while stored records exist.
    /// </summary>
    [Definition]
    [Class(DefaultName="CalibrationDataset", Version=5)]
    public class CalibrationDataset : Object, ICommonActionDialog
    {
        /// <summary>
        /// Holds the same GUID text as _ClassID; both must stay identical.
        /// </summary>
        public const string _ClassIDString = "17bcc259-45d6-44e3-af31-cf4475dd3253";
        /// <summary>
        /// Logger named after this type, shared by every static and instance member.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("17bcc259-45d6-44e3-af31-cf4475dd3253");

        /// <summary>
        /// Path segments of the parent folder that must already exist before the calibrations
        /// folder may be created under it.
        /// </summary>
        public static string[] hardwarefolderdefinition = new string[] { "Data", "Hardware" };
        /// <summary>
        /// Path segments of the folder that holds every saved record; the byte-array save overloads
        /// spell the same segments out as literals.
        /// </summary>
        public static string[] calibrationsfolderdefinition = new string[] { "Data", "Hardware", "Calibrations" };

        /// <summary>
        /// datafield definitions
        /// </summary>
        [ClassElement(FieldID = "5c4af88b-146e-43aa-91ab-706b918b0905")]
        public new virtual IValueProperty<string> _prop_Operator
        {
            get
            {
                // The backing property is created on first access, so reading Operator on a fresh
                // object still yields a usable property rather than a null reference.
                if (this._m_prop_Operator == null)
                {
                    // Binds the property to this object's storage using the field GUID, which must
                    // match the FieldID string in the ClassElement attribute above.
                    base._CreateProperty<IValueProperty<string>>(CalibrationDataset._fieldID_Operator, ref this._m_prop_Operator);
                }
                return this._m_prop_Operator;
            }
            // Replaces the backing property object itself; the next get returns it unchanged
            // instead of creating one.
            set
            {
                this._m_prop_Operator = value;
            }
        }

        /// <summary>
        /// Hides a base member of the same name; Operator is read and written through the lazily
        /// created value property.
        /// </summary>
        public  new string Operator
        {
            get
            {
                return this._prop_Operator.Value;
            }
            set
            {
                this._prop_Operator.Value = value;
            }
        }

        /// <summary>
        /// Must equal the attribute's FieldID string; a mismatch would bind the property to a
        /// different stored field.
        /// </summary>
        public static readonly Guid _fieldID_Operator = new Guid("5c4af88b-146e-43aa-91ab-706b918b0905");
        private IValueProperty<string> _m_prop_Operator;


        /// <summary>
        /// Same lazy-create pattern as Operator; the loaders sort records by this value to pick the
        /// newest one.
        /// </summary>
        [ClassElement(FieldID = "cba12504-2fdf-4b8b-bacb-d601860477bf")]
        public virtual IValueProperty<DateTime> _prop_CalibrationTimeStamp
        {
            get
            {
                if (this._m_prop_CalibrationTimeStamp == null)
                {
                    base._CreateProperty<IValueProperty<DateTime>>(CalibrationDataset._fieldID_CalibrationTimeStamp, ref this._m_prop_CalibrationTimeStamp);
                }
                return this._m_prop_CalibrationTimeStamp;
            }
            set
            {
                this._m_prop_CalibrationTimeStamp = value;
            }
        }

        /// <summary>
        /// Set from the source file's last write time when a record is saved or imported from a
        /// file.
        /// </summary>
        public DateTime CalibrationTimeStamp
        {
            get
            {
                return this._prop_CalibrationTimeStamp.Value;
            }
            set
            {
                this._prop_CalibrationTimeStamp.Value = value;
            }
        }

        public static readonly Guid _fieldID_CalibrationTimeStamp = new Guid("cba12504-2fdf-4b8b-bacb-d601860477bf");
        private IValueProperty<DateTime> _m_prop_CalibrationTimeStamp;


        /// <summary>
        /// Lazily created holder for the raw calibration payload, stored with the "JSON" format
        /// label by every helper here.
        /// </summary>
        [ClassElement(FieldID = "a41cdb3a-7512-4d47-9ea8-059e8d944eb5")]
        public virtual IValueProperty<BlobData> _prop_CalibrationData
        {
            get
            {
                if (this._m_prop_CalibrationData == null)
                {
                    base._CreateProperty<IValueProperty<BlobData>>(CalibrationDataset._fieldID_CalibrationData, ref this._m_prop_CalibrationData);
                }
                return this._m_prop_CalibrationData;
            }
            set
            {
                this._m_prop_CalibrationData = value;
            }
        }

        /// <summary>
        /// Exported as raw bytes for photometry records and as UTF-8 text for every other type.
        /// </summary>
        public BlobData CalibrationData
        {
            get
            {
                return this._prop_CalibrationData.Value;
            }
            set
            {
                this._prop_CalibrationData.Value = value;
            }
        }

        public static readonly Guid _fieldID_CalibrationData = new Guid("a41cdb3a-7512-4d47-9ea8-059e8d944eb5");
        private IValueProperty<BlobData> _m_prop_CalibrationData;


        /// <summary>
        /// Lazily created holder for the type name that all lookups compare against.
        /// </summary>
        [ClassElement(FieldID = "843b8d0d-af8a-40fd-800f-1f580f27a44c")]
        public virtual IValueProperty<string> _prop_TypeString
        {
            get
            {
                if (this._m_prop_TypeString == null)
                {
                    base._CreateProperty<IValueProperty<string>>(CalibrationDataset._fieldID_TypeString, ref this._m_prop_TypeString);
                }
                return this._m_prop_TypeString;
            }
            set
            {
                this._m_prop_TypeString = value;
            }
        }

        /// <summary>
        /// Holds a CLR type's short Name, for example "HeadlampCalibrationResult"; lookups compare
        /// it case-insensitively with the requested type's Name.
        /// </summary>
        public string TypeString
        {
            get
            {
                return this._prop_TypeString.Value;
            }
            set
            {
                this._prop_TypeString.Value = value;
            }
        }

        public static readonly Guid _fieldID_TypeString = new Guid("843b8d0d-af8a-40fd-800f-1f580f27a44c");
        private IValueProperty<string> _m_prop_TypeString;


        /// <summary>
        /// Lazily created holder for a free-text note; no helper here sets it.
        /// </summary>
        [ClassElement(FieldID = "6762b1f4-1baf-4b47-ace9-e933ce89e207")]
        public virtual IValueProperty<string> _prop_Comment
        {
            get
            {
                if (this._m_prop_Comment == null)
                {
                    base._CreateProperty<IValueProperty<string>>(CalibrationDataset._fieldID_Comment, ref this._m_prop_Comment);
                }
                return this._m_prop_Comment;
            }
            set
            {
                this._m_prop_Comment = value;
            }
        }

        /// <summary>
        /// Free-text note, persisted like the other fields but not written by any save or import
        /// path.
        /// </summary>
        public string Comment
        {
            get
            {
                return this._prop_Comment.Value;
            }
            set
            {
                this._prop_Comment.Value = value;
            }
        }

        public static readonly Guid _fieldID_Comment = new Guid("6762b1f4-1baf-4b47-ace9-e933ce89e207");
        private IValueProperty<string> _m_prop_Comment;


        /// <summary>
        ///  constructor (only used by framework)
        /// </summary>
        /// <param name="parent"></param>
        public CalibrationDataset(IComplexProperty parent) : base(parent)
        {

        }

        /// <summary>
        /// Returns the records whose TypeString matches datatype.Name, oldest first, or null when
        /// the folder could not be read or holds nothing.
        /// </summary>
        public static List<CalibrationDataset> GetAllTypeCalibrationDatasets(Application application, Type datatype)
        {
            List<CalibrationDataset> datasetlist = GetAllCalibrationDatasets(application);
            // A null list (folder missing or an exception) and an empty list both end up as a null
            // result here.
            if (datasetlist != null && datasetlist.Count > 0)
            {
                // Comparison lower-cases both sides, so "WallGeometryCalibrationResult" matches
                // "wallgeometrycalibrationresult"; OrderBy is stable, so records with equal
                // timestamps keep folder order.
                List<CalibrationDataset> validdatasets = datasetlist.Where(c => c.TypeString.ToLower() == datatype.Name.ToLower()).Select(c => c).OrderBy(c => c.CalibrationTimeStamp).ToList();

                return validdatasets;
            }
            // Callers must handle null as well as an empty filtered list, which is returned when
            // records exist but none match.
            return null;
        }

        /// <summary>
        /// Resolves the main user, finds or creates the calibrations folder, then resolves each
        /// listed ObjectID into a record through the application's repository.
        /// </summary>
        public static List<CalibrationDataset> GetAllCalibrationDatasets(Application application)
        {
            List<CalibrationDataset> datasetlist = new List<CalibrationDataset>();
            try
            {
                // A configuration entry under the main-user alias redirects all calibration
                // storage to that user; without it the application's current user is used.
                Dictionary mainUser = application._User.GetConfiguration<Dictionary>(Settings.MainUserAliasName);
                if (mainUser == null)
                    mainUser = application._User;

                Log.Debug($"Trying to load calibrations from Database");
                // Looks up the nested folder by its segment path; null means any segment is
                // missing.
                var calibrationfolder = mainUser._Find<Dictionary>(calibrationsfolderdefinition);
                if (calibrationfolder == null)
                {
                    Log.Debug($"Calibrations folder not found for user {mainUser}. Trying to create it");
                    var hardwarefolder = mainUser._Find<Dictionary>(hardwarefolderdefinition);
                    if (hardwarefolder != null)
                    {
                        // Creates the calibrations folder only when the hardware folder exists, so
                        // a user without hardware data never gets a partial folder tree.
                        calibrationfolder = mainUser.CreateAt<Dictionary>(calibrationsfolderdefinition);
                        // Synchronises right after creating the folder so the new folder is stored
                        // before any records are added.
                        calibrationfolder._Repository._Synchronize();
                        Log.Debug($"Calibrations folder created for user {mainUser}");
                    }
                    else
                    {
                        Log.Warn($"Hardware folder also not found for user {mainUser}. Skipping saving CalibrationDataset");
                        // Null signals that no folder exists, which differs from an empty list
                        // meaning a folder with no records.
                        return null;
                    }
                }

                // Each entry in the folder is an ObjectID; the record itself is resolved
                // separately.
                foreach (ObjectID objid in calibrationfolder.Objects)
                {
                    // Entries for which TryGet yields null are skipped, so the list may be shorter
                    // than the folder.
                    CalibrationDataset obj = application._Repository.TryGet<CalibrationDataset>(objid);
                    if (obj != null)
                        datasetlist.Add(obj);
                }
                Log.Debug($"{datasetlist.Count} calibrations found in Database");
                
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null result, so callers never see the
                // exception.
                Log.Error(ex.Message, ex);
                datasetlist = null;
            }
            return datasetlist;
        }

        /// <summary>
        /// Same as the Application overload, but the caller supplies the main user and records are
        /// resolved through that user's base repository.
        /// </summary>
        public static List<CalibrationDataset> GetAllCalibrationDatasets(Dictionary mainUser)
        {
            List<CalibrationDataset> datasetlist = new List<CalibrationDataset>();
            try
            {
                Log.Debug($"Trying to load calibrations from Database");
                var calibrationfolder = mainUser._Find<Dictionary>(calibrationsfolderdefinition);
                if (calibrationfolder == null)
                {
                    Log.Debug($"Calibrations folder not found for user {mainUser}. Trying to create it");
                    var hardwarefolder = mainUser._Find<Dictionary>(hardwarefolderdefinition);
                    if (hardwarefolder != null)
                    {
                        calibrationfolder = mainUser.CreateAt<Dictionary>(calibrationsfolderdefinition);
                        calibrationfolder._Repository._Synchronize();
                        Log.Debug($"Calibrations folder created for user {mainUser}");
                    }
                    else
                    {
                        Log.Warn($"Hardware folder also not found for user {mainUser}. Skipping saving CalibrationDataset");
                        return null;
                    }
                }

                foreach (ObjectID objid in calibrationfolder.Objects)
                {
                    // Resolves through the main user's base repository rather than the application
                    // repository used by the other overload.
                    CalibrationDataset obj = mainUser._Repository.BaseRepository.TryGet<CalibrationDataset>(objid);
                    if (obj != null)
                        datasetlist.Add(obj);
                }
                Log.Debug($"{datasetlist.Count} calibrations found in Database");
                
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                datasetlist = null;
            }
            return datasetlist;
        }

        /// <summary>
        /// Returns the newest matching record's payload decoded as UTF-8 text, or an empty string
        /// when nothing matches or anything fails.
        /// </summary>
        public static string LoadCalibrationString(Application application, Type datatype)
        {
            string jsonstring = "";
            try
            {
                List<CalibrationDataset> datasetlist = GetAllCalibrationDatasets(application);
                if (datasetlist != null && datasetlist.Count > 0)
                {
                    string typestring = datatype.Name;
                    // Same case-insensitive filter and ascending sort as
                    // GetAllTypeCalibrationDatasets; Last() then picks the newest, e.g. records at
                    // 09:00 and 14:00 yield the 14:00 one.
                    List<CalibrationDataset> validdatasets = datasetlist.Where(c => c.TypeString.ToLower() == typestring.ToLower()).Select(c => c).OrderBy(c => c.CalibrationTimeStamp).ToList();
                    if (validdatasets != null && validdatasets.Count > 0)
                    {
                        Log.Info($"Found calibration {datatype.Name} from {validdatasets.Last().CalibrationTimeStamp.ToShortDateString()} {validdatasets.Last().CalibrationTimeStamp.ToShortTimeString()}");
                        // StringFromBlob returns "" for an empty blob, so a found record can still
                        // give an empty result.
                        jsonstring = StringFromBlob(validdatasets.Last().CalibrationData);
                    }
                    else
                    {
                        Log.Info($"No calibration found matching type: {datatype.Name}");
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return jsonstring;
        }

        /// <summary>
        /// Dictionary-based twin of the Application overload; it differs only in how the record
        /// list is obtained.
        /// </summary>
        public static string LoadCalibrationString(Dictionary mainUser, Type datatype)
        {
            string jsonstring = "";
            try
            {
                List<CalibrationDataset> datasetlist = GetAllCalibrationDatasets(mainUser);
                if (datasetlist != null && datasetlist.Count > 0)
                {
                    string typestring = datatype.Name;
                    List<CalibrationDataset> validdatasets = datasetlist.Where(c => c.TypeString.ToLower() == typestring.ToLower()).Select(c => c).OrderBy(c => c.CalibrationTimeStamp).ToList();
                    if (validdatasets != null && validdatasets.Count > 0)
                    {
                        Log.Info($"Found calibration {datatype.Name} from {validdatasets.Last().CalibrationTimeStamp.ToShortDateString()} {validdatasets.Last().CalibrationTimeStamp.ToShortTimeString()}");
                        jsonstring = StringFromBlob(validdatasets.Last().CalibrationData);
                    }
                    else
                    {
                        Log.Info($"No calibration found matching type: {datatype.Name}");
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return jsonstring;
        }

        /// <summary>
        /// Returns the newest matching record's raw payload bytes, or null when nothing matches or
        /// an exception occurs.
        /// </summary>
        public static byte[] LoadCalibrationBytes(Application application, Type datatype)
        {
            byte[] res = null;
            Log.Info($"Trying to load calibration {datatype.Name} from Database");
            try
            {
                List<CalibrationDataset> datasetlist = GetAllCalibrationDatasets(application);
                if (datasetlist != null && datasetlist.Count > 0)
                {
                    string typestring = datatype.Name;
                    List<CalibrationDataset> validdatasets = datasetlist.Where(c => c.TypeString.ToLower() == typestring.ToLower()).Select(c => c).OrderBy(c => c.CalibrationTimeStamp).ToList();
                    if (validdatasets != null && validdatasets.Count > 0)
                    {
                        Log.Info($"Found calibration {datatype.Name} from {validdatasets.Last().CalibrationTimeStamp.ToShortDateString()} {validdatasets.Last().CalibrationTimeStamp.ToShortTimeString()}");
                        // The bytes come straight from the blob with no decoding, so binary
                        // payloads survive unchanged.
                        res = ByteArrayFromBlob(validdatasets.Last().CalibrationData);
                    }
                    else
                    {
                        Log.Info($"No calibration found matching type: {datatype.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return res;
        }

        /// <summary>
        /// Dictionary-based twin of the Application byte loader, reading the list through the
        /// supplied main user.
        /// </summary>
        public static byte[] LoadCalibrationBytes(Dictionary mainUser, Type datatype)
        {
            byte[] res = null;
            Log.Info($"Trying to load calibration {datatype.Name} from Database");
            try
            {
                List<CalibrationDataset> datasetlist = GetAllCalibrationDatasets(mainUser);
                if (datasetlist != null && datasetlist.Count > 0)
                {
                    string typestring = datatype.Name;
                    List<CalibrationDataset> validdatasets = datasetlist.Where(c => c.TypeString.ToLower() == typestring.ToLower()).Select(c => c).OrderBy(c => c.CalibrationTimeStamp).ToList();
                    if (validdatasets != null && validdatasets.Count > 0)
                    {
                        Log.Info($"Found calibration {datatype.Name} from {validdatasets.Last().CalibrationTimeStamp.ToShortDateString()} {validdatasets.Last().CalibrationTimeStamp.ToShortTimeString()}");
                        res = ByteArrayFromBlob(validdatasets.Last().CalibrationData);
                    }
                    else
                    {
                        Log.Info($"No calibration found matching type: {datatype.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return res;
        }

        /// <summary>
        /// Derives the record name and timestamp from a file path, e.g. "C:\cal\left.json" gives
        /// the name "left", then stores the given bytes.
        /// </summary>
        public static void SaveCalibration(Application _Application, string calibrationfile, byte[] calibrationfilecontent, Type datatype)
        {
            string name = Path.GetFileNameWithoutExtension(calibrationfile);
            // Path and FileInfo calls here run outside the callee's try block, so their exceptions
            // reach the caller.
            DateTime timestamp = (new FileInfo(calibrationfile)).LastWriteTime;
            SaveCalibration(_Application, name, timestamp, calibrationfilecontent, datatype);
        }

        /// <summary>
        /// Dictionary-based twin of the previous overload; the file itself is not read, only its
        /// name and last write time.
        /// </summary>
        public static void SaveCalibration(Dictionary mainUser, string calibrationfile, byte[] calibrationfilecontent, Type datatype)
        {
            string name = Path.GetFileNameWithoutExtension(calibrationfile);
            DateTime timestamp = (new FileInfo(calibrationfile)).LastWriteTime;
            SaveCalibration(mainUser, name, timestamp, calibrationfilecontent, datatype);
        }

        /// <summary>
        /// Appends a new byte-array record to the main user's calibrations folder; earlier records
        /// of the same type stay, and the loaders pick the newest by timestamp.
        /// </summary>
        public static void SaveCalibration(Application _Application, string name, DateTime timestamp, byte[] jsonbytes, Type datatype)
        {
            try
            {
                // Same main-user resolution as GetAllCalibrationDatasets, so saves and loads use
                // the same folder.
                Dictionary mainUser = _Application._User.GetConfiguration<Dictionary>(Settings.MainUserAliasName);
                if (mainUser == null)
                    mainUser = _Application._User;

                // Literal segments equal to calibrationsfolderdefinition.
                var calibrationfolder = mainUser._Find<Dictionary>("Data", "Hardware", "Calibrations");
                if (calibrationfolder == null)
                {
                    Log.Debug($"Calibrations folder not found for user {mainUser}. Trying to create it");
                    var hardwarefolder = mainUser._Find<Dictionary>("Data", "Hardware");
                    if (hardwarefolder != null)
                    {
                        //save the new calibration to calibrationfolder (hardware/calibrations)
                        calibrationfolder = mainUser.CreateAt<Dictionary>("Data", "Hardware", "Calibrations");
                        // Stores the new folder first, then the record is added and synchronised
                        // again below.
                        calibrationfolder._Repository._Synchronize();
                    }
                    else
                    {
                        Log.Warn($"Hardware folder also not found for user {mainUser}. Skipping saving CalibrationDataset");
                        return;
                    }
                }

                // Bytes are wrapped with the "JSON" format label whatever their actual content.
                var calibrationdata = BlobFromByteArray(jsonbytes);

                // The record is created in the main user's base repository, which the
                // Dictionary-based loader resolves from.
                var calibrationdata_dataset = mainUser._Repository.BaseRepository.Create<CalibrationDataset>();
                calibrationdata_dataset.Name = name;
                calibrationdata_dataset.TypeString = datatype.Name.ToString();
                calibrationdata_dataset.Operator = mainUser.Name;
                calibrationdata_dataset.CalibrationTimeStamp = timestamp;
                calibrationdata_dataset.CalibrationData = calibrationdata;
                // Appending the ID to the folder is what makes the record visible to
                // GetAllCalibrationDatasets.
                calibrationfolder.Objects.Append(calibrationdata_dataset);

                //save changes to disk
                calibrationfolder._Repository._Synchronize();

                Log.Info($"Calibration (type={datatype.Name}) saved to calibrationfolder");

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Same steps as the Application byte-array save, with the main user passed in instead of
        /// resolved.
        /// </summary>
        public static void SaveCalibration(Dictionary mainUser, string name, DateTime timestamp, byte[] jsonbytes, Type datatype)
        {
            try
            {
                var calibrationfolder = mainUser._Find<Dictionary>("Data", "Hardware", "Calibrations");
                if (calibrationfolder == null)
                {
                    Log.Debug($"Calibrations folder not found for user {mainUser}. Trying to create it");
                    var hardwarefolder = mainUser._Find<Dictionary>("Data", "Hardware");
                    if (hardwarefolder != null)
                    {
                        //save the new calibration to calibrationfolder (hardware/calibrations)
                        calibrationfolder = mainUser.CreateAt<Dictionary>("Data", "Hardware", "Calibrations");
                        calibrationfolder._Repository._Synchronize();
                    }
                    else
                    {
                        Log.Warn($"Hardware folder also not found for user {mainUser}. Skipping saving CalibrationDataset");
                        return;
                    }
                }

                var calibrationdata = BlobFromByteArray(jsonbytes);

                var calibrationdata_dataset = mainUser._Repository.BaseRepository.Create<CalibrationDataset>();
                calibrationdata_dataset.Name = name;
                calibrationdata_dataset.TypeString = datatype.Name.ToString();
                calibrationdata_dataset.Operator = mainUser.Name;
                calibrationdata_dataset.CalibrationTimeStamp = timestamp;
                calibrationdata_dataset.CalibrationData = calibrationdata;
                calibrationfolder.Objects.Append(calibrationdata_dataset);

                //save changes to disk
                calibrationfolder._Repository._Synchronize();

                Log.Info($"Calibration (type={datatype.Name}) saved to calibrationfolder");

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// String-content counterpart of the file-path overload; name and timestamp are derived the
        /// same way.
        /// </summary>
        public static void SaveCalibration(Application _Application, string calibrationfile, string calibrationfilecontent, Type datatype)
        {
            string name = Path.GetFileNameWithoutExtension(calibrationfile);
            DateTime timestamp = (new FileInfo(calibrationfile)).LastWriteTime;
            SaveCalibration(_Application, name, timestamp, calibrationfilecontent, datatype);
        }

        public static void SaveCalibration(Dictionary mainUser, string calibrationfile, string calibrationfilecontent, Type datatype)
        {
            string name = Path.GetFileNameWithoutExtension(calibrationfile);
            DateTime timestamp = (new FileInfo(calibrationfile)).LastWriteTime;
            SaveCalibration(mainUser, name, timestamp, calibrationfilecontent, datatype);
        }

        /// <summary>
        /// Resolves the main user and hands off to the Dictionary string overload, so both string
        /// paths share one implementation.
        /// </summary>
        public static void SaveCalibration(Application _Application, string name, DateTime timestamp, string jsonstring, Type datatype)
        {
            try
            {
                Dictionary mainUser = _Application._User.GetConfiguration<Dictionary>(Settings.MainUserAliasName);
                if (mainUser == null)
                    mainUser = _Application._User;

                // The callee has its own try block, so this outer catch only sees failures from
                // resolving the main user.
                SaveCalibration(mainUser, name, timestamp, jsonstring, datatype);

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves a calibration in the Hardware/Calibrations folder
        /// </summary>
        /// <param name="mainUser">Expects a main user folder</param>
        /// <param name="name">Name of the dataset</param>
        /// <param name="timestamp">Timestamp of file save op</param>
        /// <param name="jsonstring">file save data</param>
        /// <param name="datatype">datatype is used for later access to the provided data blob</param>
        public static void SaveCalibration(Dictionary mainUser, string name, DateTime timestamp, string jsonstring, Type datatype)
        {
            try
            {
                var calibrationfolder = mainUser._Find<Dictionary>(calibrationsfolderdefinition);
                if (calibrationfolder == null)
                {
                    Log.Debug($"Calibrations folder not found for user {mainUser}. Trying to create it");
                    var hardwarefolder = mainUser._Find<Dictionary>(hardwarefolderdefinition);
                    if (hardwarefolder != null)
                    {
                        //save the new calibration to calibrationfolder (hardware/calibrations)
                        calibrationfolder = mainUser.CreateAt<Dictionary>(calibrationsfolderdefinition);
                        calibrationfolder._Repository._Synchronize();
                    }
                    else
                    {
                        Log.Warn($"Hardware folder also not found for user {mainUser}. Skipping saving CalibrationDataset");
                        return;
                    }
                }

                // Encodes the text as UTF-8 under the "JSON" format label; StringFromBlob reverses
                // this.
                var calibrationdata = BlobFromString(jsonstring, "JSON");

                // Unlike the byte-array overloads, a null result from Create is checked and only
                // logged.
                var calibrationdataset = mainUser._Repository.BaseRepository.Create<CalibrationDataset>();
                if (calibrationdataset != null)
                {
                    calibrationdataset.Name = name;
                    calibrationdataset.TypeString = datatype.Name.ToString();
                    calibrationdataset.Operator = mainUser.Name;
                    calibrationdataset.CalibrationTimeStamp = timestamp;
                    calibrationdataset.CalibrationData = calibrationdata;
                    calibrationfolder.Objects.Append(calibrationdataset);

                    //save changes to disk
                    calibrationfolder._Repository._Synchronize();

                    Log.Info($"Calibration (type={datatype.Name}) saved to calibrationfolder");
                }
                else
                {
                    Log.Warn("CalibrationDataset could not be created!");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Wraps UTF-8 bytes of the text in a blob with the given format label; on failure, such as
        /// a null string, it logs and returns a default-constructed blob.
        /// </summary>
        public static BlobData BlobFromString(string jsonstring, string formatstring)
        {
            BlobData result = new BlobData();
            try
            {
                // Example: "{}" becomes the two bytes 0x7B 0x7D.
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonstring);
                result = new BlobData(formatstring, byteArray);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Wraps the bytes under the fixed "JSON" label; any constructor exception is logged and a
        /// default blob is returned.
        /// </summary>
        public static BlobData BlobFromByteArray(byte[] byteArray)
        {
            BlobData result = new BlobData();
            try
            {
                result = new BlobData("JSON", byteArray);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Decodes a blob's bytes as UTF-8, returning "" for an empty blob or when decoding throws.
        /// </summary>
        public static string StringFromBlob(BlobData blobData)
        {
            // Checked first so an empty blob yields "" without attempting to decode.
            if (blobData.IsEmpty)
                return "";

            string jsonstring = "";
            try
            {
                // Example: bytes 0x7B 0x7D decode to "{}"; an empty result is still returned after
                // the warning.
                string res = Encoding.UTF8.GetString(blobData.Data);
                if (string.IsNullOrEmpty(res))
                    Log.Warn($"string was empty");
                jsonstring = res;
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return jsonstring;
        }

        /// <summary>
        /// Returns the blob's Data property directly, with no empty check or error handling, unlike
        /// StringFromBlob.
        /// </summary>
        public static byte[] ByteArrayFromBlob(BlobData blobData)
        {
            byte[] bytes = blobData.Data;
            return bytes;
        }


        /// <summary>
        /// Handles the dialog action messages; only the exact strings "Load" and "Save" do
        /// anything, and the result is true only when a file was imported or written.
        /// </summary>
        public bool PerformAction(string message)
        {
            bool res = false;
            // Load imports into this object's fields only; nothing in this path synchronises the
            // repository.
            if (message == "Load")
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "JSON file|*.json|all files|*.*";
                // ShowDialog returns a nullable bool, so both false and null count as cancel.
                if (openFileDialog.ShowDialog() == true)
                {
                    
                    res = LoadCalibrationResultFromFile(openFileDialog.FileName);
                }
                else
                {
                    Log.Info("OpenFileDialog canceled");
                }
            }
            else if (message == "Save")
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "JSON file|*.json|all files|*.*";
                if (saveFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        // Extension is compared without lower-casing here, so a file named
                        // "x.JSON" matches no case and nothing is written, leaving the result
                        // false.
                        string extension = (new FileInfo(saveFileDialog.FileName)).Extension;
                        switch (extension)
                        {
                            case ".json":
                                // Photometry records are written byte for byte; every other type
                                // is decoded to text and rewritten.
                                if (TypeString == typeof(PhotometryCalibrationResult).Name)
                                {
                                    byte[] bytes = ByteArrayFromBlob(CalibrationData);
                                    // FileMode.Create overwrites an existing file;
                                    // BinaryWriter.Write(byte[]) writes the bytes without a length
                                    // prefix.
                                    using (BinaryWriter writer = new BinaryWriter(File.Open(saveFileDialog.FileName, FileMode.Create)))
                                    {
                                        writer.Write(bytes);
                                        writer.Flush();
                                        writer.Close();
                                    };
                                    res = true;
                                }
                                else
                                {
                                    // Round-trips through UTF-8 text; StreamWriter with append
                                    // false replaces any existing file content.
                                    string jsonstring = StringFromBlob(CalibrationData);
                                    using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false))
                                    {
                                        writer.Write(jsonstring);
                                        writer.Flush();
                                        writer.Close();
                                    };
                                    res = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch(Exception ex)
                    { 
                        Log.Error(ex.Message, ex);
                    }
                }
                else
                {
                    Log.Info("OpenFileDialog canceled");
                }
            }
            else
            {
                // Any other message is ignored and reported as not handled.
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Dispatches on the lower-cased extension, so ".JSON" and ".json" both reach the JSON
        /// importer; other extensions are logged and yield false.
        /// </summary>
        private bool LoadCalibrationResultFromFile(string filename)
        {
            bool res = false;
            try
            {
                // FileInfo only parses the path here; the file is opened by the chosen importer.
                string extension = (new FileInfo(filename)).Extension.ToLower();
                switch (extension)
                {
                    case ".json":
                        res = LoadCalibrationResultFromJSONFile(filename);
                        break;

                    case ".cnf":
                        res = LoadCalibrationResultFromCNFFile(filename);
                        break;

                    default:
                        Log.Warn($"Calibrationfile {Path.GetFileName(filename)} is not supported");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return res;
        }

        /// <summary>
        /// Imports a laser projector configuration file into this object; a missing file returns
        /// false without logging.
        /// </summary>
        private bool LoadCalibrationResultFromCNFFile(string filename)
        {
            bool res = false;
            // Existence is checked up front so that absence is reported as false rather than
            // reaching the parser.
            if (new FileInfo(filename).Exists)
            {
                try
                {
                    // A null result is treated as unparsable and only logged.
                    LaserProjectorConfig lpconf = LaserProjectorConfig.FromFile(filename);
                    if (lpconf != null)
                    {
                        // TypeString is the runtime type name, so this record is found later by
                        // requesting that type.
                        CalibrationData = lpconf.ToBlob();
                        TypeString = lpconf.GetType().Name;
                        CalibrationTimeStamp = new FileInfo(filename).LastWriteTime;
                        // Operator is set to a fixed string here rather than to the main user's
                        // name, and Name is left unchanged in this path.
                        Operator = "Alex Example";
                        res = true;
                    }
                    else
                    {
                        Log.Warn($"LaserProjectorConfig lpconf from file {filename} is null!");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }
            return res;
        }

        /// <summary>
        /// Tries each known calibration result parser on the file text in turn; the first match
        /// sets the payload, and the object's type name, operator, timestamp and name follow from
        /// the parsed type and the file.
        /// </summary>
        private bool LoadCalibrationResultFromJSONFile(string filename)
        {
            bool res = false;
            try
            {
                object calibrationresult = null;
                string jsonString = "";
                // The reader stays open across all attempts because the photometry parser reads
                // its underlying stream.
                using (var reader = new StreamReader(filename))
                {
                    jsonString = reader.ReadToEnd();
                    // Order matters: the first parser that returns a matching object wins, and
                    // later parsers are not tried.
                    calibrationresult = CameraCalibrationResult.FromJSON(jsonString);
                    if (calibrationresult != null && calibrationresult is CameraCalibrationResult)
                    {
                        CalibrationData = BlobFromString(jsonString, "JSON");
                    }
                    else
                    {
                        calibrationresult = WallGeometryCalibrationResult.FromJsonString(jsonString);
                        if (calibrationresult != null && calibrationresult is WallGeometryCalibrationResult)
                        {
                            CalibrationData = BlobFromString(jsonString, "JSON");
                        }
                        else
                        {
                            calibrationresult = HeadlampCalibrationResult.FromJsonString(jsonString);
                            if (calibrationresult != null && calibrationresult is HeadlampCalibrationResult)
                            {
                                CalibrationData = BlobFromString(jsonString, "JSON");
                            }
                            else
                            {
                                // ReadToEnd left the stream at its end, so it is rewound before
                                // the photometry parser reads the raw stream itself.
                                reader.BaseStream.Position = 0;    // reset stream pointer to 0
                                // Whichever parser succeeds, the stored payload is the original
                                // file text, not a re-serialised object.
                                calibrationresult = PhotometryCalibrationResult.FromJSONStream(reader.BaseStream, null);
                                if (calibrationresult != null && calibrationresult is PhotometryCalibrationResult)
                                {
                                    CalibrationData = BlobFromString(jsonString, "JSON");
                                }
                            }
                        }
                    }
                }
                // When no parser recognised the file, the object's fields are left untouched and
                // false is returned.
                if (calibrationresult != null)
                {
                    // Runtime type name of the parsed result, e.g. "HeadlampCalibrationResult",
                    // which LoadCalibrationString later matches against typeof(...).Name.
                    TypeString = calibrationresult.GetType().Name;
                }
                else
                {
                    Log.Warn($"Calibrationfile {Path.GetFileName(filename)} was not recognised");
                    return res;
                }
                // Unlike the static helpers there is no fallback to the current user; without a
                // main-user configuration Operator keeps its previous value.
                Dictionary mainUser = _Application._User.GetConfiguration<Dictionary>(Settings.MainUserAliasName);
                if (mainUser != null)
                {
                    Operator = mainUser.Name;
                }
                // Timestamp and name come from the file itself, e.g. "D:\cal\wall.json" gives the
                // name "wall".
                CalibrationTimeStamp = new FileInfo(filename).LastWriteTime;
                Name = Path.GetFileNameWithoutExtension(filename);
                res = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return res;
        }
    }




}
