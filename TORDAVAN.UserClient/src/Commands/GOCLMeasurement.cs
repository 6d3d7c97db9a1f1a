/*
 * Holds the settings and results of a headlamp measurement tied to a vehicle, and keeps the
 * selected headlamp position in step with the mounting side and light function. After the base
 * initialisation, _InitPhase2 subscribes to changes of Mounting, LightFunction and both
 * selected-location properties, runs SelectHeadlampLocation once, and creates a vehicle if none is
 * set. SelectHeadlampLocation maps side and beam type to one of the vehicle's four rotated beam
 * positions. When that rotated location changes, its handler picks the matching raw position, sets
 * one of four selection flags and refreshes the coordinate strings. PerformAction answers the
 * "resetpositions" message by resetting the vehicle's positions.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using VELNENEX.Core;
using VELNENEX.Forms;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Commands;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Actions;
using System.Windows.Forms;
using Tools.Math;
using System.ComponentModel;
using VELNENEX.Forms.Actions;
using MathNet.Spatial.Euclidean;
using System.IO;
using System.Drawing.Imaging;
using Point3D = TORDAVAN.UserClient.Data.Point3D;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Besides being a Measurement, it implements ICommonActionDialog through PerformAction, which
    /// receives plain text messages.
    /// </summary>
    public class GOCLMeasurement : Measurement, VELNENEX.Forms.Actions.ICommonActionDialog
    {
        #region Fields

        /// <summary>
        /// Property-object slots, each null until its _prop_ getter creates it from the matching
        /// _fieldID_ GUID; the four bool slots back the flags that mark which headlamp is selected.
        /// </summary>
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_Vehicle;
        private IValueProperty<float> m_prop_CutOffInclination;
        private IValueProperty<string> m_prop_CutOffShape;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_SelectedHeadlampLocation3DRotated;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_SelectedHeadlampLocation3DUNRotated;
        private IValueProperty<string> m_prop_SelectedHeadlampPositionRotatedString;
        private IValueProperty<string> m_prop_SelectedHeadlampPositionUNRotatedString;
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_CutoffDisplayStyle;
        private IValueProperty<bool> m_prop_LeftHBSelected;
        private IValueProperty<bool> m_prop_RightHBSelected;
        private IValueProperty<bool> m_prop_LeftLBSelected;
        private IValueProperty<bool> m_prop_RightLBSelected;

        #endregion
        #region Properties


        #region _prop_Vehicle : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_Vehicle
        {
            get
            {
                // Lazy creation: the first get fills m_prop_Vehicle via _CreateProperty with
                // _fieldID_Vehicle; the setter swaps the property object itself, not its value.
                if (m_prop_Vehicle == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Vehicle, ref m_prop_Vehicle);
                return m_prop_Vehicle;
            }
            set
            {
                m_prop_Vehicle = value;
            }
        }
        /// <summary>
        /// Reference to the vehicle whose headlamp positions are used; _InitPhase2 creates a
        /// vehicle when this is null, but no handler is attached here, so setting it later does not
        /// rerun the headlamp selection.
        /// </summary>
        [ChangeRow]
        public VELNENEX.Core.ObjectID Vehicle { get { return _prop_Vehicle.Value; } set { _prop_Vehicle.Value = value; } }
        #endregion
        #region _prop_CutOffInclination : float

        public virtual IValueProperty<float> _prop_CutOffInclination
        {
            get
            {
                if (m_prop_CutOffInclination == null)
                    _CreateProperty<IValueProperty<float>>(_fieldID_CutOffInclination, ref m_prop_CutOffInclination);
                return m_prop_CutOffInclination;
            }
            set
            {
                m_prop_CutOffInclination = value;
            }
        }
        /// <summary>
        /// Listed under the Result category together with CutOffShape; nothing in this class writes
        /// either value.
        /// </summary>
        [ChangeRow]
        [Category("Result")]
        public float CutOffInclination { get { return _prop_CutOffInclination.Value; } set { _prop_CutOffInclination.Value = value; } }
        #endregion

        #region _prop_CutOffShape : string

        public virtual IValueProperty<string> _prop_CutOffShape
        {
            get
            {
                if (m_prop_CutOffShape == null)
                    _CreateProperty<IValueProperty<string>>(_fieldID_CutOffShape, ref m_prop_CutOffShape);
                return m_prop_CutOffShape;
            }
            set
            {
                m_prop_CutOffShape = value;
            }
        }
        [ChangeRow]
        [Category("Result")]
        public string CutOffShape { get { return _prop_CutOffShape.Value; } set { _prop_CutOffShape.Value = value; } }
        #endregion

        #region _prop_SelectedHeadlampLocation3DRotated : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_SelectedHeadlampLocation3DRotated
        {
            get
            {
                // The object returned here is the one _InitPhase2 attaches
                // SelectedHeadlampLocation3DRotated_ValueChanged to, so replacing it through the
                // setter afterwards leaves the new object without that handler.
                if (m_prop_SelectedHeadlampLocation3DRotated == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_SelectedHeadlampLocation3DRotated, ref m_prop_SelectedHeadlampLocation3DRotated);
                return m_prop_SelectedHeadlampLocation3DRotated;
            }
            set
            {
                m_prop_SelectedHeadlampLocation3DRotated = value;
            }
        }
        /// <summary>
        /// Set by SelectHeadlampLocation to one of the vehicle's four rotated beam positions; when
        /// it changes, its handler derives the raw location and the selection flags from it.
        /// </summary>
        [ChangeRow]
        public VELNENEX.Core.ObjectID SelectedHeadlampLocation3DRotated { get { return _prop_SelectedHeadlampLocation3DRotated.Value; } set { _prop_SelectedHeadlampLocation3DRotated.Value = value; } }
        #endregion




        #region _prop_SelectedHeadlampLocation3DUNRotated : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_SelectedHeadlampLocation3DUNRotated
        {
            get
            {
                if (m_prop_SelectedHeadlampLocation3DUNRotated == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_SelectedHeadlampLocation3DUNRotated, ref m_prop_SelectedHeadlampLocation3DUNRotated);
                return m_prop_SelectedHeadlampLocation3DUNRotated;
            }
            set
            {
                m_prop_SelectedHeadlampLocation3DUNRotated = value;
            }
        }
        /// <summary>
        /// Written by the rotated-location handler, which copies the vehicle's matching RAW
        /// position into it; its own change handler refreshes the unrotated coordinate string.
        /// </summary>
        [ChangeRow]
        public VELNENEX.Core.ObjectID SelectedHeadlampLocation3DUNRotated { get { return _prop_SelectedHeadlampLocation3DUNRotated.Value; } set { _prop_SelectedHeadlampLocation3DUNRotated.Value = value; } }
        #endregion

        #region _prop_SelectedHeadlampPositionRotatedString : string

        public virtual IValueProperty<string> _prop_SelectedHeadlampPositionRotatedString
        {
            get
            {
                if (m_prop_SelectedHeadlampPositionRotatedString == null)
                    _CreateProperty<IValueProperty<string>>(_fieldID_SelectedHeadlampPositionRotatedString, ref m_prop_SelectedHeadlampPositionRotatedString);
                return m_prop_SelectedHeadlampPositionRotatedString;
            }
            set
            {
                m_prop_SelectedHeadlampPositionRotatedString = value;
            }
        }
        /// <summary>
        /// Display text for the rotated location, copied from the selected point's CoordinateString
        /// whenever that location changes.
        /// </summary>
        [ProtectedProperty]
        public string SelectedHeadlampPositionRotatedString { get { return _prop_SelectedHeadlampPositionRotatedString.Value; } set { _prop_SelectedHeadlampPositionRotatedString.Value = value; } }
        #endregion

        #region _prop_SelectedHeadlampPositionUNRotatedString : string

        public virtual IValueProperty<string> _prop_SelectedHeadlampPositionUNRotatedString
        {
            get
            {
                if (m_prop_SelectedHeadlampPositionUNRotatedString == null)
                    _CreateProperty<IValueProperty<string>>(_fieldID_SelectedHeadlampPositionUNRotatedString, ref m_prop_SelectedHeadlampPositionUNRotatedString);
                return m_prop_SelectedHeadlampPositionUNRotatedString;
            }
            set
            {
                m_prop_SelectedHeadlampPositionUNRotatedString = value;
            }
        }
        [ProtectedProperty]
        public string SelectedHeadlampPositionUNRotatedString { get { return _prop_SelectedHeadlampPositionUNRotatedString.Value; } set { _prop_SelectedHeadlampPositionUNRotatedString.Value = value; } }
        #endregion

        #region _prop_CutoffDisplayStyle : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_CutoffDisplayStyle
        {
            get
            {
                if (m_prop_CutoffDisplayStyle == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_CutoffDisplayStyle, ref m_prop_CutoffDisplayStyle);
                return m_prop_CutoffDisplayStyle;
            }
            set
            {
                m_prop_CutoffDisplayStyle = value;
            }
        }
        [ProtectedProperty]
        public VELNENEX.Core.ObjectID CutoffDisplayStyle { get { return _prop_CutoffDisplayStyle.Value; } set { _prop_CutoffDisplayStyle.Value = value; } }
        #endregion

        #region _prop_LeftHBSelected : bool

        public virtual IValueProperty<bool> _prop_LeftHBSelected
        {
            get
            {
                if (m_prop_LeftHBSelected == null)
                    _CreateProperty<IValueProperty<bool>>(_fieldID_LeftHBSelected, ref m_prop_LeftHBSelected);
                return m_prop_LeftHBSelected;
            }
            set
            {
                m_prop_LeftHBSelected = value;
            }
        }
        /// <summary>
        /// The four selection flags are always written together by the rotated-location handler, so
        /// after a match exactly one of them is true.
        /// </summary>
        [ChangeRow]
        public bool LeftHBSelected { get { return _prop_LeftHBSelected.Value; } set { _prop_LeftHBSelected.Value = value; } }
        #endregion

        #region _prop_RightHBSelected : bool

        public virtual IValueProperty<bool> _prop_RightHBSelected
        {
            get
            {
                if (m_prop_RightHBSelected == null)
                    _CreateProperty<IValueProperty<bool>>(_fieldID_RightHBSelected, ref m_prop_RightHBSelected);
                return m_prop_RightHBSelected;
            }
            set
            {
                m_prop_RightHBSelected = value;
            }
        }
        [ChangeRow]
        public bool RightHBSelected { get { return _prop_RightHBSelected.Value; } set { _prop_RightHBSelected.Value = value; } }
        #endregion

        #region _prop_LeftLBSelected : bool

        public virtual IValueProperty<bool> _prop_LeftLBSelected
        {
            get
            {
                if (m_prop_LeftLBSelected == null)
                    _CreateProperty<IValueProperty<bool>>(_fieldID_LeftLBSelected, ref m_prop_LeftLBSelected);
                return m_prop_LeftLBSelected;
            }
            set
            {
                m_prop_LeftLBSelected = value;
            }
        }
        [ChangeRow]
        public bool LeftLBSelected { get { return _prop_LeftLBSelected.Value; } set { _prop_LeftLBSelected.Value = value; } }
        #endregion

        #region _prop_RightLBSelected : bool

        public virtual IValueProperty<bool> _prop_RightLBSelected
        {
            get
            {
                if (m_prop_RightLBSelected == null)
                    _CreateProperty<IValueProperty<bool>>(_fieldID_RightLBSelected, ref m_prop_RightLBSelected);
                return m_prop_RightLBSelected;
            }
            set
            {
                m_prop_RightLBSelected = value;
            }
        }
        [ChangeRow]
        public bool RightLBSelected { get { return _prop_RightLBSelected.Value; } set { _prop_RightLBSelected.Value = value; } }
        #endregion     
        #endregion
        #region Constructors
        #region Classdescription
        /// <summary>
        /// This is the GOCLMeasurement constructor.
        /// The first parameter is always the IObject parent.
        /// </summary>
        #endregion
        public GOCLMeasurement(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
        }

        #endregion

        #region Class constants

        public const string _ClassIDString = "0fa0f8da-f8e9-4de6-8086-9b1fda12f166";

        #endregion
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #region Functions

        #region Public

        /// <summary>
        /// Do some initialization after the constructor is done.
        /// </summary>
        /// <remarks>
        /// The constructor can call the abstractproperty <see cref="_Creating" />
        ///  or the <see cref="_Restoring" /> function to set up its values.<br />
        ///  The constructor can also call the abstractproperty <see cref="_Restoring" /> 
        ///  <seealso cref="_Replicating" />
        ///  <seealso cref="_Creating" />
        ///  function to set up those values. In bot cases all property-values are available in these functions.
        /// </remarks>
        public override void _InitPhase2()
        {
            // Base initialisation runs first, before this method attaches handlers to the
            // inherited Mounting and LightFunction properties.
            base._InitPhase2();

            // Handlers are attached before the first SelectHeadlampLocation call below, so the
            // selection it makes already flows through the rotated and unrotated handlers and
            // fills the strings and flags.
            _prop_Mounting.ValueChanged += Mounting_ValueChanged;
            _prop_LightFunction.ValueChanged += LightFunction_ValueChanged;
            _prop_SelectedHeadlampLocation3DRotated.ValueChanged += SelectedHeadlampLocation3DRotated_ValueChanged;
            _prop_SelectedHeadlampLocation3DUNRotated.ValueChanged += SelectedHeadlampLocation3DUNRotated_ValueChanged;
            // Runs before a missing vehicle is created below; a vehicle created in that step is
            // not used for selection until Mounting or LightFunction changes.
            SelectHeadlampLocation();

            // A null reference gets a fresh vehicle from the base repository, named "Test
            // vehicle"; a reference that is set but not valid is left alone and only produces the
            // warning below.
            if(Vehicle.IsNull())
            {
                Log.Debug("Creating new Vehicle");
                var v = _Repository.BaseRepository.Create<Vehicle>(TORDAVAN.UserClient.Data.Vehicle._ClassID);
                v.Name = "Test vehicle";
                var temp = v.ObjectID;
                // Assigning the new ID does not trigger selection, because no handler is attached
                // to the Vehicle property.
                Vehicle = v.ObjectID;
            }
             
            if(!Vehicle.IsValid())
            {
                Log.Warn("No valid vehicle in this GOCLMeasurement");
            }
        }

        private void SelectedHeadlampLocation3DUNRotated_ValueChanged(VELNENEX.Core.IPropertyBase sender, VELNENEX.Core.ValueChangedEventArgs e)
        {
            // Looks the unrotated point up in the repository so its coordinate string can be shown
            // next to the selection.
            var sel = _Repository.TryGet<Point3D>(SelectedHeadlampLocation3DUNRotated);
            SelectedHeadlampPositionUNRotatedString = sel.CoordinateString;
        }

        /// <summary>
        /// Runs when the rotated location changes. It first updates that location's coordinate
        /// string. Then, if the vehicle is valid, it finds which of the vehicle's four rotated beam
        /// positions the location equals and selects the raw counterpart.
        /// </summary>
        private void SelectedHeadlampLocation3DRotated_ValueChanged(VELNENEX.Core.IPropertyBase sender, VELNENEX.Core.ValueChangedEventArgs e)
        {
            var sel = _Repository.TryGet<Point3D>(SelectedHeadlampLocation3DRotated);
            SelectedHeadlampPositionRotatedString = sel.CoordinateString;

            //set selected headlamp position to raw UNrotated
            if (Vehicle.IsValid())
            {
                var _v = _Repository.TryGet<Vehicle>(Vehicle);

                // Checked in the order left low, right low, left high, right high; the first equal
                // ID wins, so if two vehicle positions share an ID the earlier one is chosen.
                if(SelectedHeadlampLocation3DRotated==_v.LeftLowBeamPosition)
                {
                    // Setting the unrotated location here raises its own handler when the value
                    // differs, which refreshes the unrotated coordinate string.
                    SelectedHeadlampLocation3DUNRotated = _v.LeftLowBeamRAWPosition;
                    LeftLBSelected = true;
                    RightLBSelected = false;
                    LeftHBSelected = false;
                    RightHBSelected = false;
                }
                else if (SelectedHeadlampLocation3DRotated == _v.RightLowBeamPosition)
                {
                    SelectedHeadlampLocation3DUNRotated = _v.RightLowBeamRAWPosition;
                    LeftLBSelected = false;
                    RightLBSelected = true;
                    LeftHBSelected = false;
                    RightHBSelected = false;
                }
                else if (SelectedHeadlampLocation3DRotated == _v.LeftHighBeamPosition)
                {
                    SelectedHeadlampLocation3DUNRotated = _v.LeftHighBeamRAWPosition;
                    LeftLBSelected = false;
                    RightLBSelected = false;
                    LeftHBSelected = true;
                    RightHBSelected = false;
                }
                else if (SelectedHeadlampLocation3DRotated == _v.RightHighBeamPosition)
                {
                    SelectedHeadlampLocation3DUNRotated = _v.RightHighBeamRAWPosition;
                    LeftLBSelected = false;
                    RightLBSelected = false;
                    LeftHBSelected = false;
                    RightHBSelected = true;
                }
                else
                {
                    // An unmatched location leaves the unrotated location and all four flags as
                    // they were.
                    Log.Warn("Position \"SelectedHeadlampLocation3DRotated\" not known!");
                }
            }
        }

        /// <summary>
        /// Both handlers rerun the whole selection, because side and beam type are read together
        /// each time.
        /// </summary>
        private void LightFunction_ValueChanged(VELNENEX.Core.IPropertyBase sender, VELNENEX.Core.ValueChangedEventArgs e)
        {
            SelectHeadlampLocation();
        }

        private void Mounting_ValueChanged(VELNENEX.Core.IPropertyBase sender, VELNENEX.Core.ValueChangedEventArgs e)
        {
            SelectHeadlampLocation();
        }

        /// <summary>
        /// Mounting values that mark the left and right side; any other Mounting value leaves done
        /// false and ends in the warning in SelectHeadlampLocation.
        /// </summary>
        static VELNENEX.Core.ObjectID left_id = new ObjectID("7e4117e5-4711-e70b-0006-000000000002");
        static VELNENEX.Core.ObjectID right_id = new ObjectID("7e4117e5-4711-e70b-0006-000000000003");

        /// <summary>
        /// Chooses the rotated headlamp location from two inputs: Mounting gives the side (left_id
        /// or right_id) and LightFunction gives the beam (MainBeam is high, DippedBeam is low).
        /// Both inputs must be recognised. For example, Mounting equal to right_id with DippedBeam
        /// gives left false and high false, which selects the vehicle's RightLowBeamPosition.
        /// </summary>
        private void SelectHeadlampLocation()
        {
            if (Vehicle.IsValid())
            {
                var _v = _Repository.BaseRepository.TryGet<Vehicle>(Vehicle);
                // done records that the side was recognised and donelibeam that the beam type was;
                // left and high hold the actual choice.
                bool left = false, high = false, done = false, donelibeam = false;

                if (Mounting == left_id)
                {
                    left = true;
                    done = true;

                }
                else if (Mounting == right_id)
                {
                    left = false;
                    done = true;
                }


                // Any light function other than MainBeam or DippedBeam clears donelibeam, so no
                // position is selected.
                if (LightFunction == TORDAVAN.UserClient.Datatypes.LightFunction.MainBeam)
                {
                    high = true;
                    donelibeam = true;
                }
                else if (LightFunction == TORDAVAN.UserClient.Datatypes.LightFunction.DippedBeam)
                {
                    high = false;
                    donelibeam = true;
                }
                else
                    donelibeam = false;


                // Both flags must be set; otherwise the current location is kept and only a
                // warning is logged.
                if (donelibeam && done)
                {
                    if (!left)
                    {
                        if (!high)
                        {
                            // The point is looked up only to log its coordinates; the assignment
                            // below uses the vehicle's position ID directly.
                            var RightLB = (_v._Repository).TryGet<Point3D>(_v.RightLowBeamPosition);
                            Log.Info("Setting headlamp position to " + RightLB.GetCoordinateString());
                            // The assignment raises the rotated-location handler when the ID
                            // differs from the current one, and that handler then sets the RAW
                            // location and the flags.
                            SelectedHeadlampLocation3DRotated = _v.RightLowBeamPosition;
                        }
                        else
                        {
                            var RightHB = (_v._Repository).TryGet<Point3D>(_v.RightHighBeamPosition);
                            Log.Info("Setting headlamp position to " + RightHB.GetCoordinateString());
                            SelectedHeadlampLocation3DRotated = _v.RightHighBeamPosition;
                        }
                    }
                    else
                    {
                        if (!high)
                        {
                            var LeftLB = (_v._Repository).TryGet<Point3D>(_v.LeftLowBeamPosition);
                            Log.Info("Setting headlamp position to " + LeftLB.GetCoordinateString());
                            SelectedHeadlampLocation3DRotated = _v.LeftLowBeamPosition;
                        }
                        else
                        {
                            var LeftHB = (_v._Repository).TryGet<Point3D>(_v.LeftHighBeamPosition);
                            Log.Info("Setting headlamp position to " + LeftHB.GetCoordinateString());
                            SelectedHeadlampLocation3DRotated = _v.LeftHighBeamPosition;
                        }
                    }
                }
                else
                {
                    Log.Warn("Parameters for High|Low left|right not found");
                }

            }
            else
            {
                // Without a valid vehicle the current selection is kept unchanged.
                Log.Warn("No valid vehicle");
            }

        }

        /// <summary>
        /// Perform a method access. Implements the interface IActionDialog
        /// </summary>
        /// <param name="message">This parameter tells the extension, what to do.</param>
        /// <returns>true, if this access is not handled by your extension, false otherwise</returns>
        public bool PerformAction(string message)
        {
            // retValue is never reassigned, so the method returns false for every message.
            bool retValue = false;
            switch (message)
            {
                // Message names are matched exactly and case-sensitively by the string switch.
                case "resetpositions":
                    Log.Debug("Resetting positons");
                    // Only a set and valid vehicle reference is reset; otherwise the message has
                    // no effect apart from the debug log.
                    if (!Vehicle.IsNull()){
                        if (Vehicle.IsValid())
                        {
                            var v = _Repository.TryGet<Vehicle>(Vehicle);
                            // Asks the vehicle to reinitialise its positions with zero for all
                            // three arguments; what that covers is defined by Vehicle.
                            v.InitSinglePosition(0, 0, 0);
                        }

                    }
                    
                    break;
                // Unknown messages are only logged at debug level and change nothing.
                default:
                    Log.Debug("No reaction on message \"" + message + "\" defined");
                    break;
            }
            return retValue;
        }


        #endregion

        #endregion
        /// <summary>
        /// Field identifiers that _CreateProperty uses to bind each property object to its stored
        /// value; changing one rebinds that property to a different stored field.
        /// </summary>
        public static readonly System.Guid _fieldID_Vehicle = new System.Guid("7e4117e5-4711-f1ed-0105-000000000001");
        public static readonly System.Guid _fieldID_CutOffInclination = new System.Guid("2468e346-cc9e-4933-8e04-51b27de87746");
        public static readonly System.Guid _fieldID_CutOffShape = new System.Guid("855462b9-70d3-45af-9aae-241a88c17f22");
        public static readonly System.Guid _fieldID_SelectedHeadlampLocation3DRotated = new System.Guid("c8959400-3c8d-4f03-9e3d-28c9abf43124");
        public static readonly System.Guid _fieldID_SelectedHeadlampLocation3DUNRotated = new System.Guid("80f5b140-88d2-4c41-af7c-6c02ef357d7f");
        public static readonly System.Guid _fieldID_SelectedHeadlampPositionRotatedString = new System.Guid("2bc065a8-9736-403d-a044-218f8c6dea15");
        public static readonly System.Guid _fieldID_SelectedHeadlampPositionUNRotatedString = new System.Guid("23089e60-465d-45bf-a3cd-bc55ba1652e8");
        public static readonly System.Guid _fieldID_CutoffDisplayStyle = new System.Guid("95fcf7e5-b578-41bd-9acb-dbdae7cbbb12");
        public static readonly System.Guid _fieldID_LeftHBSelected = new System.Guid("94f74ccb-22f6-4084-ab36-3bfe3b8979de");
        public static readonly System.Guid _fieldID_RightHBSelected = new System.Guid("47799b8b-3af5-4c4a-af9c-c6cec759948b");
        public static readonly System.Guid _fieldID_LeftLBSelected = new System.Guid("2d35390c-8b6b-404f-a4ab-b9b29cd34af6");
        public static readonly System.Guid _fieldID_RightLBSelected = new System.Guid("505da8fb-91a6-4972-94cd-d00b32b6a23b");
    }
}
