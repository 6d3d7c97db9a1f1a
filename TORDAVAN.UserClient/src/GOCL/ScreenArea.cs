/*
 * Turns a camera image of an illuminated wall into an angular intensity grid and stores that grid
 * on a measurement area. CheckCalibrations makes sure the camera, screen, optional headlamp and
 * photometry calibrations are loaded, in that order, because each later one is parsed against an
 * earlier one. Each is taken from the user's stored dataset or else from a JSON file the user
 * picks. CaptureIntensityDistribution connects the camera and rebuilds the headlamp calibration
 * when the wall offsets derived from the headlamp position no longer match it. It then captures an
 * HDR luminance image, converts it into a distribution, shifts its polar angles by the vehicle
 * offset and optionally smooths it. The GenerateGrid and SetGridData methods crop and resample a
 * distribution to the area's V/H window and step, copy it row by row into a GridData, and store
 * the packed grid with its minimum and maximum. Static twins of most steps work on any calibration
 * holder or Area instead of this instance.
 */
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Core;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tools.Lighting.Coordinates;
using Tools.Lighting.Stitching;
using Tools.Math.Ranges;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.GeneralPhotometry.Operators;
using ELVIFEN.Mathnet.Spatial;
using ELVIFEN.Tools.Data;
using ELVIFEN.Tools.Math;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using Point3D = TORDAVAN.UserClient.Data.Point3D;
using CameraInfo = Tools.Lighting.Stitching.CameraInfo;

namespace TORDAVAN.UserClient.GOCL
{
    /// <summary>
    /// Inherits the V/H window (FromV, ToV, StepV, FromH, ToH, StepH), the result fields and the
    /// execution state from CameraGrid, and adds the four calibration objects that the capture and
    /// conversion steps need together.
    /// </summary>
    public class ScreenArea : CameraGrid, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval,
        IHaveCameraScreenPhotometryHeadlampCalibrations
    {
        /// <summary>
        /// Hides the base class's id constant with this type's own. The static _ClassID further
        /// down is built from this string.
        /// </summary>
        public new const string _ClassIDString = "5e57eea2-16ad-4bb7-98ab-ff1b04ace883";
        /// <summary>
        /// A null calibration field means "not loaded yet". CheckCalibrations treats that as the
        /// cue to load it from the dataset or to prompt for a file. A non-null value is kept and
        /// never reloaded.
        /// </summary>
        private CameraCalibrationResult _cameraCalibration;
        private WallGeometryCalibrationResult _screenCalibration;
        private PhotometryCalibrationResult _photometryCalibrationResult;
        private HeadlampCalibrationResult _headlampCalibration;

        /// <summary>
        /// Orientation flags read only by GenerateCameraMeasurement, where they choose the flips
        /// and the optional extra transpose of the luminous intensity table.
        /// </summary>
        public readonly bool flipX;
        public readonly bool flipY;
        public readonly bool transpose;
        public readonly bool negativeH;
        public readonly long headlampmemoryconsumption = 2000;
        public readonly int floatround = 5;
        public readonly bool autoscan;

        /// <summary>
        /// Backs SaveImages. Its setter also copies the value into the process-wide L2I flag.
        /// </summary>
        private bool _saveImages;
        private bool _simulateMeasurement;
        private string _simulationCameraImageFilename;

        /// <summary>
        /// Stays null until the first access of _prop_PhotometerHeadSizeInDegree, which creates the
        /// stored property on demand.
        /// </summary>
        private IValueProperty<float> _m_prop_PhotometerHeadSizeInDegree;

        private IValueProperty<float> _m_prop_OverlapPercentage;

        /// <summary>
        /// Field ids handed to _CreateProperty. They tie each lazily created value property to its
        /// stored slot, so they must stay stable for previously saved data to map back to the same
        /// property.
        /// </summary>
        public static readonly Guid _fieldID_PhotometerHeadSizeInDegree = new Guid("c6ae466f-7d64-4ab5-85e3-0fee010768ac");
        public static readonly Guid _fieldID_OverlapPercentage = new Guid("a2a03886-fbae-4a37-bc92-4ed2924c7841");

        public ScreenArea(IComplexProperty parent)
            : base(parent)
        {
        }

        #region prop_photometerheadsizeInDegree
        /// <summary>
        /// Lazy accessor. On first read, _CreateProperty fills the backing field through the ref
        /// argument, and later reads return the same instance. The setter replaces the property
        /// object itself, not its value.
        /// </summary>
        public virtual IValueProperty<float> _prop_PhotometerHeadSizeInDegree
        {
            get
            {
                if (_m_prop_PhotometerHeadSizeInDegree == null)
                    _CreateProperty(_fieldID_PhotometerHeadSizeInDegree, ref _m_prop_PhotometerHeadSizeInDegree);
                return _m_prop_PhotometerHeadSizeInDegree;
            }
            set { _m_prop_PhotometerHeadSizeInDegree = value; }
        }

        /// <summary>
        /// Reads and writes go through the lazy accessor, so touching this value the first time
        /// also creates the underlying property.
        /// </summary>
        public float PhotometerHeadSizeInDegree
        {
            get { return _prop_PhotometerHeadSizeInDegree.Value; }
            set { _prop_PhotometerHeadSizeInDegree.Value = value; }
        }
        #endregion

        #region prop_overlappercentage
        /// <summary>
        /// Same lazy creation pattern as the photometer head size, keyed by
        /// _fieldID_OverlapPercentage.
        /// </summary>
        public virtual IValueProperty<float> _prop_OverlapPercentage
        {
            get
            {
                if (_m_prop_OverlapPercentage == null)
                    _CreateProperty(_fieldID_OverlapPercentage, ref _m_prop_OverlapPercentage);
                return _m_prop_OverlapPercentage;
            }
            set { _m_prop_OverlapPercentage = value; }
        }

        /// <summary>
        /// Unwraps the overlap value. The first access creates the property through
        /// _prop_OverlapPercentage.
        /// </summary>
        public float OverlapPercentage
        {
            get { return _prop_OverlapPercentage.Value; }
            set { _prop_OverlapPercentage.Value = value; }
        }
        #endregion


        public CameraCalibrationResult CameraCalibration
        {
            get { return _cameraCalibration; }
            set { _cameraCalibration = value; }
        }

        public WallGeometryCalibrationResult ScreenCalibration
        {
            get { return _screenCalibration; }
            set { _screenCalibration = value; }
        }

        public PhotometryCalibrationResult PhotometryCalibration
        {
            get { return _photometryCalibrationResult; }
            set { _photometryCalibrationResult = value; }
        }

        /// <summary>
        /// Assigning a headlamp calibration has a side effect. If a photometry calibration is
        /// already present, it is re-calibrated against the new headlamp calibration at once.
        /// Assigning photometry afterwards does not trigger this. The photometry loaders instead
        /// receive the headlamp calibration as a constructor argument.
        /// </summary>
        public HeadlampCalibrationResult HeadlampCalibration
        {
            get { return _headlampCalibration; }
            set
            {
                _headlampCalibration = value;
                if (PhotometryCalibration != null)
                    PhotometryCalibration.Calibrate(_headlampCalibration);
            }
        }

        /// <summary>
        /// Besides storing the flag, the setter overwrites the static ELVIFEN.L2I.L2I.SaveImages
        /// switch that every caller shares. CheckCalibrations and CaptureIntensityDistribution
        /// force that switch back to false, so a true set here lasts only until one of them runs.
        /// </summary>
        public bool SaveImages
        {
            get { return _saveImages; }
            set
            {
                _saveImages = value;
                ELVIFEN.L2I.L2I.SaveImages = _saveImages;
            }
        }

        public bool SimulateMeasurement
        {
            get { return _simulateMeasurement; }
            set
            {
                _simulateMeasurement = value;
            }
        }

        public string SimulationCameraImageFilename
        {
            get { return _simulationCameraImageFilename; }
            set { _simulationCameraImageFilename = value; }
        }

        /// <summary>
        /// The angular step, in the same units as the headlamp calibration's AngularResolution,
        /// used when CaptureIntensityDistribution regenerates the headlamp calibration from
        /// computed wall offsets.
        /// </summary>
        public static readonly double angularresolution = 0.01;
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fills in each missing calibration on this instance and reports whether the required set
        /// is complete. Without ignoreheadlampcalib the headlamp calibration is also required. The
        /// method stops with false as soon as the user cancels a file prompt or any step throws.
        /// </summary>
        public bool CheckCalibrations(Application _Application, bool ignoreheadlampcalib = true)
        {
            // Sets the global L2I switches before any calibration is parsed. Image saving is
            // turned off here regardless of the SaveImages property.
            ELVIFEN.L2I.L2I.Multithreading = true;
            ELVIFEN.L2I.L2I.SaveImages = false;

            Dictionary mainUser = _Application._User.GetConfiguration<Dictionary>(Settings.MainUserAliasName);
            if (mainUser == null)
                mainUser = _Application._User;

            try
            {
                // One dialog object is reused for every prompt below. Only the Title changes
                // between them, and the filter limits the choice to .json files.
                var openfileDialog = new Microsoft.Win32.OpenFileDialog();
                openfileDialog.Filter = "*.json|*.json";

                bool? userClickedOk;

                #region camera

                // Camera first. A stored calibration for the type is preferred, and the file
                // prompt appears only when nothing is stored or the stored text fails to produce a
                // calibration.
                if (CameraCalibration == null)
                {
                    string readonlycameracalibration = CalibrationDataset.LoadCalibrationString(_Application,
                        typeof(CameraCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlycameracalibration))
                        CameraCalibration =
                            CameraCalibrationResult.FromJSON(readonlycameracalibration);

                    // Still null here means the stored text was empty or could not be parsed into
                    // a calibration.
                    if (CameraCalibration == null)
                    {
                        string cameraCalibFilename = "";
                        openfileDialog.Title = "Select camera calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        // ShowDialog returns a nullable bool. Only an explicit true counts as
                        // confirmation, so cancelling or closing the dialog aborts the whole check
                        // at once, without looking at the remaining calibrations.
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            cameraCalibFilename = openfileDialog.FileName;
                            // Reads the whole chosen file as text. The same string is parsed and
                            // then saved, so the dataset keeps the exact file content.
                            using (StreamReader sr = new StreamReader(cameraCalibFilename))
                            {
                                readonlycameracalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            CameraCalibration =
                                CameraCalibrationResult.FromJSON(readonlycameracalibration);

                            // Only a parse that produced an object is written back to the dataset,
                            // so an unparsable file is never stored. A null result does not return
                            // here. The final success check catches it instead.
                            if (CameraCalibration != null)
                            {
                                CalibrationDataset.SaveCalibration(_Application, cameraCalibFilename,
                                    readonlycameracalibration, CameraCalibration.GetType());
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region screen

                // The screen (wall geometry) calibration follows the same load-then-prompt
                // pattern. It must be present before the headlamp calibration, which is parsed
                // against it.
                if (ScreenCalibration == null)
                {
                    string readonlyscreencalibration = CalibrationDataset.LoadCalibrationString(_Application,
                        typeof(WallGeometryCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlyscreencalibration))
                        ScreenCalibration =
                            WallGeometryCalibrationResult.FromJsonString(readonlyscreencalibration);

                    if (ScreenCalibration == null)
                    {
                        string screenCalibFilename = "";
                        openfileDialog.Title = "Select screen calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            screenCalibFilename = openfileDialog.FileName;
                            using (StreamReader sr = new StreamReader(screenCalibFilename))
                            {
                                readonlyscreencalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            ScreenCalibration =
                                WallGeometryCalibrationResult.FromJsonString(readonlyscreencalibration);

                            if (ScreenCalibration != null)
                            {
                                CalibrationDataset.SaveCalibration(_Application, screenCalibFilename,
                                    readonlyscreencalibration, ScreenCalibration.GetType());
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region headlamp

                // The headlamp calibration is skipped entirely when ignoreheadlampcalib is true,
                // which is the default.
                if (!ignoreheadlampcalib && HeadlampCalibration == null)
                {
                    string readonlyheadlampcalibration = CalibrationDataset.LoadCalibrationString(_Application,
                        typeof(HeadlampCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlyheadlampcalibration))
                        HeadlampCalibration = HeadlampCalibrationResult.FromJsonString(readonlyheadlampcalibration,
                            ScreenCalibration);

                    if (HeadlampCalibration == null)
                    {
                        string headlampCalibFilename = "";
                        openfileDialog.Title = "Select headlamp calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            headlampCalibFilename = openfileDialog.FileName;
                            using (StreamReader sr = new StreamReader(headlampCalibFilename))
                            {
                                readonlyheadlampcalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            // This local try keeps a bad headlamp file from aborting the method.
                            // The error is logged and HeadlampCalibration stays null. Photometry
                            // is still processed, and the final check then returns false because
                            // the headlamp calibration was required.
                            try
                            {
                                HeadlampCalibration = HeadlampCalibrationResult.FromJsonString(
                                    readonlyheadlampcalibration, ScreenCalibration);
                                if (HeadlampCalibration != null)
                                {
                                    // Saved under the headlamp type explicitly, the same type key
                                    // that the load at the top of this section asks for.
                                    CalibrationDataset.SaveCalibration(_Application, headlampCalibFilename,
                                        readonlyheadlampcalibration, typeof(HeadlampCalibrationResult));
                                }
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc.Message, exc);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region photometry

                // Photometry is stored as bytes rather than text, so it is loaded with
                // LoadCalibrationBytes. A null array means nothing is stored.
                if (PhotometryCalibration == null)
                {
                    byte[] readonlyphotometrycalibration = CalibrationDataset.LoadCalibrationBytes(_Application,
                        typeof(PhotometryCalibrationResult));
                    // Parsed against HeadlampCalibration. That is null when the headlamp section
                    // was skipped, so the photometry object can be built without a headlamp
                    // reference.
                    if (readonlyphotometrycalibration != null)
                        PhotometryCalibration =
                            PhotometryCalibrationResult.FromJsonByteArray(readonlyphotometrycalibration,
                                HeadlampCalibration);

                    if (PhotometryCalibration == null)
                    {
                        string photometryCalibFilename = "";
                        openfileDialog.Title = "Select photometry calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            photometryCalibFilename = openfileDialog.FileName;
                            // FromJsonFile reads the path itself. What gets saved is the object's
                            // re-serialized byte array, not the original file text as with the
                            // other calibrations.
                            PhotometryCalibration =
                                PhotometryCalibrationResult.FromJsonFile(photometryCalibFilename, HeadlampCalibration);
                            if (PhotometryCalibration != null)
                                CalibrationDataset.SaveCalibration(_Application, photometryCalibFilename,
                                    PhotometryCalibration.GetJsonByteArray(), PhotometryCalibration.GetType());
                        }
                        else return false;
                    }
                }

                #endregion
            }
            catch (Exception exc)
            {
                // Any other exception ends the check with false. Calibrations already assigned
                // before the failure stay on the object, so a later call only asks for the ones
                // still missing.
                Log.Error(exc.Message, exc);
                return false;
            }

            // The completeness test mirrors the flag. Example: camera, screen and photometry
            // present but no headlamp gives true with the default flag and false when the headlamp
            // calibration is required.
            bool success = false;
            if (ignoreheadlampcalib)
            {
                success = CameraCalibration != null && ScreenCalibration != null && PhotometryCalibration != null;
            }
            else
            {
                success = CameraCalibration != null && ScreenCalibration != null && HeadlampCalibration != null &&
                          PhotometryCalibration != null;
            }

            return success;
        }

        /// <summary>
        /// Static twin of the instance check. It loads and saves through the mainUser dictionary
        /// instead of an Application and reads and writes the calibrations through the interface.
        /// It also logs at Debug level whenever a stored calibration loads.
        /// </summary>
        public static bool CheckCalibrations(Dictionary mainUser, IHaveCameraScreenPhotometryHeadlampCalibrations screenArea,
            bool ignoreheadlampcalib = true)
        {
            ELVIFEN.L2I.L2I.Multithreading = true;
            ELVIFEN.L2I.L2I.SaveImages = false;

            try
            {
                // The debug messages in this variant show which calibrations came from the dataset
                // rather than from a prompt.
                Log.Debug("Checking calibrations");
                Microsoft.Win32.OpenFileDialog openfileDialog = new Microsoft.Win32.OpenFileDialog();
                openfileDialog.Filter = "*.json|*.json";

                bool? userClickedOk;

                #region camera

                // Camera calibration first; nothing is loaded when the holder already has one.
                if (screenArea.CameraCalibration == null)
                {
                    string readonlycameracalibration =
                        CalibrationDataset.LoadCalibrationString(mainUser, typeof(CameraCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlycameracalibration))
                    {
                        screenArea.CameraCalibration =
                            CameraCalibrationResult.FromJSON(readonlycameracalibration);

                        if (screenArea.CameraCalibration != null)
                        {
                            Log.Debug("CameraCalibration is OK");
                        }
                    }

                    // Reached when nothing was stored or the stored JSON gave no calibration. A
                    // confirmed dialog re-reads the file, while a cancelled one returns false
                    // immediately.
                    if (screenArea.CameraCalibration == null)
                    {
                        string cameraCalibFilename = "";
                        openfileDialog.Title = "Select camera calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            cameraCalibFilename = openfileDialog.FileName;
                            using (StreamReader sr = new StreamReader(cameraCalibFilename))
                            {
                                readonlycameracalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            screenArea.CameraCalibration =
                                CameraCalibrationResult.FromJSON(readonlycameracalibration);

                            // Persists only a parsed calibration, under its own runtime type, so
                            // the next run finds it in mainUser without prompting.
                            if (screenArea.CameraCalibration != null)
                            {
                                CalibrationDataset.SaveCalibration(mainUser, cameraCalibFilename,
                                    readonlycameracalibration, screenArea.CameraCalibration.GetType());
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region screen

                // Screen calibration next; it has to exist before the headlamp calibration is
                // parsed.
                if (screenArea.ScreenCalibration == null)
                {
                    string readonlyscreencalibration =
                        CalibrationDataset.LoadCalibrationString(mainUser, typeof(WallGeometryCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlyscreencalibration))
                        screenArea.ScreenCalibration =
                            WallGeometryCalibrationResult.FromJsonString(readonlyscreencalibration);

                    if (screenArea.ScreenCalibration != null)
                    {
                        Log.Debug("ScreenCalibration is OK");
                    }

                    if (screenArea.ScreenCalibration == null)
                    {
                        string screenCalibFilename = "";
                        openfileDialog.Title = "Select screen calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            screenCalibFilename = openfileDialog.FileName;
                            using (StreamReader sr = new StreamReader(screenCalibFilename))
                            {
                                readonlyscreencalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            screenArea.ScreenCalibration =
                                WallGeometryCalibrationResult.FromJsonString(readonlyscreencalibration);

                            if (screenArea.ScreenCalibration != null)
                            {
                                CalibrationDataset.SaveCalibration(mainUser, screenCalibFilename,
                                    readonlyscreencalibration, screenArea.ScreenCalibration.GetType());
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }


                #endregion

                #region headlamp

                // Only checked when the caller requires the headlamp calibration.
                // CaptureIntensityDistribution passes false here on its first call.
                if (!ignoreheadlampcalib && screenArea.HeadlampCalibration == null)
                {
                    string readonlyheadlampcalibration = CalibrationDataset.LoadCalibrationString(mainUser,
                        typeof(HeadlampCalibrationResult));
                    if (!string.IsNullOrEmpty(readonlyheadlampcalibration))
                    {
                        // The assignment goes through the interface. For a ScreenArea that setter
                        // also re-calibrates an already loaded photometry calibration.
                        screenArea.HeadlampCalibration =
                            HeadlampCalibrationResult.FromJsonString(readonlyheadlampcalibration,
                                screenArea.ScreenCalibration);
                    }

                    if (screenArea.HeadlampCalibration != null)
                    {
                        Log.Debug("HeadlampCalibration is OK");
                    }

                    if (screenArea.HeadlampCalibration == null)
                    {
                        string headlampCalibFilename = "";
                        openfileDialog.Title = "Select headlamp calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            headlampCalibFilename = openfileDialog.FileName;
                            using (StreamReader sr = new StreamReader(headlampCalibFilename))
                            {
                                readonlyheadlampcalibration = sr.ReadToEnd();
                                sr.Close();
                                sr.Dispose();
                            }

                            // A parse exception from a user-chosen headlamp file is logged and
                            // leaves the calibration null, so the final check fails without
                            // aborting the photometry step.
                            try
                            {
                                screenArea.HeadlampCalibration =
                                    HeadlampCalibrationResult.FromJsonString(readonlyheadlampcalibration,
                                        screenArea.ScreenCalibration);

                                if (screenArea.HeadlampCalibration != null)
                                {
                                    CalibrationDataset.SaveCalibration(mainUser, headlampCalibFilename,
                                        readonlyheadlampcalibration, typeof(HeadlampCalibrationResult));
                                }
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc.Message, exc);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                #endregion

                #region photometry

                // Photometry last, because it is built with the headlamp calibration that may have
                // just been loaded.
                if (screenArea.PhotometryCalibration == null)
                {
                    byte[] readonlyphotometrycalibration = CalibrationDataset.LoadCalibrationBytes(mainUser,
                        typeof(PhotometryCalibrationResult));
                    if (readonlyphotometrycalibration != null)
                        screenArea.PhotometryCalibration =
                            PhotometryCalibrationResult.FromJsonByteArray(readonlyphotometrycalibration,
                                screenArea.HeadlampCalibration);

                    if (screenArea.PhotometryCalibration != null)
                    {
                        Log.Debug("PhotometryCalibration is OK");
                    }

                    if (screenArea.PhotometryCalibration == null)
                    {
                        string photometryCalibFilename = "";
                        openfileDialog.Title = "Select photometry calibration";
                        userClickedOk = openfileDialog.ShowDialog();
                        if (userClickedOk.HasValue && userClickedOk.Value == true)
                        {
                            photometryCalibFilename = openfileDialog.FileName;
                            screenArea.PhotometryCalibration =
                                PhotometryCalibrationResult.FromJsonFile(photometryCalibFilename,
                                    screenArea.HeadlampCalibration);
                            // Stores the freshly serialized bytes of the parsed object under its
                            // runtime type.
                            if (screenArea.PhotometryCalibration != null)
                                CalibrationDataset.SaveCalibration(mainUser, photometryCalibFilename,
                                    screenArea.PhotometryCalibration.GetJsonByteArray(),
                                    screenArea.PhotometryCalibration.GetType());
                        }
                        else return false;
                    }
                }

                #endregion
            }
            catch (Exception exc)
            {
                // Unexpected exceptions in any section end the check with false. Partial
                // assignments made before the failure stay on screenArea.
                Log.Error(exc.Message, exc);
                return false;
            }


            // Same completeness rule as the instance version, read from the holder.
            bool success = false;
            if (ignoreheadlampcalib)
            {
                success = screenArea.CameraCalibration != null && screenArea.ScreenCalibration != null &&
                          screenArea.PhotometryCalibration != null;
            }
            else
            {
                success = screenArea.CameraCalibration != null && screenArea.ScreenCalibration != null &&
                          screenArea.HeadlampCalibration != null && screenArea.PhotometryCalibration != null;
            }

            return success;
        }

        /// <summary>
        /// Writes the X, Y and Z of the rotated headlamp location selected in the GOCL measurement
        /// into a, b and c, converted to float. All three stay 0 when the id is invalid or the
        /// repository holds no Point3D under it. Callers cannot tell those two cases from a real
        /// origin position, apart from the log line.
        /// </summary>
        public static void GetCurrenHeadlampPosition(GOCLMeasurement parentgocl, out float a, out float b, out float c)
        {
            a = 0.0f;
            b = 0.0f;
            c = 0.0f;
            if (parentgocl.SelectedHeadlampLocation3DRotated.IsValid())
            {
                // TryGet gives null when the stored object is missing or of another type, which
                // leads to the "not defined" log below.
                Point3D current =
                    parentgocl._Repository.TryGet<Point3D>(parentgocl.SelectedHeadlampLocation3DRotated);
                if (current != null)
                {
                    a = (float)current.X;
                    b = (float)current.Y;
                    c = (float)current.Z;
                    Log.Info("Current headlampposition=" + current.ToString());
                }
                else
                {
                    Log.Info("headlampposition not definded");
                }
            }
        }


        /// <summary>
        /// The default screen camera id, used by the instance EnsureCameraNotNull and by
        /// CaptureIntensityDistribution.
        /// </summary>
        private static ObjectID screencamid = new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049");

        /// <summary>
        /// Gives the area the default screen camera when its Camera id is null, so later lookups
        /// through GetCamera have an id to resolve.
        /// </summary>
        public void EnsureCameraNotNull()
        {
            if (Camera.IsNull())
            {
                Camera = screencamid;
            }
        }

        /// <summary>
        /// Static form that substitutes the same camera id into the caller's variable when it is
        /// null.
        /// </summary>
        public static void EnsureCameraNotNull(ref ObjectID cameraID)
        {
            if (cameraID.IsNull())
            {
                cameraID = new ObjectID("a236fed7-571e-41dc-8bee-68f1ba599049");
            }
        }

        /// <summary>
        /// Resolves a camera device in the laboratory and makes sure it is connected. It returns
        /// null when the device cannot be found, is not an ICameraDevice, or still is not connected
        /// after one connection attempt.
        /// </summary>
        public static TORDAVAN.UserClient.Devices.ICameraDevice GetCamera(ILaboratory labor, ObjectID cameraID)
        {
            // A null id becomes the default screen camera id. Because cameraID is a by-value
            // parameter here, the caller's own variable is not changed.
            EnsureCameraNotNull(ref cameraID);

            if (cameraID.IsNull())
            {
                Log.Warn("No camera available");
                return null;
            }

            // The "as" cast yields null for objects that exist but are not camera devices, which
            // lands in the null return below.
            TORDAVAN.UserClient.Devices.ICameraDevice cam = (labor._PhysicalDevice<VELNENEX.Core.Object>(cameraID) as TORDAVAN.UserClient.Devices.ICameraDevice);

            if (cam == null)
            {
                return null;
            }

            // Exactly one connection attempt. The bool returned by CameraConnect is not used;
            // IsConnected is checked again instead.
            if (!cam.IsConnected)
            {
                Log.Info("Camera not connected, starting Connect");
                bool connected = cam.CameraConnect();
            }

            if (!cam.IsConnected)
            {
                Log.Warn("Camera still not connected");
                return null;
            }

            return cam;
        }

        /// <summary>
        /// Creates a new camera simulator on every call. The laboratory argument is not used.
        /// </summary>
        public TORDAVAN.UserClient.Devices.ICameraDevice GetCameraSimulator(ILaboratory labor)
        {
            var ttc = new VirtualGoniometer.TTCameraSimulator();
            return ttc;
        }

        /// <summary>
        /// Builds a stitching CameraMeasurement from one screen grid image: its camera info, its
        /// luminous intensity table reoriented by the flags, and a goniometer position. It returns
        /// null when the table is missing or any step throws; the exception is logged.
        /// </summary>
        public Tools.Lighting.Stitching.CameraMeasurement GenerateCameraMeasurement(
            ScreenGridImageDefinition screenGridImageDefinition)
        {
            Tools.Lighting.Stitching.CameraMeasurement result = null;
            try
            {
                CameraInfo ci = screenGridImageDefinition.CameraInfo;

                if (screenGridImageDefinition.luminousintensities != null)
                {
                    // The luminous intensities are turned into a float 2D array and always
                    // transposed once before the orientation flags are applied.
                    float[,] data = screenGridImageDefinition.luminousintensities.ToFloatDouble2D();
                    float[,] data_transposed = data.Transpose();

                    // Example: a 3x5 table becomes 5x3 after the first transpose. With transpose
                    // set it is flipped and transposed back to 3x5; otherwise it stays 5x3 and is
                    // only flipped according to flipX and flipY.
                    if (transpose)
                        data_transposed = data_transposed.Flip(flipX, flipY).Transpose();
                    else
                        data_transposed = data_transposed.Flip(flipX, flipY);

                    // The horizontal position comes from the image definition's Hrad; the vertical
                    // position is fixed at 0.
                    GoniometerPosition gp = new GoniometerPosition(screenGridImageDefinition.Hrad, 0.0d);

                    result = new Tools.Lighting.Stitching.CameraMeasurement(data_transposed, ci, gp);
                }
                else
                {
                    Log.Error("luminousintensities==null");
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            return result;
        }

        /// <summary>
        /// Thin static forwarder to DSSystem.ComputeWallOffsetDistance. The three out values are
        /// whatever that routine computes from the given distances and the a, b, c position.
        /// </summary>
        public static void ComputeWallOffsetDistance(
            /*INPUT*/  double D,
            /*INPUT*/  double carOffsetD,
            /*INPUT*/  double a,
            /*INPUT*/  double b,
            /*INPUT*/  double c,
            /*INPUT*/  double screendistanceToOrigin,
            /*OUTPUT*/ out double screendistanceToHeadlamp,
            /*OUTPUT*/ out double offsetx,
            /*OUTPUT*/ out double offsety
        )
        {
            DSSystem.ComputeWallOffsetDistance(D, carOffsetD, a, b, c, screendistanceToOrigin, out screendistanceToHeadlamp, out offsetx, out offsety);
        }

        /// <summary>
        /// Converts a distribution into this area's grid and publishes it. It writes the device
        /// distance and unit, min/max values and positions, and the packed Data, then synchronizes
        /// and marks the command done. It returns false when the distribution is null or any step
        /// throws.
        /// </summary>
        public bool SetGridData(IntensityDistribution intensitydistribution, Scope gonioscope)
        {
            bool success = false;
            if (intensitydistribution != null)
            {
                try
                {
                    Log.Info("Converting intensity distribution");
                    // The crop window and steps come from this area's own From/To/Step values, and
                    // the grid distance from the goniometer scope's target distance. The
                    // generation also changes ResultUnit, Distance and TotalFlux on this instance.
                    GridData gridData = GenerateGridFromIntensityDistributionInclSimulation(intensitydistribution, FromV, ToV, StepV, FromH, ToH, StepH, gonioscope.TargetDistance);

                    // Runs after generation, so the unit chosen for the scope replaces the candela
                    // unit that the generation step just assigned.
                    SetResultUnit(gonioscope);

                    this.DeviceDistance = gridData.Distance;
                    this.DeviceUnit = TORDAVAN.UserClient.Datatypes.UnitType.getUnit(gridData.Unit);
                    GridData croppedgonio = new GridData(gridData, gonioscope);

                    float maxhpos = 0f, maxvpos = 0f, minhpos = 0f, minvpos = 0f;
                    // GetMin and GetMax also return the horizontal and vertical positions of the
                    // extreme values, which are stored next to the values below.
                    float min = gridData.GetMin(out minhpos, out minvpos);
                    float max = gridData.GetMax(out maxhpos, out maxvpos);
                    gridData.UpdateMinMax();

                    minValue = min;
                    minHPosition = minhpos;
                    minVPosition = minvpos;

                    maxValue = max;
                    maxHPosition = maxhpos;
                    maxVPosition = maxvpos;

                    // The area keeps the grid only in packed form through Data.
                    Data = gridData.Pack();

                    // Synchronizes only after every result field has been written, so the
                    // synchronized state includes the new grid and its min/max.
                    this._Synchronize();

                    // Marking the command as done is the last step and happens only on success; a
                    // failure leaves the previous execute state in place.
                    this.m_ExecuteState = CommandState.csDone;

                    success = true;
                }
                catch (Exception exc)
                {
                    Log.Error(exc.Message, exc);
                }
            }
            else
            {
                Log.Warn("IntensityDistribution is null");
            }
            return success;
        }

        /// <summary>
        /// Copies a distribution's intensity table into a new GridData. Polar angles become the X
        /// axis and azimuth angles the Y axis, and each range is rebuilt from the distribution's
        /// min, max and step. NaN cells become 0, and each azimuth row is stored through SetLine. A
        /// null distribution gives null.
        /// </summary>
        private static GridData CreateGridDataFromIntensityDistribution(IntensityDistribution distribution,
            float distance = 25f, ResultUnit resultUnit = TORDAVAN.General.Result.ResultUnit.Lux, int angleroundingdecimals = 4,
            bool invertX = false, bool invertY = false)
        {
            if (distribution == null)
                return null;


            // FloatRange narrows the double angle range to float values.
            FloatRange polars = new FloatRange((float)distribution.PolarAngles.Min, (float)distribution.PolarAngles.Max,
                (float)distribution.PolarAngles.StepSize);
            FloatRange azimuths = new FloatRange((float)distribution.AzimuthAngles.Min, (float)distribution.AzimuthAngles.Max,
                (float)distribution.AzimuthAngles.StepSize);
            GridData gridData = new GridData(polars, azimuths, distance, resultUnit);

            double[,] origtableAngles = distribution.DIntensities;
            // Replaces NaN cells with 0 in the array returned by DIntensities before any row is
            // copied.
            EnsureNotNull(ref origtableAngles);


            try
            {
                bool setlineresult = false;
                List<float> line_result = new List<float>();

                // Create upfront lists containing the y and x angle positions
                float[] verticalanglecoordinate = new float[gridData.YCount];
                // Y coordinates are recomputed from From plus a multiple of Step and rounded.
                // Example: From -5 and Step 0.1 at iy 3 gives -4.7 after rounding to 4 decimals,
                // rather than a float near -4.69999. SetLine is keyed by this rounded angle.
                for (int iy = 0; iy < gridData.YCount; iy++)
                {
                    verticalanglecoordinate[iy] = (float)System.Math.Round(
                        azimuths.From + (iy * azimuths.Step), angleroundingdecimals);
                }

                // Same reconstruction for the X (polar) coordinates, rounded to the same number of
                // decimals.
                float[] horizontalanglecoordinate = new float[gridData.XCount];
                for (int ix = 0; ix < gridData.XCount; ix++)
                {
                    horizontalanglecoordinate[ix] = (float)System.Math.Round(
                        polars.From + (ix * polars.Step), angleroundingdecimals);
                }


                // The table is indexed [azimuth, polar], so each y selects one azimuth row that is
                // handed to the grid as a whole line.
                for (int y = 0; y < gridData.YCount; y++)
                {
                    float angleY = verticalanglecoordinate[y];
                    List<float> listline = new List<float>();

                    for (int x = 0; x < gridData.XCount; x++)
                    {
                        try
                        {
                            float angleX = horizontalanglecoordinate[x];
                            float val = 0f;
                            // NaN cells are written as 0.
                            if (!Double.IsNaN(origtableAngles[y, x]))
                                val = (float)origtableAngles[y, x];
                            listline.Add(val);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc.Message, exc);
                        }
                    }

                    setlineresult = gridData.SetLine(angleY, listline);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            // Returns the grid even when an exception interrupted filling, so it may be only
            // partly populated.
            return gridData;
        }

        /// <summary>
        /// After the base reset, TotalFlux is cleared so a reset area does not keep the flux of an
        /// earlier distribution.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);
            this.TotalFlux = (float)0;
        }

        /// <summary>
        /// Stops through the base class, then forces a full garbage collection before returning the
        /// base result unchanged.
        /// </summary>
        public override ObjectID StopExecuting(ILaboratory labor)
        {
            var result = base.StopExecuting(labor);

            System.GC.Collect();

            return result;
        }

        /// <summary>
        /// Crops a stitched distribution to the given V/H window and then resamples it to stepV and
        /// stepH. The elapsed time of each phase is logged. Exceptions are not caught here and go
        /// to the caller.
        /// </summary>
        public static IntensityDistribution SetIntensityDistributionFormat(
            IntensityDistribution stitchedDistribution, float fromV, float toV, float stepV, float fromH, float toH, float stepH)
        {
            IntensityDistribution distr = null;

            // Cropping
            Log.Info("Cropping IntensityDistribution");
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            IntensityDistribution croppedDistribution = CropOperators.CropAzimuthAndPolar(
                stitchedDistribution, fromV, toV, fromH, toH, true);
            sw.Stop();
            Log.Info($"cropped in {sw.ElapsedMilliseconds}ms");

            // Change resolution
            Log.Info("Changing resolution");
            System.Diagnostics.Stopwatch sw2 = System.Diagnostics.Stopwatch.StartNew();
            // If we can make it into ChangeResolutionRaw, we do that
            bool changedResolutionRaw = ResolutionOperators.CanChangeRawResolution(croppedDistribution, stepV, stepH);
            if (changedResolutionRaw)
                distr = ResolutionOperators.ChangeRawResolution(croppedDistribution, stepV, stepH);
            else
                distr = ResolutionOperators.ChangeResolution(croppedDistribution, stepV, stepH);

            sw2.Stop();
            Log.Debug($"changed resolution in {sw2.ElapsedMilliseconds}ms");

            return distr;
        }

        /// <summary>
        /// Builds a VH-system distribution from stitching output. Scan-area start and stop angles
        /// are converted from radians to degrees and rounded to 6 decimals. The horizontal axis
        /// comes from the data's first dimension and the vertical from its second, and the table is
        /// widened to double, flipped and transposed. It returns null when anything throws, for
        /// example when the scan-area corners are not AAlphaCoordinate values.
        /// </summary>
        public static IntensityDistribution CreateIntensityDistributionFromStitchingData(DUTScanData stitchResult)
        {
            bool isAnimationScan = false;
            IntensityDistribution distributionresult = null;

            const int roundnumbers = 6;
            try
            {
                double horizontalstart = 0d;
                double horizontalstop = 0d;
                if (isAnimationScan)
                {
                    horizontalstart = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Start).H * (180 / Math.PI), roundnumbers);
                    horizontalstop = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Stop).H * (180 / Math.PI), roundnumbers);
                }
                else
                {
                    // Example: an H of 0.3490658504 rad times 180/π gives 20.0° once rounded to 6
                    // decimals.
                    horizontalstart = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Start).H * (180 / Math.PI), roundnumbers);
                    horizontalstop = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Stop).H * (180 / Math.PI), roundnumbers);
                }
                var hrange = Math.Round(horizontalstop - horizontalstart, roundnumbers);
                // The step spans n-1 intervals. Example: -20° to 20° across 401 samples in the
                // first dimension gives 40/400 = 0.1°.
                var hstepsize = Math.Round(hrange / (stitchResult.Data.GetLength(0) - 1), roundnumbers);

                // Vertical limits use the V component of the same corners and are paired with the
                // data's second dimension.
                double verticalstart = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Start).V * (180 / Math.PI), roundnumbers);
                double verticalstop = Math.Round(((AAlphaCoordinate)stitchResult.ScanArea.Stop).V * (180 / Math.PI), roundnumbers);
                var vrange = Math.Round(verticalstop - verticalstart, roundnumbers);
                var vstepsize = Math.Round(vrange / (stitchResult.Data.GetLength(1) - 1), roundnumbers);


                //create intensity data table in Y[°]/X[°] 
                float[,] data_original = stitchResult.Data;

                //transform float values to double 
                double[,] data_transformed = new double[data_original.GetLength(0), data_original.GetLength(1)];
                // Array.Copy widens each float to double across the whole 2D array in row-major
                // order; both arrays have the same shape, so every cell lands at the same index.
                Array.Copy(data_original, data_transformed, data_original.Length);

                // Mirrors the table with flipY set and flipX clear, then sets any NaN to 0.
                data_transformed = data_transformed.Flip(flipX: false, flipY: true);
                EnsureNotNull(ref data_transformed);

                CircularAngleList azimuths = new CircularAngleList(verticalstart, verticalstop, stitchResult.Data.GetLength(1));
                AngleList polars = new AngleList(horizontalstart, horizontalstop, stitchResult.Data.GetLength(0));
                // Azimuths are built from the vertical range with GetLength(1) entries and polars
                // from the horizontal range with GetLength(0). Transposing the table puts azimuth
                // on its first index, which is the [azimuth, polar] layout that
                // CreateGridDataFromIntensityDistribution reads.
                distributionresult = new IntensityDistribution(new VHSystem(),
                    new CircularAngleList(verticalstart, verticalstop, stitchResult.Data.GetLength(1)),
                    new AngleList(horizontalstart, horizontalstop, stitchResult.Data.GetLength(0)),
                    data_transformed.Transpose());
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            return distributionresult;
        }

        /// <summary>
        /// Works on NaN values, not null references. Every NaN cell of the array is overwritten in
        /// place with valuewherenull (0 by default), and the number replaced is logged.
        /// </summary>
        private static void EnsureNotNull(ref double[,] doubledata, double valuewherenull = 0d)
        {
            int countNan = 0;
            for (int y = 0; y < doubledata.GetLength(0); y++)
            {
                for (int x = 0; x < doubledata.GetLength(1); x++)
                {
                    double val = doubledata[y, x];
                    if (double.IsNaN(val))
                    {
                        doubledata[y, x] = valuewherenull;
                        countNan++;
                    }
                }
            }
            Log.Debug($"EnsureNotNull counted {countNan} occurances");
        }

        /// <summary>
        /// Static counterpart of the instance SetGridData for any Area. It takes the window and
        /// steps from the area and writes the distance, unit, min/max with positions and packed
        /// Data into it, then synchronizes. Unlike the instance version, it neither sets the result
        /// unit from the scope nor marks an execute state.
        /// </summary>
        public static bool SetGridData(ref Area area, IntensityDistribution intensitydistribution, Scope gonioscope)
        {
            bool success = false;
            if (intensitydistribution != null)
            {
                try
                {
                    Log.Info("Converting intensity distribution");
                    // This overload skips cropping and resampling when the area's window and steps
                    // already match the distribution. It also sets ResultUnit, Distance and
                    // TotalFlux on the area.
                    GridData gridData = GenerateGridFromIntensityDistribution(area, intensitydistribution, area.FromV, area.ToV, area.StepV, area.FromH, area.ToH, area.StepH, gonioscope.TargetDistance);

                    area.DeviceDistance = gridData.Distance;
                    area.DeviceUnit = TORDAVAN.UserClient.Datatypes.UnitType.getUnit(gridData.Unit);
                    GridData croppedgonio = new GridData(gridData, gonioscope);

                    float maxhpos = 0f, maxvpos = 0f, minhpos = 0f, minvpos = 0f;
                    float min = gridData.GetMin(out minhpos, out minvpos);
                    float max = gridData.GetMax(out maxhpos, out maxvpos);
                    area.minValue = min;
                    area.minHPosition = minhpos;
                    area.minVPosition = minvpos;

                    area.maxValue = max;
                    area.maxHPosition = maxhpos;
                    area.maxVPosition = maxvpos;

                    area.Data = gridData.Pack();

                    ((ComplexValue)area)._Synchronize();

                    success = true;
                }
                catch (Exception exc)
                {
                    Log.Error(exc.Message, exc);
                }
            }
            else
            {
                Log.Warn("IntensityDistribution is null");
            }

            return success;
        }

        /// <summary>
        /// Runtime id of this class, parsed from the hidden _ClassIDString constant.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Crops and resamples the distribution to the given window and steps, then fills a
        /// GridData for this instance. As side effects it sets this area's ResultUnit to candela,
        /// Distance to the given distance and TotalFlux to the uncropped distribution's total flux.
        /// </summary>
        public GridData GenerateGridFromIntensityDistributionInclSimulation(IntensityDistribution id, float fromV,
            float toV,
            float stepV, float fromH, float toH, float stepH, float distance)
        {
            GridData data = null;
            ISystemOfPlanes system = null;

            if (id.CoordinateSystem is AAlphaSystem)
            {
                system = new AAlphaSystem();
            }
            else if (id.CoordinateSystem is BBetaSystem)
            {
                system = new BBetaSystem();
            }
            else if (id.CoordinateSystem is CGammaSystem)
            {
                system = new CGammaSystem();
            }
            else if (id.CoordinateSystem is VHSystem)
            {
                system = new VHSystem();
            }

            var hmin = id.PolarAngles.Min;
            var hmax = id.PolarAngles.Max;
            var vmin = id.AzimuthAngles.Min;
            var vmax = id.AzimuthAngles.Max;

            IntensityDistribution croppedDistribution = null;
            try
            {
                //if we can make it into Raw, we do that
                var cropped = CropOperators.CropAzimuthAndPolar(id, fromV, toV, fromH, toH, true);                
                bool changedResolutionRaw = ResolutionOperators.CanChangeRawResolution(cropped, stepV, stepH);
                if (changedResolutionRaw)
                    croppedDistribution = ResolutionOperators.ChangeRawResolution(cropped, stepV, stepH);
                else
                    croppedDistribution = ResolutionOperators.ChangeResolution(cropped, stepV, stepH);
            }
            catch (Exception exc)
            {
                // A crop or resampling failure is only logged. croppedDistribution then stays
                // null, and the grid builder returns null for it.
                Log.Error(exc.Message, exc);
            }

            var originalresultunit = TORDAVAN.UserClient.Datatypes.UnitType.getUnit(this.ResultUnit);
            // The unit handed to the grid builder is always Lux, while the area's own ResultUnit
            // is set to candela on the next line.
            originalresultunit = TORDAVAN.General.Result.ResultUnit.Lux;
            this.ResultUnit = TORDAVAN.UserClient.Datatypes.UnitType.Cd;
            this.Distance = distance;
            double totalflux = id.TotalFlux;
            // The flux is taken from the full input distribution, before cropping.
            this.TotalFlux = (float)totalflux;

            try
            {
                data = CreateGridDataFromIntensityDistribution(croppedDistribution, this.Distance, originalresultunit, 4, false, false);
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            // UpdateMinMax refreshes the grid's stored extremes before GetMax and GetMin read
            // them.
            if (data != null)
            {
                var updated = data.UpdateMinMax();
            }

            float maxhpos = 0f, maxvpos = 0f;
            data.GetMax(out maxhpos, out maxvpos);
            float minhpos = 0f, minvpos = 0f;
            data.GetMin(out minhpos, out minvpos);

            return data;
        }

        /// <summary>
        /// Area-based generation used by the static SetGridData. It crops and resamples only when
        /// needed and otherwise reuses the input distribution as it is. The result unit, distance
        /// and total flux are written onto the given area rather than onto this instance.
        /// </summary>
        public static GridData GenerateGridFromIntensityDistribution(Area area, IntensityDistribution id, float fromV,
            float toV,
            float stepV, float fromH, float toH, float stepH, float distance)
        {
            GridData data = null;
            ISystemOfPlanes system = null;

            if (id.CoordinateSystem is AAlphaSystem)
            {
                system = new AAlphaSystem();
            }
            else if (id.CoordinateSystem is VHSystem)
            {
                system = new VHSystem();
            }
            else if (id.CoordinateSystem is BBetaSystem)
            {
                system = new BBetaSystem();
            }
            else if (id.CoordinateSystem is CGammaSystem)
            {
                system = new CGammaSystem();
            }

            var hmin = id.PolarAngles.Min;
            var hmax = id.PolarAngles.Max;
            var vmin = id.AzimuthAngles.Min;
            var vmax = id.AzimuthAngles.Max;
            var polarAnglesStep=id.PolarAngles.StepSize;
            var azimuthAnglesStep=id.AzimuthAngles.StepSize;
            var datareturn = id;

            IntensityDistribution croppedDistribution = null;
            try
            {
                var cropped = datareturn;
                // Cropping happens whenever the requested window differs from the distribution
                // on some side. A window that matches it exactly is left uncropped.
                if (fromH != hmin || toH != hmax || fromV != vmin || toV != vmax)
                {
                    Log.Info("Cropping distribution");
                    cropped = CropOperators.CropAzimuthAndPolar(id, fromV, toV, fromH, toH, true);
                }

                // Resampling is skipped when both steps match within 0.00001. Example: a polar
                // step of 0.1 and a requested stepH of 0.1000001 are treated as equal; 0.1 against
                // 0.2 triggers resampling.
                if (System.Math.Abs(polarAnglesStep - stepH) > 0.00001 || System.Math.Abs(azimuthAnglesStep - stepV) > 0.00001)
                {
                    Log.Info("changing resolution");
                    //if we can make it into Raw, we do that
                    bool changedResolutionRaw = ResolutionOperators.CanChangeRawResolution(cropped, area.StepV, area.StepH);
                    if (changedResolutionRaw)
                        croppedDistribution = ResolutionOperators.ChangeRawResolution(cropped, area.StepV, area.StepH);
                    else
                        croppedDistribution = ResolutionOperators.ChangeResolution(cropped, area.StepV, area.StepH);
                }
                else
                {
                    // Without a resolution change the (possibly cropped) distribution is used as
                    // it is, so an input already matching the window is passed straight through.
                    croppedDistribution = cropped;
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            var originalresultunit = TORDAVAN.UserClient.Datatypes.UnitType.getUnit(area.ResultUnit);
            // As in the instance version, the grid is built with Lux while the area's ResultUnit
            // is set to candela.
            originalresultunit = TORDAVAN.General.Result.ResultUnit.Lux;
            area.ResultUnit = TORDAVAN.UserClient.Datatypes.UnitType.Cd;
            area.Distance = distance;
            double totalflux = id.TotalFlux;
            area.TotalFlux = (float)totalflux;

            try
            {
                data = CreateGridDataFromIntensityDistribution(croppedDistribution, area.Distance, originalresultunit, 4, false, false);
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            if (data != null)
            {
                var updated = data.UpdateMinMax();
            }

            float maxhpos = 0f, maxvpos = 0f;
            data.GetMax(out maxhpos, out maxvpos);
            float minhpos = 0f, minvpos = 0f;
            data.GetMin(out minhpos, out minvpos);

            return data;
        }


        /// <summary>
        /// Stateless generation: always crops and resamples, builds the grid in Lux at the given
        /// distance (25 by default), and touches no area fields.
        /// </summary>
        public static GridData GenerateGridFromIntensityDistribution(IntensityDistribution id, float fromV, float toV,
            float stepV, float fromH, float toH, float stepH, float distance = 25f)
        {
            GridData data = null;
            ISystemOfPlanes system = null;

            if (id.CoordinateSystem is AAlphaSystem)
            {
                system = new AAlphaSystem();
            }
            else if (id.CoordinateSystem is BBetaSystem)
            {
                system = new BBetaSystem();
            }
            else if (id.CoordinateSystem is CGammaSystem)
            {
                system = new CGammaSystem();
            }
            else if (id.CoordinateSystem is VHSystem)
            {
                system = new VHSystem();
            }

            var hmin = id.PolarAngles.Min;
            var hmax = id.PolarAngles.Max;
            var vmin = id.AzimuthAngles.Min;
            var vmax = id.AzimuthAngles.Max;

            IntensityDistribution croppedDistribution = null;
            try
            {
                //if we can make it into Raw, we do that
                var cropped = CropOperators.CropAzimuthAndPolar(id, fromV, toV, fromH, toH, true);
                bool changedResolutionRaw = ResolutionOperators.CanChangeRawResolution(cropped, stepV, stepH);
                if (changedResolutionRaw)
                    croppedDistribution = ResolutionOperators.ChangeRawResolution(cropped, stepV, stepH);
                else
                    croppedDistribution = ResolutionOperators.ChangeResolution(cropped, stepV, stepH);
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            // The total flux is read but not stored, because there is no area to receive it.
            var originalresultunit = TORDAVAN.General.Result.ResultUnit.Lux;
            double totalflux = id.TotalFlux;

            try
            {
                data = CreateGridDataFromIntensityDistribution(croppedDistribution, distance, originalresultunit, 4, false, false);
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            if (data != null)
            {
                var updated = data.UpdateMinMax();
            }

            float maxhpos = 0f, maxvpos = 0f;
            data.GetMax(out maxhpos, out maxvpos);
            float minhpos = 0f, minvpos = 0f;
            data.GetMin(out minhpos, out minvpos);

            return data;
        }

        /// <summary>
        /// Looks up the "User" entry in the repository root dictionary. It returns null when the
        /// entry is missing or is not a Dictionary.
        /// </summary>
        public static VELNENEX.Core.Dictionary InitUserRoot(VELNENEX.Core.IRepository repo)
        {
            VELNENEX.Core.Dictionary repoRoot = repo.TryGet<VELNENEX.Core.Dictionary>(repo.Root);
            VELNENEX.Core.Dictionary user = repoRoot._Search("User", false) as VELNENEX.Core.Dictionary;
            return user;
        }

        /// <summary>
        /// Full single-shot measurement. It connects the screen camera, ensures all calibrations,
        /// and regenerates the headlamp calibration when the wall offsets derived from a, b, c no
        /// longer match it. It then captures an HDR luminance image, converts it to an AAlpha
        /// distribution, shifts the polar angles by vehicleoffsetD and optionally applies
        /// photometer-head smoothing. Any failure logs and returns null.
        /// </summary>
        public static IntensityDistribution CaptureIntensityDistribution(VELNENEX.Core.IRepository repo, ILaborGoniometer lab, User mainUser, IHaveCameraScreenPhotometryHeadlampCalibrations calibrationset, float maxintegrationtime, float timeratio, int averagecount, float d_position, float s_position, float a, float b, float c, float vehicleoffsetD, float photometerHeadSizeInDegree)

        {
            IntensityDistribution distribution = null;

            // Both the image processing and the conversion to a distribution use this AAlpha
            // coordinate system, so the result is in AAlpha angles.
            ISystemOfPlanes coordinatesystem = new AAlphaSystem();

            try
            {
                ILaborGoniometer lg = lab;
                // Progress is reported to the goniometer lab in steps out of 4, starting at step
                // 0.
                lg._UpdateTime(0, 4);
                // Always uses the fixed screen camera id, whatever Camera id the calling area
                // holds.
                ICameraDevice cameraDevice = GetCamera(lg, screencamid);
                if (cameraDevice == null)
                {
                    Log.Error(string.Format("Cannot connect to camera {0}", cameraDevice));
                    return distribution;
                }

                float OffsetCH = cameraDevice.OffsetCH;
                float cameraheight = OffsetCH - vehicleoffsetD;
                Tools.General.Result cameraResult = lg._GetActualPosition();
                // The cast assumes the lab's position result is a ResultPosition; any other result
                // type throws and ends in the outer catch with a null return.
                ResultPosition cameraPosition = (ResultPosition)cameraResult;
                float H = cameraPosition.X;

                lg._UpdateTime(1, 4);

                // The first check requires the headlamp calibration, so the user may be prompted
                // for it. The headlamp parameters derived below are compared against what this
                // loads.
                if (!CheckCalibrations(mainUser, calibrationset, false))
                {
                    Log.Warn("CheckCalibrations failed");
                    return distribution;
                }


                var originalpoint = new MathNet.Spatial.Euclidean.Point2D(a, b);
                // The headlamp's (a, b) position is rotated by the same vehicleoffsetD that later
                // shifts the polar angles, while c is used unchanged.
                var rotatedAndClonedPoint2D = originalpoint.Rotate(vehicleoffsetD);
                var tempa = rotatedAndClonedPoint2D.X;
                var tempb = rotatedAndClonedPoint2D.Y;
                double tempc = c;
                Log.Info("GOCLLite-Parameters a=" + tempa.ToString("f3") + ", b=" + tempb.ToString("f3") + ", c=" + tempc.ToString("f3"));
                float D = cameraDevice.TestDistance;
                double screenoffsetD = 0.0;
                double screenoffsetY = 0.0;
                double screenoffsetZ = 0.0;
                // The wall offsets are computed with D and carOffsetD both 0, and the camera's
                // TestDistance is used as the screen distance to the origin.
                DSSystem.ComputeWallOffsetDistance(0, 0, tempa, tempb, tempc, D, out screenoffsetD, out screenoffsetY,
                    out screenoffsetZ);

                // Rounding to 4 decimals makes the tolerance comparison below insensitive to tiny
                // floating differences between runs with the same inputs.
                screenoffsetD = Rounding.Round(screenoffsetD, 4);
                screenoffsetY = Rounding.Round(screenoffsetY, 4);
                screenoffsetZ = Rounding.Round(screenoffsetZ, 4);

                bool recalibnecessary = false;
                if (calibrationset.HeadlampCalibration != null)
                {
                    // The axis mapping is deliberate: WallOffsetX is compared with the Y offset,
                    // WallOffsetY with the Z offset, and WallDistance with the distance. Any
                    // difference above 0.0001, or no headlamp calibration at all, forces
                    // regeneration.
                    if (!Rounding.IsCloseTo(calibrationset.HeadlampCalibration.WallOffsetX, screenoffsetY, 0.0001))
                        recalibnecessary = true;
                    if (!Rounding.IsCloseTo(calibrationset.HeadlampCalibration.WallOffsetY, screenoffsetZ, 0.0001))
                        recalibnecessary = true;
                    if (!Rounding.IsCloseTo(calibrationset.HeadlampCalibration.WallDistance, screenoffsetD, 0.0001))
                        recalibnecessary = true;
                }
                else
                {
                    recalibnecessary = true;
                }

                if (recalibnecessary)
                {
                    Log.Info("Recalculating HeadlampCalibration");

                    // The new calibration is built from the screen calibration, the rounded
                    // offsets and the class-wide angularresolution. On a ScreenArea holder this
                    // assignment also re-calibrates an already loaded photometry calibration.
                    calibrationset.HeadlampCalibration = HeadlampCalibrationResult.GenerateHeadlampCalibrationFromParameters(calibrationset.ScreenCalibration, (float)screenoffsetD, (float)angularresolution, (float)screenoffsetY, (float)screenoffsetZ, false, true);
                }

                // A second check, now ignoring the headlamp calibration, makes sure camera, screen
                // and photometry are still present before capture. If it fails, the method ends
                // with null.
                if (!CheckCalibrations(mainUser, calibrationset, true)) return distribution;

                // HDR capture limited by maxintegrationtime, with timeratio and averagecount
                // passed straight to the device.
                LuminanceImage cameraimage = cameraDevice.CaptureHDRLuminanceImage(maxintegrationtime, timeratio, averagecount);
                if (cameraimage == null)
                {
                    Log.Warn("cameraimage==null");
                    return distribution;
                }

                // Waits on the headlamp calibration before it is handed to the image processing
                // below.
                calibrationset.HeadlampCalibration.WaitForComputation();

                Log.Info("Processing luminance image");
                // The L2I switches are set again right before processing, so image saving stays
                // off here even if SaveImages was set on an area.
                ELVIFEN.L2I.L2I.SaveImages = false;
                ELVIFEN.L2I.L2I.Multithreading = true;

                Mat procresult = null;
                IntensityDistribution radiance = null;

                // One L2I call combines the luminance image with all four calibrations. The
                // resulting Mat is then converted into a distribution on the headlamp
                // calibration's angular grid.
                procresult = ELVIFEN.L2I.L2I.ProcessLuminanceImage(cameraimage, calibrationset.CameraCalibration,
                    calibrationset.ScreenCalibration, calibrationset.HeadlampCalibration,
                    calibrationset.PhotometryCalibration, coordinatesystem, ELVIFEN.L2I.L2I.SaveImages);

                if (procresult == null)
                {
                    Log.Warn("proc_result==null");
                    return distribution;
                }

                radiance = ELVIFEN.L2I.L2I.Mat2Distribution(procresult, calibrationset.HeadlampCalibration, coordinatesystem);


                if (radiance == null)
                {
                    Log.Warn("raw==null");
                    return distribution;
                }

                Log.Info("Rotating resulting intensity distribution");
                // Only the polar angles are shifted by vehicleoffsetD. The azimuth angles and the
                // intensity table are reused unchanged in the new distribution.
                var rotatedresult = new IntensityDistribution(radiance.CoordinateSystem, radiance.AzimuthAngles,
                    RotateAngleList(radiance.PolarAngles, vehicleoffsetD), radiance.DIntensities);
                radiance = rotatedresult;
                var resultdistribution = radiance;

                // Smoothing runs only when the photometer head covers more than one calibration
                // step; otherwise the rotated distribution is returned as it is.
                if (photometerHeadSizeInDegree > calibrationset.HeadlampCalibration.AngularResolution)
                {
                    Log.Info($"PhotometerheadCorrection with {photometerHeadSizeInDegree}°");
                    //photometerHeadSizeInDegree is in degrees, so we have to scale it up to the calibrated resolution
                    double totalSmoothingRadius = photometerHeadSizeInDegree / calibrationset.HeadlampCalibration.AngularResolution;

                    // Example: a 0.5° head with a 0.01° calibration resolution gives a radius of
                    // 50. The int cast truncates, so 0.015° with 0.01° gives 1.
                    var smoothedresult = SmoothingOperators.PhotometerSmoothing(radiance, (int)totalSmoothingRadius);
                    resultdistribution = smoothedresult;
                }

                distribution = resultdistribution;
                Log.Info("GetIntensityDistribution completed");
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }

            // Null unless every stage above succeeded.
            return distribution;
        }

        /// <summary>
        /// Adds rotationangle to every angle and rounds each sum to the largest number of decimal
        /// places found in the step size and in the first, middle and last angles. This keeps the
        /// shifted list free of float noise such as 11.750000000001. The list must not be empty,
        /// because First and Last are read.
        /// </summary>
        public static AngleList RotateAngleList(AngleList original_angles, float rotationangle)
        {
            var angles = original_angles.ToArray();
            var countdecimals_stepsize = Rounding.GetNumberOfDecimalPlaces((decimal)original_angles.StepSize);
            var countdecimals_first = Rounding.GetNumberOfDecimalPlaces((decimal)angles.First());
            var countdecimals_last = Rounding.GetNumberOfDecimalPlaces((decimal)angles.Last());
            // Only these four sample values set the precision; decimals that appear in other
            // entries or in rotationangle itself are not counted.
            var countdecimals_mid = Rounding.GetNumberOfDecimalPlaces((decimal)angles[angles.Length / 2]);
            int countdecimalplaces =
                Math.Max(countdecimals_stepsize, Math.Max(countdecimals_mid, Math.Max(countdecimals_first, countdecimals_last)));

            double[] angles_new = new double[angles.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                // Example: angles -10.25 to 10.25 with step 0.05 give 2 decimals, and a rotation
                // of 1.5 maps them to -8.75 to 11.75 rounded to 2 places.
                angles_new[i] = Math.Round((angles[i] + rotationangle), countdecimalplaces);
            }

            // A new AngleList is built from the shifted values; the original list is only read.
            AngleList rotated = new AngleList(angles_new);
            return rotated;
        }
    }
}
