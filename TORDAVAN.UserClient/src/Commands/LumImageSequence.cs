/*
 * Turns horizontal and vertical angle ranges into a grid of goniometer positions and captures one
 * HDR luminance image per position, saving each to a .pf file whose name comes from a placeholder
 * template. GenerateSequencePositions walks the grid row by row and gives each point a running
 * index and a file name through FormatPlaceholder. Execute uses that list to move the goniometer,
 * capture with the selected camera and save. The placeholder values sit in a static dictionary
 * that all instances share, and each generation overwrites it point by point before the name is
 * formatted. LuminanceUniformity computes a high-to-low ratio from the positive results of the
 * PointOnLicensePlate commands in its parent command list.
 */
using ELVIFEN.GeneralPhotometry.Spatial;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// </summary>
    /// <remarks></remarks>
	public class LumImageSequence : Command
	{

        /// <summary>
        /// On first access through _prop_Camera, this Guid is handed to _CreateProperty and the
        /// created property is cached in _m_prop_Camera. Every other _fieldID_ / _m_prop_ pair
        /// below works the same way.
        /// </summary>
        public static readonly Guid _fieldID_Camera = new Guid("32bc5995-5fc1-4b61-8be6-41862b8f039b");
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Camera;
        /// <summary>
        /// The _ClassID field is parsed from this string.
        /// </summary>
        public const string _ClassIDString = "42ae3c2f-2d26-4d80-b4d2-fa739a9fc2ee";

        /// <summary>
        /// HMin, HMax and HStep give the horizontal range and VMin, VMax and VStep the vertical
        /// one. GenerateSequencePositions normalises local copies of the steps and leaves these
        /// stored values unchanged.
        /// </summary>
        public static readonly Guid _fieldID_HMin = new Guid("d02b94de-1e90-455b-8cf1-e28147339d86");
        private VELNENEX.Core.IValueProperty<float> _m_prop_HMin;
        public static readonly Guid _fieldID_HMax = new Guid("57f8f1c8-f492-49ee-a24f-c545743f210b");
        private VELNENEX.Core.IValueProperty<float> _m_prop_HMax;
        public static readonly Guid _fieldID_HStep = new Guid("b4160ec0-a015-434c-b422-01a76d82c523");
        private VELNENEX.Core.IValueProperty<float> _m_prop_HStep;
        public static readonly Guid _fieldID_VMin = new Guid("dd9f7d1e-630c-4d10-b1d4-21b2130d726a");
        private VELNENEX.Core.IValueProperty<float> _m_prop_VMin;
        public static readonly Guid _fieldID_VMax = new Guid("31d18235-f825-48f7-9b8b-ef1c76b6f615");
        private VELNENEX.Core.IValueProperty<float> _m_prop_VMax;
        public static readonly Guid _fieldID_VStep = new Guid("3a12453e-e104-40ee-951b-4f28f9af485a");
        private VELNENEX.Core.IValueProperty<float> _m_prop_VStep;
        public static readonly Guid _fieldID_MinExposure = new Guid("6702e42a-ecb9-4a8d-b142-181d358f7b8f");
        private VELNENEX.Core.IValueProperty<float> _m_prop_MinExposure;
        /// <summary>
        /// MaxExposure and TimeRatio are passed to the camera's HDR capture in Execute, together
        /// with ModulationFrequency.
        /// </summary>
        public static readonly Guid _fieldID_MaxExposure = new Guid("942810d4-8698-419f-b94a-703b25c1d0af");
        private VELNENEX.Core.IValueProperty<float> _m_prop_MaxExposure;
        public static readonly Guid _fieldID_TimeRatio = new Guid("c2e88d96-55fa-4d74-b6f7-e4ecd848a951");
        private VELNENEX.Core.IValueProperty<float> _m_prop_TimeRatio;
        /// <summary>
        /// FilePrefix fills the {Prefix} placeholder. Filename is the name template, and an empty
        /// or whitespace value falls back to a built-in default template.
        /// </summary>
        public static readonly Guid _fieldID_FilePrefix = new Guid("e77e636c-c82d-4869-ad51-08cd7f457cb0");
        private VELNENEX.Core.IValueProperty<string> _m_prop_FilePrefix;
        public static readonly Guid _fieldID_Filename = new Guid("90845898-8be6-44a7-87bd-4c4305308767");
        private VELNENEX.Core.IValueProperty<string> _m_prop_Filename;

        public static readonly Guid _fieldID_ModulationFrequency = new Guid("86cd3f2d-e91e-4425-8ebc-530f11c1cdaa");
        private VELNENEX.Core.IValueProperty<float> _m_prop_ModulationFrequency;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        /// <summary>
        /// The property object is created on the first read and then reused. The setter replaces
        /// that property object itself, while the Camera setter below writes only its value.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Camera { get { if (_m_prop_Camera is null) _CreateProperty(_fieldID_Camera, ref _m_prop_Camera); return _m_prop_Camera; } set => _m_prop_Camera = value; }
        /// <summary>
        /// 
        /// </summary>
        public VELNENEX.Core.ObjectID Camera { get => _prop_Camera.Value; set => _prop_Camera.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_HMin { get { if (_m_prop_HMin is null) _CreateProperty(_fieldID_HMin, ref _m_prop_HMin); return _m_prop_HMin; } set => _m_prop_HMin = value; }
        /// <summary>
        /// 
        /// </summary>
        public float HMin { get => _prop_HMin.Value; set => _prop_HMin.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_HMax { get { if (_m_prop_HMax is null) _CreateProperty(_fieldID_HMax, ref _m_prop_HMax); return _m_prop_HMax; } set => _m_prop_HMax = value; }
        /// <summary>
        /// 
        /// </summary>
        public float HMax { get => _prop_HMax.Value; set => _prop_HMax.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_HStep { get { if (_m_prop_HStep is null) _CreateProperty(_fieldID_HStep, ref _m_prop_HStep); return _m_prop_HStep; } set => _m_prop_HStep = value; }
        /// <summary>
        /// 
        /// </summary>
        public float HStep { get => _prop_HStep.Value; set => _prop_HStep.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_VMin { get { if (_m_prop_VMin is null) _CreateProperty(_fieldID_VMin, ref _m_prop_VMin); return _m_prop_VMin; } set => _m_prop_VMin = value; }
        /// <summary>
        /// 
        /// </summary>
        public float VMin { get => _prop_VMin.Value; set => _prop_VMin.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_VMax { get { if (_m_prop_VMax is null) _CreateProperty(_fieldID_VMax, ref _m_prop_VMax); return _m_prop_VMax; } set => _m_prop_VMax = value; }
        /// <summary>
        /// 
        /// </summary>
        public float VMax { get => _prop_VMax.Value; set => _prop_VMax.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_VStep { get { if (_m_prop_VStep is null) _CreateProperty(_fieldID_VStep, ref _m_prop_VStep); return _m_prop_VStep; } set => _m_prop_VStep = value; }
        /// <summary>
        /// 
        /// </summary>
        public float VStep { get => _prop_VStep.Value; set => _prop_VStep.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MinExposure { get { if (_m_prop_MinExposure is null) _CreateProperty(_fieldID_MinExposure, ref _m_prop_MinExposure); return _m_prop_MinExposure; } set => _m_prop_MinExposure = value; }
        /// <summary>
        /// 
        /// </summary>
        public float MinExposure { get => _prop_MinExposure.Value; set => _prop_MinExposure.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_MaxExposure { get { if (_m_prop_MaxExposure is null) _CreateProperty(_fieldID_MaxExposure, ref _m_prop_MaxExposure); return _m_prop_MaxExposure; } set => _m_prop_MaxExposure = value; }
        /// <summary>
        /// 
        /// </summary>
        public float MaxExposure { get => _prop_MaxExposure.Value; set => _prop_MaxExposure.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<float> _prop_TimeRatio { get { if (_m_prop_TimeRatio is null) _CreateProperty(_fieldID_TimeRatio, ref _m_prop_TimeRatio); return _m_prop_TimeRatio; } set => _m_prop_TimeRatio = value; }
        /// <summary>
        /// 
        /// </summary>
        public float TimeRatio { get => _prop_TimeRatio.Value; set => _prop_TimeRatio.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<string> _prop_FilePrefix { get { if (_m_prop_FilePrefix is null) _CreateProperty(_fieldID_FilePrefix, ref _m_prop_FilePrefix); return _m_prop_FilePrefix; } set => _m_prop_FilePrefix = value; }
        /// <summary>
        /// 
        /// </summary>
        public string FilePrefix { get => _prop_FilePrefix.Value; set => _prop_FilePrefix.Value = value; }
        public virtual VELNENEX.Core.IValueProperty<string> _prop_Filename { get { if (_m_prop_Filename is null) _CreateProperty(_fieldID_Filename, ref _m_prop_Filename); return _m_prop_Filename; } set => _m_prop_Filename = value; }
        /// <summary>
        /// 
        /// </summary>
        public string Filename { get => _prop_Filename.Value; set => _prop_Filename.Value = value; }
        /// <summary>
        /// Lazily created like the others. Its value is the last argument of the HDR capture in
        /// Execute.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_ModulationFrequency { get { if (_m_prop_ModulationFrequency is null) _CreateProperty(_fieldID_ModulationFrequency, ref _m_prop_ModulationFrequency); return _m_prop_ModulationFrequency; } set => _m_prop_ModulationFrequency = value; }
        public float ModulationFrequency { get => _prop_ModulationFrequency.Value; set => _prop_ModulationFrequency.Value = value; }

        public LumImageSequence(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Subscribes SequenceChanged to the name and angle properties so the position list is
        /// regenerated after each edit. It uses the backing fields rather than the _prop_ getters,
        /// so it creates no properties. All subscriptions share one try block, so an exception on
        /// any of them is logged and skips the ones after it.
        /// </summary>
        private void RegisterEvents()
        {
            try
            {
                ((INotificationProperty)_m_prop_FilePrefix).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_Filename).ValueChanged += SequenceChanged;

                ((INotificationProperty)_m_prop_HMin).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_HMax).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_HStep).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_VMin).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_VMax).ValueChanged += SequenceChanged;
                ((INotificationProperty)_m_prop_VStep).ValueChanged += SequenceChanged;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adds no checks of its own. Out-of-range steps are instead normalised when positions are
        /// generated.
        /// </summary>
        public override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            base.ValidateInput(laboratory, visited);
        }

        /// <summary>
        /// Matches a brace-delimited name such as {Prefix}, with the name in group 1. The name must
        /// be non-empty and contain no closing brace, so a literal {} is left as it is.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex re = new Regex(@"\{([^\}]+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Regenerating the list checks every target file on disk. allExists ends true if at least
        /// one of those files already exists.
        /// </summary>
        private void SequenceChanged(VELNENEX.Core.IPropertyBase sender, ValueChangedEventArgs e)
        {
            List<SequencePosition> positions = GenerateSequencePositions();
            IEnumerable<bool> exists = from s in positions select s.FileExists;
            bool allExists = false;
            for (int i = 0; i < exists.Count(); i++)
                allExists |= exists.ElementAt(i);
        }
        /// <summary>
        /// The vertical angle is the outer loop and the horizontal angle the inner one. Each point
        /// gets a running index starting at 1, a formatted file name and an on-disk existence flag.
        /// Calling this overwrites the Prefix, H, V and Sequence entries of the shared placeholder
        /// dictionary.
        /// </summary>
        private List<SequencePosition> GenerateSequencePositions()
        {
            List<SequencePosition> retVal = new();

            float hMin = HMin;
            float hMax = HMax;
            float hStep = HStep;
            float vMin = VMin;
            float vMax = VMax;
            float vStep = VStep;

            // Each step is made positive, raised to at least 0.01, then given the sign of the
            // range's direction. For example, HStep -2 with HMin 10 and HMax 0 becomes 2 and then
            // -2. HStep 0 becomes 0.01, so the loop always advances.
            if (hStep < 0) hStep = -hStep;
            if (hStep < 0.01) hStep = 0.01f;
            if (hMin > hMax) hStep = -hStep;

            if (vStep < 0) vStep = -vStep;
            if (vStep < 0.01) vStep = 0.01f;
            if (vMin > vMax) vStep = -vStep;

            string imageName = Filename;
            if (string.IsNullOrWhiteSpace(imageName))
            {
                imageName = @"{AppData}\ELVIFEN\SoLiT\LuminanceImages\{Prefix}_{Sequence}_{H}_{V}.pf";
            }
            else
            {
                // A given Filename keeps its folder and placeholders but gets the .pf extension.
                // For example, {Prefix}_{H}.tif becomes {Prefix}_{H}.pf, and a name without an
                // extension gets .pf appended.
                imageName = System.IO.Path.ChangeExtension(imageName, ".pf");
            }

            // Remove followed by Add overwrites the entry, whereas Add alone would throw on the
            // existing key. The dictionary is static, so the new value is what every instance sees
            // until the next overwrite.
            m_Placeholder.Remove("Prefix");
            m_Placeholder.Add("Prefix", FilePrefix);
            // idx numbers points across all rows and also caps the grid: both loops stop once it
            // reaches 10000, so at most 9999 points are produced.
            int idx = 1;

            bool bContinue = true;
            // Each angle is computed from its start and step count in decimal instead of being
            // accumulated in float, so the last point is not missed through rounding.
            int iv = 0;
            // A row runs while v has not passed vMax in the direction of vStep. When vMin equals
            // vMax, exactly one row is produced.
            for (float v = vMin; bContinue && ((idx < 10000) && ((0 < vStep && v <= vMax) || (0 > vStep && v >= vMax))); v = (float)((decimal)vMin + ++iv * (decimal)vStep))
            {
                m_Placeholder.Remove("V");
                // Numbers are written with '.' as the decimal separator whatever the current
                // culture, so 12.5 stays 12.5 and never becomes 12,5.
                m_Placeholder.Add("V", v.ToString(m_DotNumberFormat));
                int ih = 0;
                float hLast = hMin;
                // ++idx runs after each point, so the first point gets index 1 and the index keeps
                // counting across rows.
                for (float h = hMin; bContinue && ((idx < 10000) && ((0 < hStep && h <= hMax) || (0 > hStep && h >= hMax))); ++idx, h = (float)((decimal)hMin + ++ih * (decimal)hStep))
                {
                    hLast = h;
                    m_Placeholder.Remove("H");
                    m_Placeholder.Add("H", h.ToString(m_DotNumberFormat));
                    m_Placeholder.Remove("Sequence");
                    // The index is zero-padded to four digits, so index 7 gives 0007.
                    m_Placeholder.Add("Sequence", idx.ToString("0000"));
                    // For example, with the default template, prefix Lum, index 3, H 10 and V 5,
                    // the name is the AppData folder followed by
                    // ELVIFEN\SoLiT\LuminanceImages\Lum_0003_10_5.pf.
                    string filename1 = FormatPlaceholder(imageName, m_Placeholder);
                    // This existence flag reflects the moment of generation only. Execute checks
                    // the file again just before saving.
                    bool exists1 = new System.IO.FileInfo(filename1).Exists;
                    retVal.Add(new SequencePosition() { H = h, V = v, Filename = filename1, FileExists = exists1 });
                }
                 // Starts the next row at the last H reached in this row and negates the step,
                 // which makes the next row run back toward where this row started.
                 float h1 = hMin;
                // For example, H from 0 to 9 with step 5 gives 0, 5 in the first row, then 5, 0,
                // then 0, 5. A row turns at the last point inside the range, not at HMax itself.
                hMin = hLast;
                hMax = h1;
                hStep = -hStep;
            }
            var retVal2 = retVal;

            return retVal2;
        }

        /// <summary>
        /// Replaces each {name} in str. {Measurement} becomes the Name of the nearest Measurement
        /// among the parent and the parent's parent, and any other name becomes its value in
        /// placeholder. A null dictionary returns str unchanged. An unknown name or a failed lookup
        /// is logged as a warning and replaced by an empty string, so the result can silently lose
        /// a path segment.
        /// </summary>
        public string FormatPlaceholder(string str, IDictionary<string, string> placeholder)
        {
            return placeholder is null ? str : re.Replace(str, (match) =>
            {
                string s = "";
                try
                {
                    // The search climbs at most two levels. If neither the parent nor its parent
                    // is a Measurement, s stays empty.
                    if (match.Groups[1].Value == "Measurement")
                    {
                        var obj = ((VELNENEX.Core.IObjectAccess)_Repository.BaseRepository).TryGet<VELNENEX.Core.Object>(Parent);
                        if (obj is Measurement)
                        {
                            s = (obj as Measurement).Name;
                        }
                        else
                        {
                            obj = ((VELNENEX.Core.IObjectAccess)_Repository.BaseRepository).TryGet<VELNENEX.Core.Object>(obj.Parent);
                            if (obj is Measurement)
                            {
                                s = (obj as Measurement).Name;
                            }
                        }
                    }
                    else
                    {
                        // The dictionary indexer throws KeyNotFoundException for a missing name,
                        // and the catch below turns that into an empty replacement.
                        s = placeholder[match.Groups[1].Value];
                    }
                }
                catch (Exception excp)
                {
                    Log.Warn(excp);
                    s = "";
                }
                return s;
            });
        }

        /// <summary>
        /// Shared by every instance and filled with defaults by the static constructor.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> m_Placeholder = new System.Collections.Generic.Dictionary<string, string>(8);
        private static System.Globalization.NumberFormatInfo m_DotNumberFormat;
        /// <summary>
        /// Runs once, when the type is first used. It sets default values and resolves the Desktop
        /// and AppData folders of the current user at that moment.
        /// </summary>
        static LumImageSequence()
        {
            m_Placeholder.Add("H", "0.0");
            m_Placeholder.Add("V", "0.0");
            m_Placeholder.Add("Sequence", "0000");
            m_Placeholder.Add("Prefix", "Lum");
            m_Placeholder.Add("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            m_Placeholder.Add("AppData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            m_Placeholder.Add("Measurement", "Measurement");

            // Only the decimal separator is set on this fresh NumberFormatInfo, so formatted
            // numbers do not depend on the thread culture.
            m_DotNumberFormat = new NumberFormatInfo();
            m_DotNumberFormat.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Resolves and connects the camera, enters the executing state, points the goniometer's
        /// measure device at the camera, then moves, captures and saves at each generated position.
        /// A missing or unconnectable camera returns csError before StartExecuting is called.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            bool success = true;
            // Camera holds only an ObjectID. The device the laboratory resolves for it must
            // implement ICameraDevice, or the command fails.
            var camera = labor._PhysicalDevice<VELNENEX.Core.Object>(Camera) as ICameraDevice;
            if (camera == null)
            {
                Log.WarnFormat("WARNING:  ({0}.Execute) Camera ID : {1}  not found", this.GetType().Name, Camera);
                return CommandState.csError;
            }

            if (!camera.IsConnected)
            {
                if (!camera.CameraConnect())
                {
                    Log.Error($"Cannot connect to camera {camera}");
                    m_ExecuteState = CommandState.csError;
                    return CommandState.csError;
                }
            }

            // If StartExecuting returns false, nothing is captured and StopExecuting's result is
            // returned directly.
            if (StartExecuting(labor))
            {
                ObjectID logical = ObjectID.Null;
                ILaborGoniometer gonio = labor as ILaborGoniometer;
                if (gonio != null)
                {
                    logical = gonio.LogicalDevice;
                    // The goniometer's measure device is temporarily switched to the camera. The
                    // previous logical device is kept so it can be restored after the loop; it is
                    // also restored on the early return for a null image.
                    gonio._SetMeasureDevice(Camera, ObjectID.Null);
                }

                bool b = true;
                // Positions and file names are generated once here, so the whole run uses the
                // property values as they were at this moment.
                var positions = GenerateSequencePositions();

                for (var i = 0; i < positions.Count; i++)
                {
                    var pos = positions[i];
                    bool saved = false;

                    Log.Debug(string.Format("gonio._GotoPosition({0}, {1});", pos.H, pos.V));
                    // gonio is null when labor is not an ILaborGoniometer; the capture then
                    // happens without moving.
                    gonio?._GotoPosition(pos.H, pos.V);
                    // Only MaxExposure, TimeRatio and ModulationFrequency come from properties;
                    // the literal arguments 1 and 10 are fixed.
                    var img = camera.CaptureHDRLuminanceImage(MaxExposure, TimeRatio, 1, 10 , ModulationFrequency);
                    // A null image ends the whole run at once. The remaining positions are
                    // skipped, and this path does not set m_ExecuteState to csDone or csAbort.
                    if (img == null)
                    {
                        Log.Warn("LuminanceImage is null");
                        if (gonio != null && logical.IsValid()) gonio._SetMeasureDevice(logical, ObjectID.Null);
                        return StopExecuting(labor);
                    }

                    Log.Debug($"Checking that all directories of {pos.Filename} do exist");
                    // The image is saved only when the target directory passes both the existence
                    // and the writability check. Otherwise saved stays false for this position and
                    // the loop moves on.
                    if (Tools.General.IO.PathHelper.CheckDirectoryExists(pos.Filename, false))
                    {
                        var imgDestination = pos.Filename;
                        if (Tools.General.IO.PathHelper.IsDirectoryWritable(imgDestination, false))
                        {
                            if ((new System.IO.FileInfo(imgDestination)).Directory.Exists)
                            {
                                // The file is checked again because it may have appeared since
                                // generation. An existing file is deleted first, so the new
                                // capture replaces it.
                                bool bErase = new System.IO.FileInfo(imgDestination).Exists;
                                try
                                {
                                    if (bErase)
                                    {
                                        System.IO.File.Delete(imgDestination);
                                    }
                                    Log.InfoFormat("INFO: (" + this.GetType().Name + ".Execute) Save camera image : " + camera.Name + " to " + imgDestination);
                                    // save luminance image
                                    saved = camera.SaveCapturedLuminanceOrColorImage(imgDestination);
                                }
                                catch (Exception ex)
                                {
                                    // A failed delete or save is logged and leaves saved false.
                                    // The loop then continues with the next position.
                                    Log.Error(ex.Message, ex);
                                }
                            }
                        }
                        else
                        {
                            Log.Warn($"the target directory {new System.IO.FileInfo(pos.Filename).Directory} does not exist");
                        }
                    }
                    else
                    {
                        Log.Warn($"the target directory {new System.IO.FileInfo(pos.Filename).Directory} does not exist");
                    }
                    b &= saved;
                }
                // Every position must be saved for csDone; a position that was skipped or failed
                // anywhere in the loop gives csAbort.
                success = b;
                if (success) m_ExecuteState = CommandState.csDone; else m_ExecuteState = CommandState.csAbort;
                // The earlier measure device is restored only if the goniometer reported a valid
                // one; otherwise the camera stays set.
                if (gonio != null && logical.IsValid()) gonio._SetMeasureDevice(logical, ObjectID.Null);
            }
            return StopExecuting(labor);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <remarks></remarks>
	public class LuminanceUniformity : MeasureCommand
    {

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// _ClassIDString is a const, so _ClassID gets its value even though it is declared first.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        public const string _ClassIDString = "a86dab1d-8249-4ce9-94a5-71de767f65d6";

        public LuminanceUniformity(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }
        #region IValueProperty<float> prop_Uniformity

        public static readonly Guid _fieldID_Uniformity = new Guid("d08409fa-5f69-4aa1-b5f9-4acc0448a6bb");
        #endregion
        private IValueProperty<float> _m_prop_Uniformity;
        /// <summary>
        /// Requires a goniometer laboratory and returns csError otherwise. In the executing state
        /// it reads the moving-table offset, calls _GotoXYZrelPosition with all zeros and marks the
        /// command done. It produces no measurement value itself.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(TORDAVAN.UserClient.Devices.ILaboratory labor)
        {
            var laborG = labor as TORDAVAN.UserClient.Devices.ILaborGoniometer;
            if (laborG == null)
            {
                return CommandState.csError;
            }
            if (StartExecuting(laborG))
            {
                laborG._ReadMovingTableOffset();
                laborG._GotoXYZrelPosition( 0, 0, 0);
                m_ExecuteState = CommandState.csDone;
            }

            return StopExecuting(labor);
        }
        /// <summary>
        /// Works on the positive maxResult values, evaluated for target, of the PointOnLicensePlate
        /// commands in the parent ListOfCommands. Returns 0 when there is no parent, the parent is
        /// not a ListOfCommands, or no result is positive.
        /// </summary>
        public float _func_LuminanceUniformity(VELNENEX.Core.IDependenceTarget target)
        {
            float retVal = 0.0F;
            if (Parent.IsNull()) return retVal;
            var obj = _Repository.TryGetObject(Parent);
            if (obj is null) return retVal;
            var cmds = obj.ObjectValue as ListOfCommands;
            if (cmds is null) return retVal;

            var eval = cmds._prop_Commands.GetValue(target);
            int count = eval.Count;
            // find min and max Value;
            ObjectID pOnLiPlMax = ObjectID.Null;
            ObjectID pOnLiPlMin = ObjectID.Null;
            // pOnLiPlMaxResult tracks the smallest positive value, with pOnLiPlMax as that
            // command's ID. pOnLiPlMinResult tracks the largest, with pOnLiPlMin as its ID.
            float pOnLiPlMaxResult = float.MaxValue;
            float pOnLiPlMinResult = 0.0F;
            for (int i = 0; i < count; ++i)
            {
                var obj1 = eval[i];
                if (obj1 is null || obj1.Value.IsNull()) continue;
                var r = _Repository.TryGetObject(obj1.Value);
                if (r is null) continue;
                var pOnLiPl = r.ObjectValue as PointOnLicensePlate;
                if (pOnLiPl == null) continue;

                float f = pOnLiPl._prop_maxResult.GetValue(target);
                // Zero and negative results are ignored in both passes. On equal values the
                // command found first is kept.
                if (0 < f)
                {
                    if (f < pOnLiPlMaxResult)
                    {
                        pOnLiPlMax = obj1.Value;
                        pOnLiPlMaxResult = f;
                    }
                    if (pOnLiPlMinResult < f)
                    {
                        pOnLiPlMin = obj1.Value;
                        pOnLiPlMinResult = f;
                    }
                }
            }
            // With no positive result the sentinel is reset to 0, which later makes the function
            // return 0.
            if (pOnLiPlMaxResult.Equals(float.MaxValue)) pOnLiPlMaxResult = 0.0F;

            // find min and max Value;
            float min = float.MaxValue;
            float max = 0.0F;
            // The second pass skips the two commands chosen above, matched by ID, and takes the
            // smallest and largest of the remaining results. These are the second-lowest and
            // second-highest values.
            for (int i = 0; i < count; ++i)
            {
                var obj1 = eval[i];
                if (obj1 is null || obj1.Value.IsNull()) continue;
                if (obj1.Value.Equals(pOnLiPlMax)) continue;
                if (obj1.Value.Equals(pOnLiPlMin)) continue;
                var r = _Repository.TryGetObject(obj1.Value);
                if (r is null) continue;
                var pOnLiPl = r.ObjectValue as PointOnLicensePlate;
                if (pOnLiPl == null) continue;

                float f = pOnLiPl._prop_maxResult.GetValue(target);
                if (0 < f)
                {
                    if (f < min)
                        min = f;
                    if (max < f)
                        max = f;
                }
            }
            // With fewer than three usable results the second pass finds nothing, and each extreme
            // is then paired with itself.
            if (min.Equals(float.MaxValue)) min = pOnLiPlMaxResult;
            if (max.Equals(0.0F)) max = pOnLiPlMinResult;
            // For example, results 2, 4, 5, 8 give a low of (2 + 4) / 2 = 3 and a high of (8 + 5)
            // / 2 = 6.5, so the function returns about 2.17. Results 2 and 8 give 8 / 2 = 4, and a
            // single result gives 1.
            pOnLiPlMaxResult = (pOnLiPlMaxResult + min) / 2.0F;
            pOnLiPlMinResult = (pOnLiPlMinResult + max) / 2.0F;

            // The high average is never below the low one, so any non-zero result is at least 1.
            if (0.0F < pOnLiPlMaxResult) retVal = pOnLiPlMinResult / pOnLiPlMaxResult;
            return retVal;
        }
        /// <summary>
        /// Created lazily through _CreateProperty and cached, like the other properties.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Uniformity { get { if (_m_prop_Uniformity is null) _CreateProperty(_fieldID_Uniformity, ref _m_prop_Uniformity); return _m_prop_Uniformity; } set => _m_prop_Uniformity = value; }
        public float Uniformity { get => _prop_Uniformity.Value; set => _prop_Uniformity.Value = value; }
    }
}
