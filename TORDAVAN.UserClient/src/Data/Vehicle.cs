using log4net;
using ELVIFEN.L2I;
using ELVIFEN.Mathnet;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Data.PolyWorks;
using VELNENEX.Core;
using System;
using System.ComponentModel;
using System.Reflection;

namespace TORDAVAN.UserClient.Data
{
    public class Vehicle : VELNENEX.Core.Object
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "7ac723dd-9b5e-460c-9065-2ff0b2ca8dfd";

        private VELNENEX.Core.IValueProperty<string> _m_prop_VehicleDescription;
        private VELNENEX.Core.IValueProperty<string> _m_prop_PolyWorksFilename;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_WheelFrontLeftPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_WheelFrontRightPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_WheelRearLeftPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_WheelRearRightPosition;
        private VELNENEX.Core.IValueProperty<double> _m_prop_CarAngularOffset;
        private VELNENEX.Core.IValueProperty<double> _m_prop_CarDisplacement;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_LeftLowBeamRAWPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_LeftLowBeamPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_LeftHighBeamRAWPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_LeftHighBeamPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_RightLowBeamRAWPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_RightLowBeamPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_RightHighBeamRAWPosition;
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_RightHighBeamPosition;
        private VELNENEX.Core.IValueProperty<string> _m_prop_LeftLowBeamPositionString;
        private VELNENEX.Core.IValueProperty<string> _m_prop_LeftHighBeamPositionString;
        private VELNENEX.Core.IValueProperty<string> _m_prop_RightLowBeamPositionString;
        private VELNENEX.Core.IValueProperty<string> _m_prop_RightHighBeamPositionString;

        public Vehicle(VELNENEX.Core.IComplexProperty parent) : base(parent) { }

        public override void _InitPhase2()
        {
            base._InitPhase2();

            PropertyChanged += Vehicle_PropertyChanged;

            _prop_WheelFrontLeftPosition.ValueChanged += WheelFrontLeftPosition_ValueChanged;

            // The looked-up point is not used here. This only adds a second change handler when
            // the wheel ID is already valid.
            if (_prop_WheelFrontLeftPosition.Value.IsValid()) { Point3D point3D = _Repository.TryGet<Point3D>(_prop_WheelFrontLeftPosition.Value); _prop_WheelFrontLeftPosition.ValueChanged += WheelFrontLeftPosition_Changed; }

            ObjectID idx = ObjectID;
            ObjectID idy = WheelFrontLeftPosition;
            // Points are only created when the front left wheel has no valid ID. This is taken as
            // a sign that the stored object was never set up.
            if (!idy.IsValid())
                InitPoints(_Repository.BaseRepository);

            // The angle and shift are worked out again on every load, so stored beam positions
            // always follow the current wheel data.
            CheckRotation(this);

        }


        /// <summary>
        /// Works out the vehicle's turn about Z and its sideways shift from the four wheel points,
        /// then writes the turned headlamp positions. A null vehicle is ignored. Every failure is
        /// logged and swallowed, so callers never see an exception from this method.
        /// </summary>
        public static void CheckRotation(Vehicle vehicle)
        {
            if (vehicle == null) return;
            try
            {
                // InitPoints runs first so that every position ID refers to an object before any
                // lookup. It only fills empty fields and never overwrites existing ones.
                vehicle.InitPoints(vehicle._Repository);
                Point3D fl = vehicle._Repository.TryGet<Point3D>(vehicle.WheelFrontLeftPosition);
                // A wheel point that cannot be found is replaced by a fresh point created with
                // false. That point is not assigned to the vehicle, so the angle is worked out on
                // it alone.
                if (fl == null) fl = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D fr = vehicle._Repository.TryGet<Point3D>(vehicle.WheelFrontRightPosition);
                if (fr == null) fr = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D rl = vehicle._Repository.TryGet<Point3D>(vehicle.WheelRearLeftPosition);
                if (rl == null) rl = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D rr = vehicle._Repository.TryGet<Point3D>(vehicle.WheelRearRightPosition);
                if (rr == null) rr = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                double angleOffset = PolyWorksCSV.AnalyseAngle(fl, fr, rl, rr);
                // The property is only written when the value differs, so an unchanged angle
                // raises no change event.
                if (vehicle.CarAngularOffset != angleOffset) vehicle.CarAngularOffset = angleOffset;

                // Turn the wheel points back by the measured angle so the wheel axis runs along X.
                // The rotated copies go to the local temp repository with no target ID, so they
                // are never stored as vehicle data.
                Point3D fl2 = fl.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
                Point3D fr2 = fr.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
                Point3D rl2 = rl.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
                Point3D rr2 = rr.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
                // The angle is measured again on the turned points and its absolute value is kept,
                // but nothing below reads it. For a correct turn it should come out close to zero.
                double angleOffset2 = PolyWorksCSV.AnalyseAngle(fl2, fr2, rl2, rr2);
                angleOffset2 = Math.Abs(angleOffset2);
                Point3D front = Point3D.Mean(fl2, fr2);
                Point3D rear = Point3D.Mean(rl2, rr2);
                // The sideways shift is the mean Y of the front axle middle and the rear axle
                // middle, taken after the turn. Example: front Y 12 and rear Y 8 give a
                // displacement of 10.
                double displacement = (front.Y + rear.Y) / 2;
                // As with the angle, the displacement is only written when it differs, so an
                // unchanged value raises no change event.
                if (vehicle.CarDisplacement != displacement) vehicle.CarDisplacement = displacement;


                // A missing raw headlamp point is replaced by a fresh point created with false,
                // which is never assigned back to the vehicle. The turn then runs on that fresh
                // point.
                Point3D lowL = vehicle._Repository.TryGet<Point3D>(vehicle.LeftLowBeamRAWPosition);
                if (lowL == null) lowL = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D lowR = vehicle._Repository.TryGet<Point3D>(vehicle.RightLowBeamRAWPosition);
                if (lowR == null) lowR = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D highL = vehicle._Repository.TryGet<Point3D>(vehicle.LeftHighBeamRAWPosition);
                if (highL == null) highL = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                Point3D highR = vehicle._Repository.TryGet<Point3D>(vehicle.RightHighBeamRAWPosition);
                if (highR == null) highR = vehicle._Repository.create<Point3D>(Point3D._ClassID, false);
                // Headlamp points are turned by the same negative angle as the wheels. Here the
                // target IDs are the stored beam positions and the main repository is used, so the
                // turned result goes into the vehicle's beam position objects. The raw points are
                // left as they are.
                Point3D lowL2 = lowL.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.LeftLowBeamPosition, vehicle._Repository);
                Point3D lowR2 = lowR.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.RightLowBeamPosition, vehicle._Repository);
                Point3D highL2 = highL.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.LeftHighBeamPosition, vehicle._Repository);
                Point3D highR2 = highR.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.RightHighBeamPosition, vehicle._Repository);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }


        /// <summary>
        /// Gives every empty position property a new point in the base repository and a display
        /// name. Fields that already hold a valid, non-null ID are left untouched, so running this
        /// again changes nothing.
        /// </summary>
        private void InitPoints(VELNENEX.Core.IRepository repository)
        {
            try
            {
                // reset just empty fields
                if (!WheelFrontLeftPosition.IsValid() | WheelFrontLeftPosition.IsNull())
                {
                    Log.Debug("Initiating WheelFrontLeftPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    // If creation returns null the field stays empty and only a warning is logged.
                    // Later lookups must then allow for a missing point.
                    if (o3 != null) { WheelFrontLeftPosition = o3.ObjectID; o3.Name = "Wheel front left"; }
                    else Log.Warn("Error creating Point3D at WheelFrontLeftPosition");
                }

                if (!WheelFrontRightPosition.IsValid() | WheelFrontRightPosition.IsNull())
                {
                    Log.Debug("Initiating WheelFrontRightPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { WheelFrontRightPosition = o3.ObjectID; o3.Name = "Wheel front right"; }
                    else Log.Warn("Error creating Point3D at WheelFrontRightPosition");
                }

                if (!WheelRearLeftPosition.IsValid() | WheelRearLeftPosition.IsNull())
                {
                    Log.Debug("Initiating WheelRearLeftPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { WheelRearLeftPosition = o3.ObjectID; o3.Name = "Wheel rear left"; }
                    else Log.Warn("Error creating Point3D at WheelRearLeftPosition");
                }

                if (!WheelRearRightPosition.IsValid() | WheelRearRightPosition.IsNull())
                {
                    Log.Debug("Initiating WheelRearRightPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { WheelRearRightPosition = o3.ObjectID; o3.Name = "Wheel rear right"; }
                    else Log.Warn("Error creating Point3D at WheelRearRightPosition");
                }

                if (!LeftLowBeamRAWPosition.IsValid() | LeftLowBeamRAWPosition.IsNull())
                {
                    Log.Debug("Initiating LeftLowBeamRAWPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { LeftLowBeamRAWPosition = o3.ObjectID; o3.Name = "LowBeam left raw"; }
                    else Log.Warn("Error creating Point3D at LeftLowBeamRAWPosition");
                }

                if (!RightLowBeamRAWPosition.IsValid() | RightLowBeamRAWPosition.IsNull())
                {
                    Log.Debug("Initiating RightLowBeamRAWPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { RightLowBeamRAWPosition = o3.ObjectID; o3.Name = "LowBeam right raw"; }
                    else Log.Warn("Error creating Point3D at RightLowBeamRAWPosition");
                }

                if (!LeftHighBeamRAWPosition.IsValid() | LeftHighBeamRAWPosition.IsNull())
                {
                    Log.Debug("Initiating LeftHighBeamRAWPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { LeftHighBeamRAWPosition = o3.ObjectID; o3.Name = "HighBeam left raw"; }
                    else Log.Warn("Error creating Point3D at LeftHighBeamRAWPosition");
                }

                if (!RightHighBeamRAWPosition.IsValid() | RightHighBeamRAWPosition.IsNull())
                {
                    Log.Debug("Initiating RightHighBeamRAWPosition");
                    var o3 = repository.BaseRepository.Create<Point3D>();
                    if (o3 != null) { RightHighBeamRAWPosition = o3.ObjectID; o3.Name = "HighBeam right raw"; }
                    else Log.Warn("Error creating Point3D at RightHighBeamRAWPosition");
                }


                if (!LeftLowBeamPosition.IsValid() | LeftLowBeamPosition.IsNull())
                { Log.Debug("Initiating LeftLowBeamPosition"); var o3 = repository.BaseRepository.Create<Point3D>(); if (o3 != null) { LeftLowBeamPosition = o3.ObjectID; o3.Name = "LowBeam left"; } else Log.Warn("Error creating Point3D at LeftLowBeamPosition"); }
                if (!LeftHighBeamPosition.IsValid() | LeftHighBeamPosition.IsNull())
                { Log.Debug("Initiating LeftHighBeamPosition"); var o3 = repository.BaseRepository.Create<Point3D>(); if (o3 != null) { LeftHighBeamPosition = o3.ObjectID; o3.Name = "HighBeam left"; } else Log.Warn("Error creating Point3D at LeftHighBeamPosition"); }
                if (!RightLowBeamPosition.IsValid() | RightLowBeamPosition.IsNull())
                { Log.Debug("Initiating RightLowBeamPosition"); var o3 = repository.BaseRepository.Create<Point3D>(); if (o3 != null) { RightLowBeamPosition = o3.ObjectID; o3.Name = "LowBeam right"; } else Log.Warn("Error creating Point3D at RightLowBeamPosition"); }
                if (!RightHighBeamPosition.IsValid() | RightHighBeamPosition.IsNull())
                { Log.Debug("Initiating RightHighBeamPosition"); var o3 = repository.BaseRepository.Create<Point3D>(); if (o3 != null) { RightHighBeamPosition = o3.ObjectID; o3.Name = "HighBeam right"; } else Log.Warn("Error creating Point3D at RightHighBeamPosition"); }


                SetCoordinateStrings();
                // Synchronize runs once after all fields are filled, so the new points and IDs are
                // committed together.
                repository._Synchronize();

            }
            catch (Exception ex) { Log.Error(ex.Message, ex); }
        }

        /// <summary>
        /// Resets all raw and turned headlamp points to one given position. All four wheel points
        /// go back to the origin, and the angle and shift are set to zero. The result is a vehicle
        /// that is neither turned nor shifted, with its lamps at (x, y, z).
        /// </summary>
        public void InitSinglePosition(double x, double y, double z)
        {
            // InitPoints already fills any empty left low raw field, so the branches below mostly
            // find an existing valid ID.
            InitPoints(_Repository);

            Point3D p;

            // raw positions are the zero positions:
            if (!LeftLowBeamRAWPosition.IsNull())
            {
                if (LeftLowBeamRAWPosition.IsValid())
                    p = _Repository.TryGet<Point3D>(LeftLowBeamRAWPosition);
                else
                    p = _Repository.BaseRepository.Create<Point3D>();
            }
            else
                p = _Repository.BaseRepository.Create<Point3D>();
            // This throws if the lookup returned null, because p is read here before the null-safe
            // call below. The exception is not caught in this method.
            LeftLowBeamRAWPosition = p.ObjectID;

            p?.SetXYZ(x, y, z);

            // The other raw points are only set if they exist. A missing point is skipped without
            // a log entry.
            Point3D rr = _Repository.TryGet<Point3D>(RightLowBeamRAWPosition); rr?.SetXYZ(x, y, z);
            Point3D lh = _Repository.TryGet<Point3D>(LeftHighBeamRAWPosition); lh?.SetXYZ(x, y, z);
            Point3D rh = _Repository.TryGet<Point3D>(RightHighBeamRAWPosition); rh?.SetXYZ(x, y, z);

            // set the initial positions
            Point3D lowL = _Repository.TryGet<Point3D>(LeftLowBeamPosition); lowL?.SetXYZ(x, y, z);
            Point3D lowR = _Repository.TryGet<Point3D>(RightLowBeamPosition); lowR?.SetXYZ(x, y, z);
            Point3D highL = _Repository.TryGet<Point3D>(LeftHighBeamPosition); highL?.SetXYZ(x, y, z);
            Point3D highR = _Repository.TryGet<Point3D>(RightHighBeamPosition); highR?.SetXYZ(x, y, z);

            SetCoordinateStrings();
            // Wheel points are set to the origin after the lamps. CheckRotation on these points
            // would then analyse four identical points.
            Point3D fl = _Repository.TryGet<Point3D>(WheelFrontLeftPosition); fl?.SetXYZ(0, 0, 0);
            Point3D fr = _Repository.TryGet<Point3D>(WheelFrontRightPosition); fr?.SetXYZ(0, 0, 0);
            Point3D rl = _Repository.TryGet<Point3D>(WheelRearLeftPosition); rl?.SetXYZ(0, 0, 0);
            Point3D rr2 = _Repository.TryGet<Point3D>(WheelRearRightPosition); rr2?.SetXYZ(0, 0, 0);
            // Both values are written directly. Unlike CheckRotation, this write is not skipped
            // when the value is unchanged.
            CarAngularOffset = 0;
            CarDisplacement = 0;
        }

        public void SetCoordinateStrings()
        {
        }

        #region property signal handling

        private void Vehicle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to a beam position property, raw or turned, rebuilds the coordinate
            // strings. The String check stops the string properties' own changes from looping back
            // into this.
            if (e.PropertyName.Contains("BeamPosition") && !e.PropertyName.Contains("String"))
                SetCoordinateStrings();
        }


        private void WheelFrontLeftPosition_Changed(IPropertyBase sender, ValueChangedEventArgs e)
        {
        }

        private void WheelFrontLeftPosition_ValueChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Attaches one shared handler to all four wheel properties. Calling it twice would attach
        /// each handler twice.
        /// </summary>
        private void InitEvents()
        {
            _prop_WheelFrontLeftPosition.ValueChanged += WheelPositionChanged;
            _prop_WheelFrontRightPosition.ValueChanged += WheelPositionChanged;
            _prop_WheelRearLeftPosition.ValueChanged += WheelPositionChanged;
            _prop_WheelRearRightPosition.ValueChanged += WheelPositionChanged;

        }

        private void WheelPositionChanged(IPropertyBase sender, ValueChangedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Loads a PolyWorks CSV file into the given vehicle and works out its angle and shift.
        /// When vehicle is null no new vehicle is made, so the method returns null. Read and parse
        /// errors are logged and also give back the vehicle reference, which may have been only
        /// partly updated.
        /// </summary>
        public static Vehicle VehicleFromPolyWorksCSV(string filename, Vehicle vehicle)
        {
            Vehicle v = null;

            try
            {
                PolyWorksCSV csv = PolyWorksCSV.FromFile(filename);
                if (vehicle != null)
                    v = vehicle;
                else
                    Log.Info("Vehicle is null, will create a new one");
                // A null CSV leaves the vehicle unchanged, and the angle is not worked out again.
                if (csv != null)
                {
                    PolyWorksCSV lastUsedPolyWorksCSV = csv;
                    lastUsedPolyWorksCSV.SetPolyWorksContent(v);
                    // The rotation runs after the CSV content is written, so it sees the newly
                    // loaded wheel and lamp points.
                    CheckRotation(v);
                }
                else
                    Log.Info("No PolyWorksCSV loaded from " + filename);
            }
            catch (Exception ex) { Log.Error(ex.Message, ex); }

            return v;
        }

        /// <summary>
        /// Each _prop accessor creates its property on first use from its field ID and caches it.
        /// The field ID GUIDs below identify each stored value and must stay fixed for stored data
        /// to load.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<string> _prop_VehicleDescription
        {
            get { if (_m_prop_VehicleDescription == null) _CreateProperty(Vehicle._fieldID_VehicleDescription, ref _m_prop_VehicleDescription); return _m_prop_VehicleDescription; }
            set { _m_prop_VehicleDescription = value; }
        }
        public string VehicleDescription
        {
            get { return _prop_VehicleDescription.Value; }
            set { _prop_VehicleDescription.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<string> _prop_PolyWorksFilename
        {
            get { if (_m_prop_PolyWorksFilename == null) _CreateProperty(Vehicle._fieldID_PolyWorksFilename, ref _m_prop_PolyWorksFilename); return _m_prop_PolyWorksFilename; }
            set { _m_prop_PolyWorksFilename = value; }
        }
        public string PolyWorksFilename
        {
            get { return _prop_PolyWorksFilename.Value; }
            set { _prop_PolyWorksFilename.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_WheelFrontLeftPosition
        {
            get { if (_m_prop_WheelFrontLeftPosition == null) _CreateProperty(Vehicle._fieldID_WheelFrontLeftPosition, ref _m_prop_WheelFrontLeftPosition); return _m_prop_WheelFrontLeftPosition; }
            set { _m_prop_WheelFrontLeftPosition = value; }
        }
        public ObjectID WheelFrontLeftPosition
        {
            get { return _prop_WheelFrontLeftPosition.Value; }
            set { _prop_WheelFrontLeftPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_WheelFrontRightPosition
        {
            get { if (_m_prop_WheelFrontRightPosition == null) _CreateProperty(Vehicle._fieldID_WheelFrontRightPosition, ref _m_prop_WheelFrontRightPosition); return _m_prop_WheelFrontRightPosition; }
            set { _m_prop_WheelFrontRightPosition = value; }
        }
        public ObjectID WheelFrontRightPosition
        {
            get { return _prop_WheelFrontRightPosition.Value; }
            set { _prop_WheelFrontRightPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_WheelRearLeftPosition
        {
            get { if (_m_prop_WheelRearLeftPosition == null) _CreateProperty(Vehicle._fieldID_WheelRearLeftPosition, ref _m_prop_WheelRearLeftPosition); return _m_prop_WheelRearLeftPosition; }
            set { _m_prop_WheelRearLeftPosition = value; }
        }
        public ObjectID WheelRearLeftPosition
        {
            get { return _prop_WheelRearLeftPosition.Value; }
            set { _prop_WheelRearLeftPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_WheelRearRightPosition
        {
            get { if (_m_prop_WheelRearRightPosition == null) _CreateProperty(Vehicle._fieldID_WheelRearRightPosition, ref _m_prop_WheelRearRightPosition); return _m_prop_WheelRearRightPosition; }
            set { _m_prop_WheelRearRightPosition = value; }
        }
        public ObjectID WheelRearRightPosition
        {
            get { return _prop_WheelRearRightPosition.Value; }
            set { _prop_WheelRearRightPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<double> _prop_CarAngularOffset
        {
            get { if (_m_prop_CarAngularOffset == null) _CreateProperty(Vehicle._fieldID_CarAngularOffset, ref _m_prop_CarAngularOffset); return _m_prop_CarAngularOffset; }
            set { _m_prop_CarAngularOffset = value; }
        }
        public double CarAngularOffset
        {
            get { return _prop_CarAngularOffset.Value; }
            set { _prop_CarAngularOffset.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<double> _prop_CarDisplacement
        {
            get { if (_m_prop_CarDisplacement == null) _CreateProperty(Vehicle._fieldID_CarDisplacement, ref _m_prop_CarDisplacement); return _m_prop_CarDisplacement; }
            set { _m_prop_CarDisplacement = value; }
        }
        public double CarDisplacement
        {
            get { return _prop_CarDisplacement.Value; }
            set { _prop_CarDisplacement.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_LeftLowBeamRAWPosition
        {
            get { if (_m_prop_LeftLowBeamRAWPosition == null) _CreateProperty(Vehicle._fieldID_LeftLowBeamRAWPosition, ref _m_prop_LeftLowBeamRAWPosition); return _m_prop_LeftLowBeamRAWPosition; }
            set { _m_prop_LeftLowBeamRAWPosition = value; }
        }
        public ObjectID LeftLowBeamRAWPosition
        {
            get { return _prop_LeftLowBeamRAWPosition.Value; }
            set { _prop_LeftLowBeamRAWPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_LeftLowBeamPosition
        {
            get { if (_m_prop_LeftLowBeamPosition == null) _CreateProperty(Vehicle._fieldID_LeftLowBeamPosition, ref _m_prop_LeftLowBeamPosition); return _m_prop_LeftLowBeamPosition; }
            set { _m_prop_LeftLowBeamPosition = value; }
        }
        public ObjectID LeftLowBeamPosition
        {
            get { return _prop_LeftLowBeamPosition.Value; }
            set { _prop_LeftLowBeamPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_LeftHighBeamRAWPosition
        {
            get { if (_m_prop_LeftHighBeamRAWPosition == null) _CreateProperty(Vehicle._fieldID_LeftHighBeamRAWPosition, ref _m_prop_LeftHighBeamRAWPosition); return _m_prop_LeftHighBeamRAWPosition; }
            set { _m_prop_LeftHighBeamRAWPosition = value; }
        }
        public ObjectID LeftHighBeamRAWPosition
        {
            get { return _prop_LeftHighBeamRAWPosition.Value; }
            set { _prop_LeftHighBeamRAWPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_LeftHighBeamPosition
        {
            get { if (_m_prop_LeftHighBeamPosition == null) _CreateProperty(Vehicle._fieldID_LeftHighBeamPosition, ref _m_prop_LeftHighBeamPosition); return _m_prop_LeftHighBeamPosition; }
            set { _m_prop_LeftHighBeamPosition = value; }
        }
        public ObjectID LeftHighBeamPosition
        {
            get { return _prop_LeftHighBeamPosition.Value; }
            set { _prop_LeftHighBeamPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_RightLowBeamRAWPosition
        {
            get { if (_m_prop_RightLowBeamRAWPosition == null) _CreateProperty(Vehicle._fieldID_RightLowBeamRAWPosition, ref _m_prop_RightLowBeamRAWPosition); return _m_prop_RightLowBeamRAWPosition; }
            set { _m_prop_RightLowBeamRAWPosition = value; }
        }
        public ObjectID RightLowBeamRAWPosition
        {
            get { return _prop_RightLowBeamRAWPosition.Value; }
            set { _prop_RightLowBeamRAWPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_RightLowBeamPosition
        {
            get { if (_m_prop_RightLowBeamPosition == null) _CreateProperty(Vehicle._fieldID_RightLowBeamPosition, ref _m_prop_RightLowBeamPosition); return _m_prop_RightLowBeamPosition; }
            set { _m_prop_RightLowBeamPosition = value; }
        }
        public ObjectID RightLowBeamPosition
        {
            get { return _prop_RightLowBeamPosition.Value; }
            set { _prop_RightLowBeamPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_RightHighBeamRAWPosition
        {
            get { if (_m_prop_RightHighBeamRAWPosition == null) _CreateProperty(Vehicle._fieldID_RightHighBeamRAWPosition, ref _m_prop_RightHighBeamRAWPosition); return _m_prop_RightHighBeamRAWPosition; }
            set { _m_prop_RightHighBeamRAWPosition = value; }
        }
        public ObjectID RightHighBeamRAWPosition
        {
            get { return _prop_RightHighBeamRAWPosition.Value; }
            set { _prop_RightHighBeamRAWPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<ObjectID> _prop_RightHighBeamPosition
        {
            get { if (_m_prop_RightHighBeamPosition == null) _CreateProperty(Vehicle._fieldID_RightHighBeamPosition, ref _m_prop_RightHighBeamPosition); return _m_prop_RightHighBeamPosition; }
            set { _m_prop_RightHighBeamPosition = value; }
        }
        public ObjectID RightHighBeamPosition
        {
            get { return _prop_RightHighBeamPosition.Value; }
            set { _prop_RightHighBeamPosition.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<string> _prop_LeftLowBeamPositionString
        {
            get { if (_m_prop_LeftLowBeamPositionString == null) _CreateProperty(Vehicle._fieldID_LeftLowBeamPositionString, ref _m_prop_LeftLowBeamPositionString); return _m_prop_LeftLowBeamPositionString; }
            set { _m_prop_LeftLowBeamPositionString = value; }
        }
        public string LeftLowBeamPositionString
        {
            get { return _prop_LeftLowBeamPositionString.Value; }
            set { _prop_LeftLowBeamPositionString.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<string> _prop_LeftHighBeamPositionString
        {
            get { if (_m_prop_LeftHighBeamPositionString == null) _CreateProperty(Vehicle._fieldID_LeftHighBeamPositionString, ref _m_prop_LeftHighBeamPositionString); return _m_prop_LeftHighBeamPositionString; }
            set { _m_prop_LeftHighBeamPositionString = value; }
        }
        public string LeftHighBeamPositionString
        {
            get { return _prop_LeftHighBeamPositionString.Value; }
            set { _prop_LeftHighBeamPositionString.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<string> _prop_RightLowBeamPositionString
        {
            get { if (_m_prop_RightLowBeamPositionString == null) _CreateProperty(Vehicle._fieldID_RightLowBeamPositionString, ref _m_prop_RightLowBeamPositionString); return _m_prop_RightLowBeamPositionString; }
            set { _m_prop_RightLowBeamPositionString = value; }
        }
        public string RightLowBeamPositionString
        {
            get { return _prop_RightLowBeamPositionString.Value; }
            set { _prop_RightLowBeamPositionString.Value = value; }
        }

        public virtual VELNENEX.Core.IValueProperty<string> _prop_RightHighBeamPositionString
        {
            get { if (_m_prop_RightHighBeamPositionString == null) _CreateProperty(Vehicle._fieldID_RightHighBeamPositionString, ref _m_prop_RightHighBeamPositionString); return _m_prop_RightHighBeamPositionString; }
            set { _m_prop_RightHighBeamPositionString = value; }
        }
        public string RightHighBeamPositionString
        {
            get { return _prop_RightHighBeamPositionString.Value; }
            set { _prop_RightHighBeamPositionString.Value = value; }
        }

        /// <summary>
        /// The class ID comes from _ClassIDString. Changing either one breaks the link to objects
        /// already stored under the old ID.
        /// </summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(Vehicle._ClassIDString);
        public static readonly System.Guid _fieldID_VehicleDescription = new System.Guid("7e4117e5-4711-f1ed-0105-000000000001");
        public static readonly System.Guid _fieldID_PolyWorksFilename = new System.Guid("52a8160d-aad1-4780-9e20-14d5e320e3cb");
        public static readonly System.Guid _fieldID_WheelFrontLeftPosition = new System.Guid("9a6aa7ff-9600-4767-9b5b-19746d06c92b");
        public static readonly System.Guid _fieldID_WheelFrontRightPosition = new System.Guid("5d3d338b-8700-49a8-96ed-73cf9234a00b");
        public static readonly System.Guid _fieldID_WheelRearLeftPosition = new System.Guid("24086cc0-6d14-4730-af02-5df493e8b22f");
        public static readonly System.Guid _fieldID_WheelRearRightPosition = new System.Guid("d8c66ddd-21d3-479b-a099-41aa59eb76ca");
        public static readonly System.Guid _fieldID_CarAngularOffset = new System.Guid("5305994f-1eb6-4e4c-898e-8a21a6bc0361");
        public static readonly System.Guid _fieldID_CarDisplacement = new System.Guid("8872e612-0fbf-4c34-89f0-837aea4e1794");
        public static readonly System.Guid _fieldID_LeftLowBeamRAWPosition = new System.Guid("9741a331-1434-4f61-9142-e919aabd6062");
        public static readonly System.Guid _fieldID_LeftLowBeamPosition = new System.Guid("be8a6f96-6e1e-4446-b8ad-ce0da0e2e6a0");
        public static readonly System.Guid _fieldID_LeftHighBeamRAWPosition = new System.Guid("14ba1da0-9504-416c-acd0-97d8b80f54a1");
        public static readonly System.Guid _fieldID_LeftHighBeamPosition = new System.Guid("5aeb37a5-5290-4860-8538-571bbacde1fb");
        public static readonly System.Guid _fieldID_RightLowBeamRAWPosition = new System.Guid("3a49d093-f4dd-4db3-beb4-0280ff4e662a");
        public static readonly System.Guid _fieldID_RightLowBeamPosition = new System.Guid("e67259ab-be32-4aaa-a365-382473c77a6f");
        public static readonly System.Guid _fieldID_RightHighBeamRAWPosition = new System.Guid("f90a4e74-a0a0-432e-8419-15c11825de5d");
        public static readonly System.Guid _fieldID_RightHighBeamPosition = new System.Guid("429c874b-7662-4c5a-bd21-c422a55d979e");
        public static readonly System.Guid _fieldID_LeftLowBeamPositionString = new System.Guid("50bed934-b5d5-46a1-9f92-e3be2e839e36");
        public static readonly System.Guid _fieldID_LeftHighBeamPositionString = new System.Guid("7502ccb0-b8be-4284-abff-a1a1ba048b39");
        public static readonly System.Guid _fieldID_RightLowBeamPositionString = new System.Guid("fefc7f88-996e-410f-8a18-624ff36118f2");
        public static readonly System.Guid _fieldID_RightHighBeamPositionString = new System.Guid("f80f2502-1a63-40f5-bc18-32e29586dddb");
    }
}
