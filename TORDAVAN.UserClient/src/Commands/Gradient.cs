/*
 * Gradient is a scan command that, on a goniometer, measures one scan, smooths it and hands it to
 * a cutoff type chosen from the repository, which yields a sharpness value and the cutoff
 * position. It then measures a single point offset from that cutoff. Execute drives the device and
 * stores the packed raw scan in Data. _CalculateGradient does the evaluation; it is shared with
 * RecalcGradient, which reruns it when the cutoff type, smoothing or Pollack factor changes. The
 * cached m_Scan links the two paths: Execute fills it, and RecalcGradient unpacks it from Data
 * when it is still null. Each setting and result is a lazily created property keyed by its field
 * Guid.
 */
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Types = VELNENEX.Core.Types;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Class representing GradientMeasurement data.
    /// </summary>
    public class Gradient : Scan
    {
        #region Trace
        /// <summary>
        /// Logger for this class; it writes only the info message logged when the gradient
        /// calculation fails in Execute.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Local Scan Data
        /// </summary>
        private ScanData m_Scan = null;

        #region Static Properties
        /// <summary>
        /// Gradient class identifier.
        /// </summary>
        public const string _ClassIDString = "7e4117e5-4711-c1a5-0108-000000000001";
        /// <summary>
        /// Shared Gradient class identifier.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        #endregion

        /// <summary>
        /// Create a new empty instance of Gradient.Gradient.
        /// </summary>
        /// <param name="parent">Value property of type Gradient.Gradient.</param>
        public Gradient(IComplexProperty parent)
            : base(parent)
        {
            // Starts with no cached scan, so the first RecalcGradient call unpacks the scan from
            // Data.
            m_Scan = null;
        }
        /// <summary>
        /// Adds nothing to the base initialization; the change handlers are wired later, in
        /// _InitPhase2.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        /// <summary>
        /// Runs after base phase-2 initialization and hooks the recalculation to changes of the
        /// gradient settings.
        /// </summary>
        public override void _InitPhase2()
        {
            base._InitPhase2();
            // Handlers are attached only in a user application; otherwise changing a setting
            // leaves Sharpness and the cutoff positions as they are.
            if (_Application != null && _Application._IsUserApplication)
            {
                // Only these three settings trigger a recalculation; changing TestWidth does not,
                // although _CalculateGradient uses it.
                _prop_CutoffType.ValueChanged += GradientSettingsChanged;
                _prop_Smooth.ValueChanged += GradientSettingsChanged;
                _prop_PollackFFactor.ValueChanged += GradientSettingsChanged;
            }
        }

        /// <summary>
        /// Ignores the sender and the event data; any of the three watched settings causes the same
        /// full recalculation.
        /// </summary>
        private void GradientSettingsChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
            RecalcGradient();
        }

        /// <summary>
        /// Re-evaluates the stored scan without touching the device, so only Sharpness and the
        /// cutoff positions change. The side-scan differences and the measured point keep the
        /// values from the last Execute.
        /// </summary>
        private void RecalcGradient()
        {
            // The cached scan is reused across recalculations. It is rebuilt from the packed Data
            // only when nothing is cached, for example after the command was loaded rather than
            // executed.
            if (null == m_Scan) // scan not available
            {
                // The 'as' cast leaves m_Scan null when the unpacked block is not ScanData.
                m_Scan = BlockData.TryUnpack(Data, Scope) as ScanData;
            }
            // try recalc
            float sharpness; // sharpness value
            float xp;        // x position of sharpness cutoff
            float yp;        // y position of sharpness cutoff
            // Unlike Execute, this evaluates m_Scan directly rather than a copy built with the
            // goniometer's scope.
            if (_CalculateGradient(m_Scan, Smooth, out sharpness, out xp, out yp))
            {
                // write results back
                Sharpness = sharpness;
                // On failure the previous results stay in place, because the zeroed outputs are
                // not written back.
                CutoffHposition = xp;
                CutoffVposition = yp;
            }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override ObjectID Execute(ILaboratory labor)
        {
            // Only a goniometer laboratory can run this command.
            ILaborGoniometer goni = labor as ILaborGoniometer;
            if (goni == null)
            {
                // Returns before StartExecuting, so StopExecuting is not called on this path.
                return CommandState.csError;
            }
            // When StartExecuting fails, the measuring block is skipped and only StopExecuting
            // runs.
            if (StartExecuting(goni))
            {
                // Range and speed are applied to the device before the scans that use them.
                _SetLocalRange(goni, Range);
                _CheckSpeed(goni, _prop_Speed);
                // Fixed step passed to every _MeasureScan call: the primary scan and both side
                // scans.
                float dist = 0.01f;
                if (dist < 0)
                {
                    dist = -dist;
                }

                // True selects a vertical scan; the same flag later decides whether the point
                // measurement offsets the vertical or the horizontal coordinate.
                bool axis = Direction == Datatypes.Direction.Vertical;
                // The scan runs from From to To at the position At; a result that is not
                // ResultData counts as no result.
                ResultData res = goni._MeasureScan(From, To, At, dist, axis, Speed, true) as ResultData;
                if (res != null)
                {
                    // These device distance and unit values are overwritten by the point
                    // measurement further down if that succeeds.
                    DeviceDistance = res.Distance;
                    DeviceUnit = UnitType.getUnit(res.Unit);

                    m_Scan = res.Data as ScanData;
                }
                else
                {
                    // Clears any scan left from an earlier run, so a failed measurement leaves no
                    // earlier scan cached for RecalcGradient.
                    m_Scan = null;
                }

                if (m_Scan != null)
                {
                    // Stores the raw scan packed in Data; RecalcGradient unpacks it from there
                    // when m_Scan is empty.
                    Data = m_Scan.Pack();

                    float sharpness;
                    float xp;
                    float yp;
                    // The evaluation works on a copy built with the goniometer's scope; m_Scan and
                    // Data keep the scan as measured.
                    ScanData ms = new ScanData(m_Scan, goni.Scope);

                    if (_CalculateGradient(ms, Smooth, out sharpness, out xp, out yp))
                    {
                        // write results back
                        Sharpness = sharpness;
                        CutoffHposition = xp;
                        CutoffVposition = yp;

                        // Both side differences are zeroed first, so they read 0 whenever side
                        // scans are off or a side evaluation fails.
                        DiffToCutoffVposLeft = 0;
                        DiffToCutoffVposRight = 0;
                        // The sign of AddTestLeftRightDeg is dropped: -2 and 2 both give alrdeg 2,
                        // with side scans at At - 2 and At + 2.
                        float alrdeg = System.Math.Abs(AddTestLeftRightDeg);

                        // An offset of 0 disables the two extra scans.
                        if (0 < alrdeg)
                        {
                            res = goni._MeasureScan(From, To, At - alrdeg, dist, axis, Speed, true) as ResultData;
                            if (res != null)
                            {
                                // The side scan is evaluated on its own copy; m_Scan and Data
                                // still hold the primary scan.
                                ms = new ScanData(res.Data as ScanData, goni.Scope);

                                if (_CalculateGradient(ms, Smooth, out sharpness, out xp, out yp))
                                {
                                    // Difference between the side cutoff value and the primary
                                    // one; for example, a primary CutoffVposition of 1.20 and a
                                    // side yp of 1.50 give 0.30. A failed side evaluation leaves
                                    // the 0 set above.
                                    DiffToCutoffVposLeft = yp - CutoffVposition;
                                }
                            }

                            // Same as the left side but shifted by +alrdeg, again evaluated on its
                            // own scoped copy.
                            res = goni._MeasureScan(From, To, At + alrdeg, dist, axis, Speed, true) as ResultData;
                            if (res != null)
                            {
                                ms = new ScanData(res.Data as ScanData, goni.Scope);

                                if (_CalculateGradient(ms, Smooth, out sharpness, out xp, out yp))
                                {
                                    DiffToCutoffVposRight = yp - CutoffVposition;
                                }
                            }
                        }
                        // Point coordinates for the follow-up measurement; the axis that is not
                        // scanned stays at 0.
                        float maxh;
                        float maxv;

                        if (axis)
                        {
                            maxh = 0;
                            // Vertical scan: the point lies HVoffset short of the cutoff, so a
                            // CutoffVposition of 2.5 and an HVoffset of 0.5 measure at (0, 2.0).
                            maxv = CutoffVposition - HVoffset;
                        }
                        else
                        {
                            // Horizontal scan: the offset applies to the horizontal cutoff
                            // instead, so a CutoffHposition of 4.0 and an HVoffset of 1.0 measure
                            // at (3.0, 0).
                            maxh = CutoffHposition - HVoffset;
                            maxv = 0;
                        }
                        // A result that is not ResultPoint leaves all max and min values as they
                        // were before this run.
                        ResultPoint ret = goni._MeasurePoint(maxh, maxv) as ResultPoint;
                        if (ret != null)
                        { 
                            // Only one point is measured, so the maximum and the minimum are both
                            // set to that point's value and position.
                            maxDeviceValue = ret.E;
                            maxHPosition = ret.X;
                            maxVPosition = ret.Y;
                            minDeviceValue = ret.E;
                            minHPosition = ret.X;
                            minVPosition = ret.Y;

                            // The distance and unit from the point replace those taken from the
                            // scan result.
                            DeviceDistance = ret.Distance;
                            DeviceUnit = UnitType.getUnit(ret.Unit);

                            // Converts the raw device reading into the command's scope; the scoped
                            // value becomes both the reported maximum and minimum result.
                            ResultPoint res2 = goni.TranslateIntoScope(ret);
                            if (res2 != null)
                            {
                                maxValue = res2.E;
                                minValue = res2.E;


                                Distance = res2.Distance;
                                ResultUnit = UnitType.getUnit(res2.Unit);
                            }
                        }
                    }
                    else
                    {
                        // Nothing is written back in this case, yet the command is still marked
                        // done below.
                        Log.Info($"_CalculateGradient failed");
                    }

                }

                // Reached whenever StartExecuting succeeded, including when the scan returned
                // nothing or the evaluation failed; those cases show only as unchanged or zero
                // results.
                m_ExecuteState = CommandState.csDone;
            }
            // Called with the original labor object, which is the same instance as goni.
            return StopExecuting(labor);
        }
        /// <summary>
        /// Writes one fixed-column text line holding the label, the point position, lowerLimit,
        /// upperLimit and Sharpness.
        /// </summary>
        public override void _ExportLSV(ExportLSVcontext context)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Messort ");
            sb.Append(Name.Trim());


            // The label is padded with spaces to context.NameLength so the colons line up;
            // "Messort A1" has 10 characters, so a NameLength of 12 adds 2 spaces. A longer label
            // is left as it is and shifts the columns.
            int sb_length = sb.Length;
            int name_len = context.NameLength;
            if (sb_length < name_len)
            {
                sb.Append(' ', name_len - sb_length);
            }

            sb.Append(":");

            // Positions use two decimals with the nfi_us provider and are right-aligned to
            // PositionValueLength; 3.5 becomes "3.50" and, with a width of 8, gets 4 leading
            // spaces.
            string nm = maxHPosition.ToString("0.00", Types.Type.nfi_us);
            if (nm.Length < context.PositionValueLength)
            {
                sb.Append(' ', context.PositionValueLength - nm.Length);
            }
            sb.Append(nm);
            sb.Append(" ");

            nm = maxVPosition.ToString("0.00", Types.Type.nfi_us);
            if (nm.Length < context.PositionValueLength)
            {
                sb.Append(' ', context.PositionValueLength - nm.Length);
            }
            sb.Append(nm);
            sb.Append(" ");

            // Limits and sharpness are written in scientific notation without padding; 0.00123
            // becomes "1.2300E-03".
            sb.Append(lowerLimit.ToString("0.0000E+00", Types.Type.nfi_us));
            sb.Append(" ");
            sb.Append(upperLimit.ToString("0.0000E+00", Types.Type.nfi_us));
            sb.Append(" ");
            sb.Append(Sharpness.ToString("0.0000E+00", Types.Type.nfi_us));

            context.WriteLine(sb.ToString());
        }
        /// <summary>
        /// calculate gradient
        /// </summary>
        /// <param name="scan">the scanned curve</param>
        /// <param name="smoothTypeID">the smoothtype</param>
        /// <param name="sharpness">the sharpness (output)</param>
        /// <param name="xp">the position of the sharpness (output)</param>
        /// <param name="yp">the value of the sharpness (output)</param>
        /// <returns></returns>
        private bool _CalculateGradient(ScanData scan,  ObjectID smoothTypeID, out float sharpness, out float xp, out float yp) 
        {
            // The result flag stays false unless both the smoothed curve and the cutoff type are
            // available.
            bool ret = false;

            // Outputs are zeroed first so every return path leaves them defined; callers use them
            // only when true is returned.
            sharpness = 0;
            xp = 0;
            yp = 0;

            // The smoothing method is chosen by the Smooth setting's ID; a null result ends the
            // calculation with false.
            ScanData ms = SmoothingType.GetSmoothed(smoothTypeID, scan);

            if (ms != null)
            {
                // The CutoffType setting holds only an ID, while the generic argument names the
                // type; the instance is fetched from the repository, and an unknown ID gives null
                // and therefore false.
                CutoffType ct = _Repository.TryGet<CutoffType>(CutoffType);

                if (ct != null)
                {
                    // The Pollack variant takes its F factor from this command before each use;
                    // the factor is set on the instance returned by the repository.
                    if (ct is CutoffTypePollack)
                    {
                        (ct as CutoffTypePollack).FFactor = PollackFFactor;
                    }
                    // The cutoff type evaluates the smoothed curve with TestWidth and returns the
                    // sharpness, with its x and y position in the out parameters.
                    sharpness = ct.Maximum(ms, TestWidth, out xp, out yp);

                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reports that this command is drawn as a single graphic.
        /// </summary>
        public override bool IsSingleGraphic()
        {
            return true;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        /// <param name="visited">The visited.</param>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            // Runs the base reset first, then zeroes the three gradient results; the side
            // differences and point results are not touched here.
            base.Reset(visited);
            CutoffHposition = 0f;
            CutoffVposition = 0f;
            Sharpness = 0f;
        }
        #region  CutoffType

        /// <summary>
        /// Property for reflection of 'CutoffType'.
        /// </summary>
        public static readonly Guid _fieldID_CutoffType = new Guid("18e3ae19-fb4b-4269-b639-3ccc425d8957");

        /// <summary>
        /// Property 'CutoffType'.
        /// </summary>
        /// <value>
        /// The CutoffType property.
        /// </value>
        public virtual IValueProperty<ObjectID> _prop_CutoffType
        {
            // Created on first access by _CreateProperty, keyed by _fieldID_CutoffType; every
            // gradient property below follows this lazy pattern.
            get
            {

                if (_m_prop_CutoffType == null)
                {
                    _CreateProperty(_fieldID_CutoffType, ref _m_prop_CutoffType);
                }
                return _m_prop_CutoffType;
            }
            // An assigned property replaces the lazily created one and is returned unchanged; one
            // assigned after _InitPhase2 carries no recalculation handler.
            set { _m_prop_CutoffType = value; }
        }
        private IValueProperty<ObjectID> _m_prop_CutoffType;

        /// <summary>
        /// Value of property 'CutoffType'.
        /// </summary>
        /// <value>
        /// The CutoffType.
        /// </value>
        public ObjectID CutoffType
        {
            // ID that _CalculateGradient looks up in the repository to select the cutoff
            // algorithm.
            get { return _prop_CutoffType.Value; }
            set { _prop_CutoffType.Value = value; }
        }
        #endregion

        #region  TestWidth

        /// <summary>
        /// Property for reflection of 'TestWidth'.
        /// </summary>
        public static readonly Guid _fieldID_TestWidth = new Guid("dccace98-f5f5-4407-9eca-4fc8b49f702d");

        /// <summary>
        /// Property 'TestWidth'.
        /// </summary>
        /// <value>
        /// The TestWidth property.
        /// </value>
        public virtual IValueProperty<float> _prop_TestWidth
        {
            get
            {

                if (_m_prop_TestWidth == null)
                {
                    _CreateProperty(_fieldID_TestWidth, ref _m_prop_TestWidth);
                }
                return _m_prop_TestWidth;
            }
            set { _m_prop_TestWidth = value; }
        }
        private IValueProperty<float> _m_prop_TestWidth;

        /// <summary>
        /// Value of property 'TestWidth'.
        /// </summary>
        /// <value>
        /// The TestWidth.
        /// </value>
        public float TestWidth
        {
            // Window width passed to the cutoff type's Maximum; changing it on its own does not
            // trigger a recalculation.
            get { return _prop_TestWidth.Value; }
            set { _prop_TestWidth.Value = value; }
        }
        #endregion

        #region  Sharpness

        /// <summary>
        /// Property for reflection of 'Sharpness'.
        /// </summary>
        public static readonly Guid _fieldID_Sharpness = new Guid("c7cdda31-772d-4205-ac49-b124f52c456a");

        /// <summary>
        /// Property 'Sharpness'.
        /// </summary>
        /// <value>
        /// The Sharpness property.
        /// </value>
        public virtual IValueProperty<float> _prop_Sharpness
        {
            get
            {

                if (_m_prop_Sharpness == null)
                {
                    _CreateProperty(_fieldID_Sharpness, ref _m_prop_Sharpness);
                }
                return _m_prop_Sharpness;
            }
            set { _m_prop_Sharpness = value; }
        }
        private IValueProperty<float> _m_prop_Sharpness;

        /// <summary>
        /// Value of property 'Sharpness'.
        /// </summary>
        /// <value>
        /// The Sharpness.
        /// </value>
        public float Sharpness
        {
            // Output of _CalculateGradient, written by Execute or RecalcGradient and cleared to 0
            // by Reset; it is also the last column of the export line.
            get { return _prop_Sharpness.Value; }
            set { _prop_Sharpness.Value = value; }
        }
        #endregion

        #region  HVoffset

        /// <summary>
        /// Property for reflection of 'HVoffset'.
        /// </summary>
        public static readonly Guid _fieldID_HVoffset = new Guid("31f2b211-a36b-4a0b-b93b-6cc007895eb3");

        /// <summary>
        /// Property 'HVoffset'.
        /// </summary>
        /// <value>
        /// The HVoffset property.
        /// </value>
        public virtual IValueProperty<float> _prop_HVoffset
        {
            get
            {

                if (_m_prop_HVoffset == null)
                {
                    _CreateProperty(_fieldID_HVoffset, ref _m_prop_HVoffset);
                }
                return _m_prop_HVoffset;
            }
            set { _m_prop_HVoffset = value; }
        }
        private IValueProperty<float> _m_prop_HVoffset;

        /// <summary>
        /// Value of property 'HVoffset'.
        /// </summary>
        /// <value>
        /// The HVoffset.
        /// </value>
        public float HVoffset
        {
            // Distance subtracted from the cutoff position on the scanned axis to place the
            // follow-up point measurement.
            get { return _prop_HVoffset.Value; }
            set { _prop_HVoffset.Value = value; }
        }
        #endregion

        #region  CutoffHposition

        /// <summary>
        /// Property for reflection of 'CutoffHposition'.
        /// </summary>
        public static readonly Guid _fieldID_CutoffHposition = new Guid("79a268ae-0a10-4a95-8c07-229b7eba3510");

        /// <summary>
        /// Property 'CutoffHposition'.
        /// </summary>
        /// <value>
        /// The CutoffHposition property.
        /// </value>
        public virtual IValueProperty<float> _prop_CutoffHposition
        {
            get
            {

                if (_m_prop_CutoffHposition == null)
                {
                    _CreateProperty(_fieldID_CutoffHposition, ref _m_prop_CutoffHposition);
                }
                return _m_prop_CutoffHposition;
            }
            set { _m_prop_CutoffHposition = value; }
        }
        private IValueProperty<float> _m_prop_CutoffHposition;

        /// <summary>
        /// Value of property 'CutoffHposition'.
        /// </summary>
        /// <value>
        /// The CutoffHposition.
        /// </value>
        public float CutoffHposition
        {
            // Horizontal cutoff position, taken from the xp output of the evaluation; used for the
            // point when the scan is horizontal.
            get { return _prop_CutoffHposition.Value; }
            set { _prop_CutoffHposition.Value = value; }
        }
        #endregion

        #region  CutoffVposition

        /// <summary>
        /// Property for reflection of 'CutoffVposition'.
        /// </summary>
        public static readonly Guid _fieldID_CutoffVposition = new Guid("f63d3a44-4af8-4e23-aae5-1039163e0878");

        /// <summary>
        /// Property 'CutoffVposition'.
        /// </summary>
        /// <value>
        /// The CutoffVposition property.
        /// </value>
        public virtual IValueProperty<float> _prop_CutoffVposition
        {
            get
            {

                if (_m_prop_CutoffVposition == null)
                {
                    _CreateProperty(_fieldID_CutoffVposition, ref _m_prop_CutoffVposition);
                }
                return _m_prop_CutoffVposition;
            }
            set { _m_prop_CutoffVposition = value; }
        }
        private IValueProperty<float> _m_prop_CutoffVposition;

        /// <summary>
        /// Value of property 'CutoffVposition'.
        /// </summary>
        /// <value>
        /// The CutoffVposition.
        /// </value>
        public float CutoffVposition
        {
            // Vertical cutoff position, taken from the yp output; it is the reference for both
            // side differences and for the point in a vertical scan.
            get { return _prop_CutoffVposition.Value; }
            set { _prop_CutoffVposition.Value = value; }
        }
        #endregion

        #region  MaxlowerOffset

        /// <summary>
        /// Property for reflection of 'MaxlowerOffset'.
        /// </summary>
        public static readonly Guid _fieldID_MaxlowerOffset = new Guid("fe47486e-9c0c-4bcb-b5e0-00484717d022");

        /// <summary>
        /// Property 'MaxlowerOffset'.
        /// </summary>
        /// <value>
        /// The MaxlowerOffset property.
        /// </value>
        public virtual IValueProperty<float> _prop_MaxlowerOffset
        {
            get
            {

                if (_m_prop_MaxlowerOffset == null)
                {
                    _CreateProperty(_fieldID_MaxlowerOffset, ref _m_prop_MaxlowerOffset);
                }
                return _m_prop_MaxlowerOffset;
            }
            set { _m_prop_MaxlowerOffset = value; }
        }
        private IValueProperty<float> _m_prop_MaxlowerOffset;

        /// <summary>
        /// Value of property 'MaxlowerOffset'.
        /// </summary>
        /// <value>
        /// The MaxlowerOffset.
        /// </value>
        public float MaxlowerOffset
        {
            get { return _prop_MaxlowerOffset.Value; }
            set { _prop_MaxlowerOffset.Value = value; }
        }
        #endregion

        #region  MaxupperOffset

        /// <summary>
        /// Property for reflection of 'MaxupperOffset'.
        /// </summary>
        public static readonly Guid _fieldID_MaxupperOffset = new Guid("4e7b9536-f6bf-4d68-8517-b03b1cc2235f");

        /// <summary>
        /// Property 'MaxupperOffset'.
        /// </summary>
        /// <value>
        /// The MaxupperOffset property.
        /// </value>
        public virtual IValueProperty<float> _prop_MaxupperOffset
        {
            get
            {

                if (_m_prop_MaxupperOffset == null)
                {
                    _CreateProperty(_fieldID_MaxupperOffset, ref _m_prop_MaxupperOffset);
                }
                return _m_prop_MaxupperOffset;
            }
            set { _m_prop_MaxupperOffset = value; }
        }
        private IValueProperty<float> _m_prop_MaxupperOffset;

        /// <summary>
        /// Value of property 'MaxupperOffset'.
        /// </summary>
        /// <value>
        /// The MaxupperOffset.
        /// </value>
        public float MaxupperOffset
        {
            get { return _prop_MaxupperOffset.Value; }
            set { _prop_MaxupperOffset.Value = value; }
        }
        #endregion

        #region  lowerLimitSharpness

        /// <summary>
        /// Property for reflection of 'lowerLimitSharpness'.
        /// </summary>
        public static readonly Guid _fieldID_lowerLimitSharpness = new Guid("efe96b69-aba1-4f85-96ad-f49094b2ee5f");

        /// <summary>
        /// Property 'lowerLimitSharpness'.
        /// </summary>
        /// <value>
        /// The lowerLimitSharpness property.
        /// </value>
        public virtual IValueProperty<float> _prop_lowerLimitSharpness
        {
            get
            {

                if (_m_prop_lowerLimitSharpness == null)
                {
                    _CreateProperty(_fieldID_lowerLimitSharpness, ref _m_prop_lowerLimitSharpness);
                }
                return _m_prop_lowerLimitSharpness;
            }
            set { _m_prop_lowerLimitSharpness = value; }
        }
        private IValueProperty<float> _m_prop_lowerLimitSharpness;

        /// <summary>
        /// Value of property 'lowerLimitSharpness'.
        /// </summary>
        /// <value>
        /// The lowerLimitSharpness.
        /// </value>
        public float lowerLimitSharpness
        {
            get { return _prop_lowerLimitSharpness.Value; }
            set { _prop_lowerLimitSharpness.Value = value; }
        }
        #endregion

        #region  upperLimitSharpness

        /// <summary>
        /// Property for reflection of 'upperLimitSharpness'.
        /// </summary>
        public static readonly Guid _fieldID_upperLimitSharpness = new Guid("fff0d41c-b846-4016-85c5-b9a66caaa46e");

        /// <summary>
        /// Property 'upperLimitSharpness'.
        /// </summary>
        /// <value>
        /// The upperLimitSharpness property.
        /// </value>
        public virtual IValueProperty<float> _prop_upperLimitSharpness
        {
            get
            {

                if (_m_prop_upperLimitSharpness == null)
                {
                    _CreateProperty(_fieldID_upperLimitSharpness, ref _m_prop_upperLimitSharpness);
                }
                return _m_prop_upperLimitSharpness;
            }
            set { _m_prop_upperLimitSharpness = value; }
        }
        private IValueProperty<float> _m_prop_upperLimitSharpness;

        /// <summary>
        /// Value of property 'upperLimitSharpness'.
        /// </summary>
        /// <value>
        /// The upperLimitSharpness.
        /// </value>
        public float upperLimitSharpness
        {
            get { return _prop_upperLimitSharpness.Value; }
            set { _prop_upperLimitSharpness.Value = value; }
        }
        #endregion

        #region  Smooth

        /// <summary>
        /// Property for reflection of 'Smooth'.
        /// </summary>
        public static readonly Guid _fieldID_Smooth = new Guid("7fd65f46-2c78-48ba-86c2-d85ea956fef6");

        /// <summary>
        /// Property 'Smooth'.
        /// </summary>
        /// <value>
        /// The Smooth property.
        /// </value>
        public virtual IValueProperty<ObjectID> _prop_Smooth
        {
            get
            {

                if (_m_prop_Smooth == null)
                {
                    _CreateProperty(_fieldID_Smooth, ref _m_prop_Smooth);
                }
                return _m_prop_Smooth;
            }
            set { _m_prop_Smooth = value; }
        }
        private IValueProperty<ObjectID> _m_prop_Smooth;

        /// <summary>
        /// Value of property 'Smooth'.
        /// </summary>
        /// <value>
        /// The Smooth.
        /// </value>
        public ObjectID Smooth
        {
            // ID passed to SmoothingType.GetSmoothed; in a user application a change triggers
            // RecalcGradient.
            get { return _prop_Smooth.Value; }
            set { _prop_Smooth.Value = value; }
        }
        #endregion

        #region  AddTestLeftRightDeg

        /// <summary>
        /// Property for reflection of 'AddTestLeftRightDeg'.
        /// </summary>
        public static readonly Guid _fieldID_AddTestLeftRightDeg = new Guid("6ed9a8fe-8fa4-4dbb-bfa9-b7cd10dc6c59");

        /// <summary>
        /// Property 'AddTestLeftRightDeg'.
        /// </summary>
        /// <value>
        /// The AddTestLeftRightDeg property.
        /// </value>
        public virtual IValueProperty<float> _prop_AddTestLeftRightDeg
        {
            get
            {

                if (_m_prop_AddTestLeftRightDeg == null)
                {
                    _CreateProperty(_fieldID_AddTestLeftRightDeg, ref _m_prop_AddTestLeftRightDeg);
                }
                return _m_prop_AddTestLeftRightDeg;
            }
            set { _m_prop_AddTestLeftRightDeg = value; }
        }
        private IValueProperty<float> _m_prop_AddTestLeftRightDeg;

        /// <summary>
        /// Value of property 'AddTestLeftRightDeg'.
        /// </summary>
        /// <value>
        /// The AddTestLeftRightDeg.
        /// </value>
        public float AddTestLeftRightDeg
        {
            // Angular offset for the two side scans; only its absolute value is used, and 0
            // switches them off.
            get { return _prop_AddTestLeftRightDeg.Value; }
            set { _prop_AddTestLeftRightDeg.Value = value; }
        }
        #endregion

        #region  DiffToCutoffVposLeft

        /// <summary>
        /// Property for reflection of 'DiffToCutoffVposLeft'.
        /// </summary>
        public static readonly Guid _fieldID_DiffToCutoffVposLeft = new Guid("6a8cf248-7d2d-4a19-aa69-7a033f492c5d");

        /// <summary>
        /// Property 'DiffToCutoffVposLeft'.
        /// </summary>
        /// <value>
        /// The DiffToCutoffVposLeft property.
        /// </value>
        public virtual IValueProperty<float> _prop_DiffToCutoffVposLeft
        {
            get
            {

                if (_m_prop_DiffToCutoffVposLeft == null)
                {
                    _CreateProperty(_fieldID_DiffToCutoffVposLeft, ref _m_prop_DiffToCutoffVposLeft);
                }
                return _m_prop_DiffToCutoffVposLeft;
            }
            set { _m_prop_DiffToCutoffVposLeft = value; }
        }
        private IValueProperty<float> _m_prop_DiffToCutoffVposLeft;

        /// <summary>
        /// Value of property 'DiffToCutoffVposLeft'.
        /// </summary>
        /// <value>
        /// The DiffToCutoffVposLeft.
        /// </value>
        public float DiffToCutoffVposLeft
        {
            // Left side yp minus CutoffVposition; it is 0 when side scans are off or failed, and
            // RecalcGradient does not refresh it.
            get { return _prop_DiffToCutoffVposLeft.Value; }
            set { _prop_DiffToCutoffVposLeft.Value = value; }
        }
        #endregion

        #region  DiffToCutoffVposRight

        /// <summary>
        /// Property for reflection of 'DiffToCutoffVposRight'.
        /// </summary>
        public static readonly Guid _fieldID_DiffToCutoffVposRight = new Guid("1b1712ed-e001-4c11-ab7a-8afc5b8c238d");

        /// <summary>
        /// Property 'DiffToCutoffVposRight'.
        /// </summary>
        /// <value>
        /// The DiffToCutoffVposRight property.
        /// </value>
        public virtual IValueProperty<float> _prop_DiffToCutoffVposRight
        {
            get
            {

                if (_m_prop_DiffToCutoffVposRight == null)
                {
                    _CreateProperty(_fieldID_DiffToCutoffVposRight, ref _m_prop_DiffToCutoffVposRight);
                }
                return _m_prop_DiffToCutoffVposRight;
            }
            set { _m_prop_DiffToCutoffVposRight = value; }
        }
        private IValueProperty<float> _m_prop_DiffToCutoffVposRight;

        /// <summary>
        /// Value of property 'DiffToCutoffVposRight'.
        /// </summary>
        /// <value>
        /// The DiffToCutoffVposRight.
        /// </value>
        public float DiffToCutoffVposRight
        {
            // Same as the left difference, but for the scan shifted by +alrdeg.
            get { return _prop_DiffToCutoffVposRight.Value; }
            set { _prop_DiffToCutoffVposRight.Value = value; }
        }
        #endregion

        #region  MaxDiffToCutoffVposition

        /// <summary>
        /// Property for reflection of 'MaxDiffToCutoffVposition'.
        /// </summary>
        public static readonly Guid _fieldID_MaxDiffToCutoffVposition = new Guid("450da2d8-4fbb-48bf-b87b-8919d4c7e6ce");

        /// <summary>
        /// Property 'MaxDiffToCutoffVposition'.
        /// </summary>
        /// <value>
        /// The MaxDiffToCutoffVposition property.
        /// </value>
        public virtual IValueProperty<float> _prop_MaxDiffToCutoffVposition
        {
            get
            {

                if (_m_prop_MaxDiffToCutoffVposition == null)
                {
                    _CreateProperty(_fieldID_MaxDiffToCutoffVposition, ref _m_prop_MaxDiffToCutoffVposition);
                }
                return _m_prop_MaxDiffToCutoffVposition;
            }
            set { _m_prop_MaxDiffToCutoffVposition = value; }
        }
        private IValueProperty<float> _m_prop_MaxDiffToCutoffVposition;

        /// <summary>
        /// Value of property 'MaxDiffToCutoffVposition'.
        /// </summary>
        /// <value>
        /// The MaxDiffToCutoffVposition.
        /// </value>
        public float MaxDiffToCutoffVposition
        {
            get { return _prop_MaxDiffToCutoffVposition.Value; }
            set { _prop_MaxDiffToCutoffVposition.Value = value; }
        }
        #endregion

        #region  PollackFFactor

        /// <summary>
        /// Property for reflection of 'PollackFFactor'.
        /// </summary>
        public static readonly Guid _fieldID_PollackFFactor = new Guid("56e844fe-0bea-48b1-a5fc-349c9de96e1b");

        /// <summary>
        /// Property 'PollackFFactor'.
        /// </summary>
        /// <value>
        /// The PollackFFactor property.
        /// </value>
        public virtual IValueProperty<float> _prop_PollackFFactor
        {
            get
            {

                if (_m_prop_PollackFFactor == null)
                {
                    _CreateProperty(_fieldID_PollackFFactor, ref _m_prop_PollackFFactor);
                }
                return _m_prop_PollackFFactor;
            }
            set { _m_prop_PollackFFactor = value; }
        }
        private IValueProperty<float> _m_prop_PollackFFactor;

        /// <summary>
        /// Value of property 'PollackFFactor'.
        /// </summary>
        /// <value>
        /// The PollackFFactor.
        /// </value>
        public float PollackFFactor
        {
            // F factor copied onto a Pollack cutoff type before each evaluation; other cutoff
            // types ignore it, yet changing it still triggers a recalculation.
            get { return _prop_PollackFFactor.Value; }
            set { _prop_PollackFFactor.Value = value; }
        }
        #endregion
    }
}
