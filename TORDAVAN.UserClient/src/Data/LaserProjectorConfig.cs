using System;
using System.Text;
using System.IO;
using log4net;
using Newtonsoft.Json;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Settings for a laser projector loaded from a JSON file or blob; the calibration file content
    /// is embedded so the config can travel without the file.
    /// </summary>
    public class LaserProjectorConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// interfacename for a laproprojector
        /// </summary>
        public string NetworkInterface { get; set; }

        /// <summary>
        /// Baudrate for serial communication
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// Filepath/filename of the calibrationdata
        /// </summary>
        public string CalibrationFilename { get; set; }
        /// <summary>
        /// content of the calibration-file
        /// </summary>
        public string CalibrationFilenameContent { get; set; }

        /// <summary>
        /// Create a LaserProjectorConfig-object from a json config file
        /// </summary>
        /// <param name="filename">fullname of the configfile</param>
        /// <returns></returns>
        public static LaserProjectorConfig FromFile(string filename)
        {
            // Stays null unless the file exists, has the .cnf extension and holds content; errors
            // are logged, not thrown.
            LaserProjectorConfig config = null;
            try
            {
                FileInfo fileinfo = new FileInfo(filename);
                // The extension comparison is case sensitive, so ".CNF" is not accepted.
                if (fileinfo.Exists && fileinfo.Extension == ".cnf")
                {
                    string jsonconfig = "";
                    using (var reader = new StreamReader(filename))
                    {
                        jsonconfig = reader.ReadToEnd();
                    }
                    if (!string.IsNullOrEmpty(jsonconfig))
                    {
                        // Passing the filename lets a relative calibration file name be resolved
                        // against the config file's folder.
                        config = FromJSONString(jsonconfig, filename);
                    }
                    else
                    {
                        Log.Warn("json content of " + filename + " is empty");
                        config = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return config;
        }

        /// <summary>
        /// Create a LaserProjectorConfig-object from a json content-string
        /// </summary>
        /// <param name="json">The json content</param>
        /// <param name="jsonfilename">The filename the json content was read from</param>
        /// <returns>Complete LaserProjectorConfig-object or null if an error occurs</returns>
        private static LaserProjectorConfig FromJSONString(string json, string jsonfilename = "")
        {
            LaserProjectorConfig config = null;
            try
            {
                // A JSON literal "null" deserializes to null, and the following access then throws
                // into the catch, returning null.
                config = JsonConvert.DeserializeObject<LaserProjectorConfig>(json);
                //First try to read the calibrationfile from the location specified in the json content (either absolut oder relativ to this files folder)
                FileInfo fileinfo = null;
                // Without a filename, as when loading from a blob, there is no folder to fall back
                // to.
                if (!string.IsNullOrEmpty(jsonfilename))
                {
                    fileinfo = new FileInfo(jsonfilename);
                }
                if (!string.IsNullOrEmpty(config.CalibrationFilename))
                {
                    FileInfo calibInfo = new FileInfo(config.CalibrationFilename);
                    // Content already present in the JSON wins; the file is only read when the
                    // content is empty.
                    if (string.IsNullOrEmpty(config.CalibrationFilenameContent))
                    {
                        // A relative name is first resolved against the process working directory.
                        if (calibInfo.Exists)
                        {
                            using (var reader = new StreamReader(config.CalibrationFilename))
                            {
                                config.CalibrationFilenameContent = reader.ReadToEnd();
                            }
                        }
                        else
                        {
                            //No Calibrationfile found -> try to find the file in the config-files folder
                            if (fileinfo != null && !config.CalibrationFilename.Contains(@"\"))
                            {
                                Log.Debug("Trying to find the calibrationfile in the folder of the configfile");
                                string fname = Path.Combine(fileinfo.DirectoryName, config.CalibrationFilename);
                                calibInfo = new FileInfo(fname);
                                if (calibInfo.Exists)
                                {
                                    Log.Debug("calibrationfile found");
                                    using (var reader = new StreamReader(fname))
                                    {
                                        config.CalibrationFilenameContent = reader.ReadToEnd();
                                    }
                                }
                                else
                                {
                                    Log.Debug("No calibrationfile found");
                                }
                            }
                            else
                            {
                                Log.Warn("the expected testfile " + config.CalibrationFilename + " does not exist");
                            }
                        }
                    }
                }
                else
                {
                    Log.Warn("CalibrationFilename is not set");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // Any failure, including a missing calibration file being unreadable, yields null
                // instead of a partial object.
                config = null;
            }
            return config;
        }
        /// <summary>
        /// Create a LaserProjectorConfig-object from a Blob containing contentdata
        /// </summary>
        /// <param name="calibrationData"></param>
        /// <returns>complete LaserProjectorConfig-object or null if an error occures</returns>
        public static LaserProjectorConfig FromBlob(BlobData calibrationData)
        {
            // The blob is expected to hold the JSON written by ToBlob, including the embedded
            // calibration content.
            string jsonconfig = CalibrationDataset.StringFromBlob(calibrationData);
            if (!string.IsNullOrEmpty(jsonconfig))
            {
                // No filename is passed, so a missing calibration content cannot be looked up next
                // to a config file.
                return LaserProjectorConfig.FromJSONString(jsonconfig);
            }
            return null;
        }

        /// <summary>
        /// Serializes all public properties, including the calibration content, as UTF-8 JSON
        /// tagged "JSON"; on failure an empty blob is returned, never null.
        /// </summary>
        public BlobData ToBlob()
        {
            BlobData retVal = new BlobData();
            try
            {
                string json = JsonConvert.SerializeObject(this);
                byte[] data = Encoding.UTF8.GetBytes(json);
                var metadata = "JSON";
                retVal = new BlobData(metadata, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return retVal;
        }
    }
}
