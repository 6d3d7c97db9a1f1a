/*
 * Implements a license-plate evaluation command. When executed on a goniometer laboratory, it
 * reads the moving table offset and moves to the relative position (0,0,0). Its calculated
 * functions resolve the parent ListOfCommands through the repository and scan it for
 * PointOnLicensePlate entries: one returns the steepest change of their maxResult values over
 * distance, taken across every pair of points, and the other returns their smallest maxResult. The
 * generic Command overloads of Measure, CanConvert and Convert dispatch on runtime types to typed
 * overloads, which return Result.Empty, an empty message list or false, except for one exact-match
 * message between two gradient commands. The Gradient value is a lazily created property addressed
 * by a field GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core;
using TORDAVAN.General;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using TORDAVAN.UserClient.VirtualGoniometer.Exceptions;

using System.Security.Cryptography.X509Certificates;



using static TORDAVAN.UserClient.VirtualGoniometer.MatchRatings;
using static TORDAVAN.General.Result;


using ELVIFEN.Camera.Calibration;
using MathNet.Spatial.Euclidean;
using FloatInterval = Tools.Math.FloatInterval;



#pragma warning disable 1591

namespace TORDAVAN.UserClient.Commands
{
    public class GradientOnLicensePlate : MeasureCommand, IConvertCommand<GradientOnLicensePlate, GradientOnLicensePlate>, IHaveAreaInterval
    {
        #region Private attributes
        /// <summary>
        /// Logger named after the declaring type, found by reflection on the current method.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        public GradientOnLicensePlate(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region Command Implementation
        /// <summary>
        /// Returns csError at once when the laboratory is not an ILaborGoniometer; otherwise the
        /// returned state comes from StopExecuting, which is called whether or not StartExecuting
        /// let the motion run.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            var gonio = labor as ILaborGoniometer;
            if (gonio == null)
                return CommandState.csError;
            if (StartExecuting(gonio))
            {
                // The offset is read before the relative move to (0,0,0), and the state becomes
                // csDone only after both calls have returned.
                gonio._ReadMovingTableOffset();

                gonio._GotoXYZrelPosition(0,0,0);

                m_ExecuteState = CommandState.csDone;
            }

            return StopExecuting(labor);
        }

        #region Calculated Properties

        /// <summary>
        /// Returns the largest gradient between two PointOnLicensePlate entries of the parent list:
        /// for each pair i &lt; j, the absolute difference of maxResult is divided by a tenth of
        /// their Euclidean Y/Z distance. Example: values 100 and 160 at (Y,Z) = (0,0) and (30,40)
        /// give distance 50, divisor 5 and gradient 12. Returns 0 when the parent is missing or is
        /// not a ListOfCommands, when fewer than two usable points exist, or when every pair
        /// coincides.
        /// </summary>
        public float _func_MaxGradient(IDependenceTarget target)
        {
            // Starts at 0, so 0 is the result on each early exit and the floor for the pairwise
            // values, which are never negative because of Math.Abs.
            var maxInt = (float)0;
            var parentID = _prop_Parent.GetValue(target);
            if (parentID.IsNull())
            {
                Log.Warn(string.Format("_func_MaxGradient: Obj={0} ID={1} parentID is null", FullPath(), ObjectID));
                return maxInt;
            }
            var obj = _Repository.TryGetObject(parentID);
            if (obj == null)
            {
                Log.Warn(string.Format("_func_MaxGradient: Obj={0} ID={1} Parent ObjectProperty is null", FullPath(), ObjectID));
                return maxInt;
            }
            var cmds = obj.ObjectValue as ListOfCommands;
            if (cmds == null)
            {
                Log.Warn(string.Format("_func_MaxGradient: Obj={0} ID={1} Parent ObjectProperty is not ListOfCommand", FullPath(), ObjectID));
                return maxInt;
            }

            // In both loops, entries are skipped if they are null, hold a null ID, cannot be found
            // in the repository or are not PointOnLicensePlate commands.
            var commands = cmds._prop_Commands.GetValue(target);
            var count = commands.Count;
            Log.Debug(string.Format("_func_MaxGradient: Obj={0} ID={1} Command count={2}", FullPath(), ObjectID, count));
            int intervals = 0;
            for (int i = 0; i < count; i++)
            {
                var prop = commands[i];
                if (prop == null)
                    continue;
                if (prop.Value.IsNull())
                    continue;
                var obj1 = _Repository.TryGetObject(prop.Value);
                if (obj1 == null)
                    continue;
                var value1 = obj1.ObjectValue as PointOnLicensePlate;
                if (value1 == null)
                    continue;
                // The first point's maxResult, Z and Y are read through the dependence target; the
                // inner loop then pairs it with every later usable entry, because it does not stop
                // after the first one it finds.
                double val, z, y;
                val = value1._prop_maxResult.GetValue(target);
                z = value1._prop_Z.GetValue(target);
                y = value1._prop_Y.GetValue(target);
                // search next valid entry in commandlist
                for (int j = i + 1; j < count; j++)
                {
                    prop = commands[j];
                    if (prop == null)
                        continue;
                    if (prop.Value.IsNull())
                        continue;
                    obj1 = _Repository.TryGetObject(prop.Value);
                    if (obj1 == null)
                        continue;
                    var value2 = obj1.ObjectValue as PointOnLicensePlate;
                    if (value2 == null)
                        continue;
                    // compute ratio
                    double val2, z2, y2, dy, dz, dlum, dl;
                    val2 = value2._prop_maxResult.Value;
                    y2 = value2._prop_Y.Value;
                    z2 = value2._prop_Z.Value;
                    dy = y2 - y;
                    dz = z2 - z;
                    dlum = Math.Abs(val2 - val);
                    // Because the distance is divided by 10, the gradient is the value change per
                    // 10 units of Y/Z distance: a change of 60 over a distance of 50 gives 12.
                    dl = Math.Sqrt(dy * dy + dz * dz) / 10;
                    float tmpInt;
                    // Coincident points have distance 0 and contribute a gradient of 0 instead of
                    // causing a division by zero.
                    if (0 < dl)
                        tmpInt = (float)(dlum / dl);
                    else
                        tmpInt = 0;
                    intervals++;
                    if (maxInt < tmpInt)
                        maxInt = tmpInt;
                }
            }
            return maxInt;
        }

        /// <summary>
        /// Returns the smallest maxResult among the PointOnLicensePlate entries of the parent list,
        /// skipping unusable entries the same way _func_MaxGradient does; returns 0 when the parent
        /// is missing or of the wrong type.
        /// </summary>
        public float _func_MinResultOnLicensePlate(IDependenceTarget target)
        {
            var minResult = (float)0;
            var parentID = _prop_Parent.GetValue(target);
            if (parentID.IsNull())
                return minResult;
            var obj = _Repository.TryGetObject(parentID);
            if (obj == null)
                return minResult;
            var cmds = obj.ObjectValue as ListOfCommands;
            if (cmds == null)
                return minResult;
            var commands = cmds._prop_Commands.GetValue(target);
            var count = commands.Count;
            // Seeded with float.MaxValue so that real values replace it, and a seed left unchanged
            // shows that no point was found.
            minResult = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                var prop = commands[i];
                if (prop == null)
                    continue;
                if (prop.Value.IsNull())
                    continue;
                var obj1 = _Repository.TryGetObject(prop.Value);
                if (obj1 == null)
                    continue;
                var value1 = obj1.ObjectValue as PointOnLicensePlate;
                if (value1 == null)
                    continue;
                float tv = value1._prop_maxResult.GetValue(target);
                if (tv < minResult)
                    minResult = tv;
            }
            // When no point lowered the seed, the function reports 0; a minimum at or above half
            // of float.MaxValue is also reported as 0.
            if (!(minResult < float.MaxValue / 2))
                return 0;
            return minResult;
        }
        #endregion

        #endregion Command Implementation

        #region Measurement

        /// <summary>
        /// Returns null when Parent is null, cannot be resolved or is not a ListOfCommands; in the
        /// other cases, including a caught and logged exception, it returns the list created at the
        /// start.
        /// </summary>
        private List<PointOnLicensePlate> GetPoints()
        {
            var points = new List<PointOnLicensePlate>();
            try
            {
                if (Parent.IsNull())
                    return null;
                var pObj = _Repository.TryGetObject(Parent);
                if (pObj == null)
                    return null;
                var locs = pObj.ObjectValue as ListOfCommands;
                if (locs == null)
                    return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return points;
        }

        /// <summary>
        /// Dispatches by reflection: GetMethod picks the Measure overload that best fits the
        /// target's runtime type plus float[]. If only the Command overload fits, invoking it would
        /// re-enter this method, so that case is logged, breaks into an attached debugger and
        /// yields Result.Empty. Example: a GradientOnLicensePlate target resolves to the typed
        /// overload below.
        /// </summary>
        public Result Measure(Command target, float[] relativezero)
        {
            Result m = Result.Empty;
            var tt = target.GetType();
            var methodinfo = GetType().GetMethod("Measure", new Type[] { tt, typeof(float[])});
            if (methodinfo == null || methodinfo.GetParameters()[0].ParameterType == typeof(Command))
            {
                Log.Error(string.Format("No \"Measure\"-method found to invoke for target={0}", tt));
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                Log.Warn(string.Format("Measure of {0} of type {1} is not supported so far", target, target.GetType()));
                m = Result.Empty;
            }
            else
            {
                Log.Info(string.Format("Virtually measuring {0} from {1}", target.GetType(), GetType()));

                m = (Result)methodinfo.Invoke(this, new object[] { target, relativezero });
            }

            if (m is ResultPoint)
            {
                ResultPoint rp = (ResultPoint)m;
                if (rp.Distance == 25f)
                {
                    var mx = rp.Unit;
                }
            }

            return m;
        }

        /// <summary>
        /// Typed overload that the reflection dispatch reaches for gradient targets; it returns
        /// Result.Empty.
        /// </summary>
        public Result Measure(GradientOnLicensePlate target, float[] relativezero)
        {
            Result m = Result.Empty;
            return m;
        }

        /// <summary>
        /// Returns one message rated MatchRatings.Exact, so a gradient command matches another
        /// gradient command; the catch only logs if building the message throws.
        /// </summary>
        public List<MatchMessage> CanConvert(GradientOnLicensePlate source, GradientOnLicensePlate target, float[] relativezero)
        {
            var msgs = new List<MatchMessage>();
            try
            {
                msgs.Add(new MatchMessage("This is just a dummy because GradientOnLicensePlate is in fact " +
                    "an EvaluationCommand and does not need Conversion", MatchRatings.Exact));
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return msgs;
        }

        /// <summary>
        /// The evaluation holds no luminance of its own, so it offers no source for a point.
        /// </summary>
        public List<MatchMessage> CanConvert(GradientOnLicensePlate source, PointOnLicensePlate target, float[] relativezero)
        {
            return new List<MatchMessage>();
        }

        /// <summary>
        /// Routes on runtime types: gradient-to-point and gradient-to-gradient go to the typed
        /// overloads, and every other pair yields an empty list.
        /// </summary>
        public List<MatchMessage> CanConvert(Command source, Command target, float[] relativezero)
        {
            var list = new List<MatchMessage>();
            if (source is GradientOnLicensePlate && target is PointOnLicensePlate)
                list = CanConvert((GradientOnLicensePlate)source, (PointOnLicensePlate)target, relativezero);
            else if (source is GradientOnLicensePlate && target is GradientOnLicensePlate)
                list = CanConvert((GradientOnLicensePlate)source, (GradientOnLicensePlate)target, relativezero);
            else
                list = new List<MatchMessage>();
            return list;
        }



        public bool Convert(GradientOnLicensePlate source, GradientOnLicensePlate target,  float[] relativezero,
            Scope sourceScope, Scope targetScope)
        {
            bool hasConvergenceOn = false;
            return hasConvergenceOn;
        }

        public bool Convert(GradientOnLicensePlate source, PointOnLicensePlate target, float[] relativezero,
            Scope sourceScope, Scope targetScope)
        {
            return false;
        }

        /// <summary>
        /// Routes on runtime types like the CanConvert dispatcher. Unsupported pairs raise
        /// ConversionNotSupportedException, which the catch logs, so the caller receives false
        /// instead of an exception.
        /// </summary>
        public bool Convert(Command source, Command target, float[] relativezero,
            Scope sourceScope, Scope targetScope)
        {
            bool hasConvergenceOn = false;

            try
            {
                if (source is GradientOnLicensePlate && target is PointOnLicensePlate)
                    hasConvergenceOn = Convert((GradientOnLicensePlate)source, (PointOnLicensePlate)target, relativezero, sourceScope, targetScope);
                else if (source is GradientOnLicensePlate && target is GradientOnLicensePlate)
                    hasConvergenceOn = Convert((GradientOnLicensePlate)source, (GradientOnLicensePlate)target, relativezero, sourceScope, targetScope);
                else
                    throw new ConversionNotSupportedException(string.Format("Convert from {0} of type {1} to {2} of type {3} is not supported so far", source, source.GetType(), target, target.GetType()), source, target);
                return hasConvergenceOn;

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return hasConvergenceOn;
        }

        #endregion

        #region Class interface implementation

        #region IHaveInterval Member
        /// <summary>
        /// The horizontal interval sits at index 0 and the vertical interval at index 1.
        /// </summary>
        public FloatInterval[] GetAreaInterval()
        {
            return new FloatInterval[] { GetHorizontalInterval(), GetVerticalInterval() };
        }

        public FloatInterval GetHorizontalInterval()
        {
            float min = 0, max = 0;

            var points = GetPoints();
            foreach (var point in points)
            { }
            return FloatInterval.FromUnorderedBounds(min, max);
        }

        public FloatInterval GetVerticalInterval()
        {
            float min = 0, max = 0;
            var points = GetPoints();
            foreach (var point in points)
            { }
            return FloatInterval.FromUnorderedBounds(min, max);
        }

        #endregion

        #endregion

        #region Public properties

        /// <summary>
        /// Accessor to GradientOnLicensePlate _prop_Gradient
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Gradient
        {
            // Created on first read through _CreateProperty with _fieldID_Gradient and cached in
            // the backing field. Assigning the property replaces the cached instance, and
            // assigning null makes the next read create it again.
            get
            {
                if (_m_prop_Gradient == null)
                    _CreateProperty(_fieldID_Gradient, ref _m_prop_Gradient);
                return _m_prop_Gradient;
            }
            set { _m_prop_Gradient = value; }
        }
        private VELNENEX.Core.IValueProperty<float> _m_prop_Gradient = null;

        /// <summary>
        /// Gradient on license plate
        /// </summary>
        public float Gradient { get { return _prop_Gradient.Value; } set { _prop_Gradient.Value = value; } }

        #endregion

        #region Private properties

        #endregion

        #region Reflection Code
        /// <summary>
        /// Identifier string from which _ClassID is built once, when the type is initialised.
        /// </summary>
        public const string _ClassIDString = "bb70ba68-e509-4cbb-ba9d-04b1836fcb00";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        /// <summary>
        /// Field GUID passed to _CreateProperty when the Gradient property is first created.
        /// </summary>
        public static readonly System.Guid _fieldID_Gradient = new System.Guid(0xd08409fa, 0x5f69, 0x4aa1, 0xb5, 0xf9, 0x4a, 0xcc, 0x04, 0x48, 0xa6, 0xbb);

        #endregion Reflection Code
    }
}
