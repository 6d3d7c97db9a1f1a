/*
 * Measures the colour at one fixed goniometer point (H, V). It stores the reading both in device
 * terms and translated into the current scope, and derives gamut-corrected tristimulus X, Y, Z and
 * a correlated colour temperature from it. All values live in properties that are created lazily
 * and keyed by the field GUIDs. Execute drives the measurement, Reset clears the colour results,
 * and _ImportLimesATF fills the same properties from an imported program line. The remaining
 * members expose the point as a chromaticity label, a position, or single-value intervals.
 */
using System;
using System.Collections.Generic;
using log4net;
using VELNENEX.Core;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using Tools.General.ELVIFEN;
using TORDAVAN.General;
using System.Drawing;
using Tools.Lighting.Colorimetry;
using Tools.Lighting.Colorimetry.ColorSpaces;
using System.Drawing.Drawing2D;
using TORDAVAN.UserClient.VirtualGoniometer;
using Tools.Math;
using FloatInterval = Tools.Math.FloatInterval;

namespace TORDAVAN.UserClient.Commands
{
    public class ColorPoint : MeasureCommand, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Hides the inherited class ID with this command type's own identifier.
        /// </summary>
        public static new readonly ObjectID _ClassID = new ObjectID("4c50e2c0-6e4e-4bd5-9083-9255a4866ce9");

        /// <summary>
        /// Each field GUID is handed to _CreateProperty to identify the stored property it backs.
        /// </summary>
        public static readonly Guid _fieldID_H = new Guid("c40eeaf2-c543-4411-a600-656521c80067");

        public static readonly Guid _fieldID_V = new Guid("407c54f2-8b10-4839-bee6-2b4d929333db");

        public static readonly Guid _fieldID_ResultX = new Guid("d0bb8e75-c662-4c28-aa12-be05d4de1929");

        public static readonly Guid _fieldID_ResultY = new Guid("1e0f9456-0fae-4290-b128-cf46b6a2dfe3");

        public static readonly Guid _fieldID_ResultZ = new Guid("0c533ae0-2448-4a50-916f-487f0c2331cc");

        public static readonly Guid _fieldID_ResultT = new Guid("c595e161-0065-40c1-8075-f48172072ca8");

        public static readonly Guid _fieldID_xcolor = new Guid("edff8af9-d498-4e65-8f9c-a40eb4a8360c");

        public static readonly Guid _fieldID_ycolor = new Guid("4dcb3e2f-0bd5-48b9-9405-1396a0a45743");

        /// <summary>
        /// These backing fields stay null until the matching _prop_ getter first creates them.
        /// </summary>
        private IValueProperty<float> _m_prop_H;

        private IValueProperty<float> _m_prop_V;

        private IValueProperty<float> _m_prop_ResultX;

        private IValueProperty<float> _m_prop_ResultY;

        private IValueProperty<float> _m_prop_ResultZ;

        private IValueProperty<float> _m_prop_ResultT;

        private IValueProperty<float> _m_prop_xcolor;

        private IValueProperty<float> _m_prop_ycolor;
        
        public ColorPoint(IComplexProperty parent) : base(parent)
        {            
        }

        /// <summary>
        /// Only the four colour results are zeroed after the base reset. The H and V setpoints and
        /// the chromaticity properties keep their values.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);

            ResultT = 0.0f;
            ResultX = 0.0f;
            ResultY = 0.0f;
            ResultZ = 0.0f;
        }

        /// <summary>
        /// Only a goniometer laboratory can run this command. Any other laboratory gets csError,
        /// and neither StartExecuting nor StopExecuting is called.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            ILaborGoniometer gonio = labor as ILaborGoniometer;
            if (gonio == null)
            {
                return CommandState.csError;
            }

            if (StartExecuting(gonio))
            {
                _m_MeasureColor(gonio);
            }

            return StopExecuting(gonio);
        }
        
        /// <summary>
        /// When the base class has no position for the requested type, the command's own H and V
        /// setpoint is used instead.
        /// </summary>
        public override Result _GetPosition(ObjectID positionTypeID)
        {
            Result pmrc = base._GetPosition(positionTypeID);
            if (pmrc == null)
            {
                pmrc = new ResultPosition(1, H, V);
            }
            return pmrc;
        }
        
        /// <summary>
        /// Takes one reading at H, V and stores it. A single point is both the minimum and the
        /// maximum, so both sets of fields receive the same value and position. Colour results
        /// change only when the reading can be translated into scope. Otherwise they keep their
        /// previous values, which Reset sets to zero.
        /// </summary>
        protected void _m_MeasureColor(ILaborGoniometer gonio)
        {
            ResultColor result = gonio._MeasurePoint(H, V) as ResultColor;

            if (result != null)
            {
                maxDeviceValue = result.E;
                maxHPosition = result.X;
                maxVPosition = result.Y;

                minDeviceValue = result.E;
                minHPosition = result.X;
                minVPosition = result.Y;

                DeviceDistance = result.Distance;
                DeviceUnit = UnitType.getUnit(result.Unit);

                ResultPoint calculated = gonio.TranslateIntoScope(result);
                if (calculated != null)
                {
                    maxValue = calculated.E;
                    minValue = calculated.E;

                    Distance = calculated.Distance;
                    ResultUnit = UnitType.getUnit(calculated.Unit);

                    // This ratio scales the device tristimulus values into scope. For example,
                    // device E = 200 and scoped E = 50 give gamma = 0.25, so a device XC of 180
                    // becomes X = 45, while Y is taken directly as the scoped E of 50.
                    float gamma = calculated.E / result.E;

                    //Gamutcorrection because device is defined next to 555 by CIE V(lambda) 
                    CIEXYZ xyzFinal = Calculations.TristimulusGamutCorrection(new CIEXYZ((result.XC * gamma), calculated.E, (result.ZC * gamma)), gonio.ColorUncertainty);
                    // When the corrected triple is not valid, the scaled but uncorrected values
                    // and the device's own colour temperature are stored instead.
                    if (xyzFinal.IsValid())
                    {
                        ResultX = (float)xyzFinal.CIEX;
                        ResultY = (float)xyzFinal.CIEY;
                        ResultZ = (float)xyzFinal.CIEZ;

                        // GetCCT also returns the distance from the Planckian locus through diduv;
                        // that value is not kept.
                        ResultT = (float)Calculations.GetCCT(xyzFinal, out double diduv);
                    }
                    else
                    {
                        ResultT = result.TC;
                        ResultX = result.XC * gamma;
                        ResultY = calculated.E;
                        ResultZ = result.ZC * gamma;
                    }
                }

                m_ExecuteState = CommandState.csDone;
            }
            else
            {
                // A missing reading is only logged; the state still becomes done.
                m_ExecuteState = CommandState.csDone;
                Log.WarnFormat("No result, Colorpoint measurement NOT done !!!");
            }
        }

        /// <summary>
        /// Converts the stored X, Y, Z into chromaticity x = X/(X+Y+Z) and y = Y/(X+Y+Z). For
        /// example, X=45, Y=50, Z=5 gives a sum of 100, so x=0.45 and y=0.50. A label is returned
        /// only when that point lies within the rectangle's bounds. Otherwise, or when the sum is
        /// not positive, the result is null.
        /// </summary>
        public override String GetInfo(RectangleF worldrect)
        {
            double summe = ResultX + ResultY + ResultZ;
            if (summe > 0.0)
            {
                double xcolor = ResultX / summe;
                double ycolor = ResultY / summe;

                if (worldrect.Left <= xcolor && xcolor <= worldrect.Right
                    && worldrect.Top <= ycolor && ycolor <= worldrect.Bottom)
                {
                    return String.Format("{0} : x={1:0.0000}, y={2:0.0000}\r\n", Name, xcolor, ycolor);
                }
            }

            return null;
        }

        public override bool IsGraphicGroup()
        {
            return true;
        }

        /// <summary>
        /// Copies an imported program line into this command's properties. Commands that are not
        /// program lines receive only the base import. The state is set to done, so the imported
        /// values count as a completed measurement.
        /// </summary>
        public override void _ImportLimesATF(ImportPrograms.ImportATFContext context, LimesATFcommand atfCommand)
        {
            base._ImportLimesATF(context, atfCommand);

            LimesATFprogramline cmdLine = atfCommand as LimesATFprogramline;
            if (cmdLine == null)
            {
                return;
            }

            Name = cmdLine.PName;
            H = cmdLine.PX1;
            V = cmdLine.PY1;
            // The limits are stored as expression text built from the numeric minimum and maximum.
            lowerLimitSpec.Expression = cmdLine.PMin.ToString();
            upperLimitSpec.Expression = cmdLine.PMax.ToString();

            minHPosition = cmdLine.HminValue;
            minVPosition = cmdLine.VminValue;
            minDeviceValue = cmdLine.MinValue;
            minValue = cmdLine.MinValue;

            maxHPosition = cmdLine.HValue;
            maxVPosition = cmdLine.VValue;
            maxDeviceValue = cmdLine.Value;
            maxValue = cmdLine.Value;

            DeviceUnit = context.atfUnit(cmdLine.PUnit);
            ResultUnit = context.atfUnit(cmdLine.PUnit);

            ResultX = cmdLine.XValue;
            // Y receives the line's main value, the same number that is used as the maximum.
            ResultY = cmdLine.Value;
            ResultZ = cmdLine.ZValue;
            ResultT = cmdLine.TcValue;

            State = CommandState.csDone;
        }

        /// <summary>
        /// A missing colour area counts as a pass, so a null area never excludes a point. This
        /// variant tests chromaticity x, y.
        /// </summary>
        public bool _func_insideColorArea(IDependenceTarget target, Data.ColorArea colorArea, float x, float y)
        {
            if (colorArea == null)
            {
                return true;
            }

            return colorArea._Inside(x, y);
        }

        /// <summary>
        /// Same null-area rule as above, but the test uses tristimulus X, Y, Z.
        /// </summary>
        public bool _func_insideColorAreaXYZ(IDependenceTarget target, Data.ColorArea colorArea, float X, float Y, float Z)
        {
            if (colorArea == null)
            {
                return true;
            }

            return colorArea._Inside(X, Y, Z);
        }

        /// <summary>
        /// The area interval is ordered horizontal first, then vertical. Each interval is built
        /// from the command's single setpoint.
        /// </summary>
        public FloatInterval[] GetAreaInterval()
        {
            return new FloatInterval[] { GetHorizontalInterval(), GetVerticalInterval() };
        }

        public FloatInterval GetHorizontalInterval()
        {
            return FloatInterval.FromValue(H);
        }

        public FloatInterval GetVerticalInterval()
        {
            return FloatInterval.FromValue(V);
        }

        /// <summary>
        /// Each _prop_ getter creates its property through _CreateProperty on first access and then
        /// reuses it. The setter only replaces the backing reference and creates nothing.
        /// </summary>
        public virtual IValueProperty<float> _prop_H
        {
            get
            {
                if (null == _m_prop_H)
                {
                    _CreateProperty(_fieldID_H, ref _m_prop_H);
                }

                return _m_prop_H;
            }

            set
            {
                _m_prop_H = value;
            }
        }

        /// <summary>
        /// Reading or writing H goes through _prop_H, so the first use creates the property.
        /// </summary>
        public float H
        {
            get { return _prop_H.Value; }
            set { _prop_H.Value = value; }
        }

        public virtual IValueProperty<float> _prop_V
        {
            get
            {
                if (null == _m_prop_V)
                {
                    _CreateProperty(_fieldID_V, ref _m_prop_V);
                }

                return _m_prop_V;
            }

            set
            {
                _m_prop_V = value;
            }
        }

        public float V
        {
            get { return _prop_V.Value; }
            set { _prop_V.Value = value; }
        }

        public virtual IValueProperty<float> _prop_ResultX
        {
            get
            {
                if (null == _m_prop_ResultX)
                {
                    _CreateProperty(_fieldID_ResultX, ref _m_prop_ResultX);
                }

                return _m_prop_ResultX;
            }

            set
            {
                _m_prop_ResultX = value;
            }
        }

        public float ResultX
        {
            get { return _prop_ResultX.Value; }
            set { _prop_ResultX.Value = value; }
        }

        public virtual IValueProperty<float> _prop_ResultY
        {
            get
            {
                if (null == _m_prop_ResultY)
                {
                    _CreateProperty(_fieldID_ResultY, ref _m_prop_ResultY);
                }

                return _m_prop_ResultY;
            }

            set
            {
                _m_prop_ResultY = value;
            }
        }

        public float ResultY
        {
            get { return _prop_ResultY.Value; }
            set { _prop_ResultY.Value = value; }
        }

        public virtual IValueProperty<float> _prop_ResultZ
        {
            get
            {
                if (null == _m_prop_ResultZ)
                {
                    _CreateProperty(_fieldID_ResultZ, ref _m_prop_ResultZ);
                }

                return _m_prop_ResultZ;
            }

            set
            {
                _m_prop_ResultZ = value;
            }
        }

        public float ResultZ
        {
            get { return _prop_ResultZ.Value; }
            set { _prop_ResultZ.Value = value; }
        }

        public virtual IValueProperty<float> _prop_ResultT
        {
            get
            {
                if (null == _m_prop_ResultT)
                {
                    _CreateProperty(_fieldID_ResultT, ref _m_prop_ResultT);
                }

                return _m_prop_ResultT;
            }

            set
            {
                _m_prop_ResultT = value;
            }
        }

        public float ResultT
        {
            get { return _prop_ResultT.Value; }
            set { _prop_ResultT.Value = value; }
        }

        /// <summary>
        /// Stored chromaticity x, following the same lazy creation pattern as the other properties.
        /// </summary>
        public virtual IValueProperty<float> _prop_xcolor
        {
            get
            {
                if (null == _m_prop_xcolor)
                {
                    _CreateProperty(_fieldID_xcolor, ref _m_prop_xcolor);
                }

                return _m_prop_xcolor;
            }

            set
            {
                _m_prop_xcolor = value;
            }
        }

        public float xcolor
        {
            get { return _prop_xcolor.Value; }
            set { _prop_xcolor.Value = value; }
        }

        /// <summary>
        /// Stored chromaticity y, following the same lazy creation pattern.
        /// </summary>
        public virtual IValueProperty<float> _prop_ycolor
        {
            get
            {
                if (null == _m_prop_ycolor)
                {
                    _CreateProperty(_fieldID_ycolor, ref _m_prop_ycolor);
                }

                return _m_prop_ycolor;
            }

            set
            {
                _m_prop_ycolor = value;
            }
        }

        public float ycolor
        {
            get { return _prop_ycolor.Value; }
            set { _prop_ycolor.Value = value; }
        }
    }
}
