/*
 * Moves a goniometer-equipped laboratory to target positions: two angle values (CH and GV) and a
 * table position (X, Y, Z), each applied only when its Accept flag is set. Execute runs between
 * the base StartExecuting and StopExecuting calls. It reads the current positions so that axes not
 * selected keep their values, and it marks the command done only if every requested read and move
 * succeeded. Type picks absolute or non-absolute mode, which changes the offset subtracted from
 * the angles and how the angles are validated. Each value is stored in a lazily created property
 * object keyed by a fixed field Guid, and typed accessors read and write its Value.
 */
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Collections.Generic;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Command whose settable values are the angle targets CH and GV, the table targets X, Y and Z,
    /// one Accept flag per target, and the Type mode. Execute reads all of them at run time.
    /// </summary>
    public class GotoPosition : Command
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Class identifier string, which _ClassID wraps in an ObjectID. The relative subclass
        /// hides both with its own value.
        /// </summary>
        public const string _ClassIDString = "3a351a75-a113-4b77-a8d3-203c54b2d905";

        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Fixed Guids, one per stored value, passed to _CreateProperty so that each lazily created
        /// property is bound to the same field every time.
        /// </summary>
        public static readonly Guid _fieldID_CH = new Guid("1977a746-bea5-4453-970e-69e9e4f25fb3");

        public static readonly Guid _fieldID_AcceptCH = new Guid("1a08b3c7-5595-4542-857f-1f2c6d9a1e35");

        public static readonly Guid _fieldID_GV = new Guid("ba23b813-dcaf-412b-9481-f496f5f680b9");

        public static readonly Guid _fieldID_AcceptGV = new Guid("9e7a3ed2-f71c-4d00-9954-b522feabf4ca");

        public static readonly Guid _fieldID_X = new Guid("bd821a65-f537-4a23-9c30-8188409ad065");

        public static readonly Guid _fieldID_AcceptX = new Guid("c348b6fa-8aca-45af-9626-359c1adaaa86");

        public static readonly Guid _fieldID_Y = new Guid("d44a7202-f528-47b5-a857-f76937d0a424");

        public static readonly Guid _fieldID_AcceptY = new Guid("b96e91ea-7717-44eb-b795-8c4b93bdbef8");

        public static readonly Guid _fieldID_Z = new Guid("b7ab4438-1c0f-4ed4-964f-ef86f30b5e83");

        public static readonly Guid _fieldID_AcceptZ = new Guid("bcb4ca9c-27c0-40be-9c78-b7395a714e65");

        public static readonly Guid _fieldID_Type = new Guid("843f3f8f-e0b6-4817-9ade-6684a3c3c092");

        private IValueProperty<float> _m_prop_CH;

        private IValueProperty<bool> _m_prop_AcceptCH;

        private IValueProperty<float> _m_prop_GV;

        private IValueProperty<bool> _m_prop_AcceptGV;

        private IValueProperty<float> _m_prop_X;

        private IValueProperty<bool> _m_prop_AcceptX;

        private IValueProperty<float> _m_prop_Y;

        private IValueProperty<bool> _m_prop_AcceptY;

        private IValueProperty<float> _m_prop_Z;

        private IValueProperty<bool> _m_prop_AcceptZ;

        private IValueProperty<ObjectID> _m_prop_Type;

        public GotoPosition(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Returns csError at once when the laboratory is not an ILaborGoniometer, without calling
        /// StartExecuting or StopExecuting. Otherwise the result always comes from StopExecuting.
        /// </summary>
        public override ObjectID Execute(ILaboratory labor)
        {
            ILaborGoniometer gonio = labor as ILaborGoniometer;
            if (gonio == null)
                return CommandState.csError;

            // Moves run only when StartExecuting returns true, and StopExecuting is called either
            // way.
            if (StartExecuting(gonio))
            {
                // Starts true, so a command with no Accept flag set reaches csDone without moving.
                // Any failed read or move clears it, but the table block still runs after an angle
                // failure.
                bool success = true;
                if (AcceptCH || AcceptGV)
                {
                    ResultPosition offset = null;
                    // Absolute mode subtracts the goniometer's own offset from the targets. Any
                    // other Type uses a fixed ResultPosition built here instead.
                    if(Type.Equals(SwitchAbsoluteRelative.sarAbsolute))
                        offset = gonio._GetOffset() as ResultPosition;
                    else
                        offset = new ResultPosition(1, 0, 0);
                    // The current position supplies whichever angle is not accepted, so a move on
                    // one axis holds the other where it is.
                    ResultPosition pos = gonio._GetActualPosition() as ResultPosition;
                    if (pos != null && offset != null)
                    {
                        float actualCH;
                        // Example: in absolute mode, CH = 10 and offset.X = 2 give a target of 8.
                        // With AcceptCH false, the current pos.X is sent unchanged.
                        if (AcceptCH)
                            actualCH = CH - offset.X;
                        else
                            actualCH = pos.X;
                        float actualGV;
                        if (AcceptGV)
                            actualGV = GV - offset.Y;
                        else
                            actualGV = pos.Y;

                        // Both angles always go in one call, and a result that is not a
                        // ResultPosition counts as failure.
                        pos = gonio._GotoPosition(actualCH, actualGV) as ResultPosition;
                        if (pos == null)
                            success = false;
                    }
                    else
                        success = false;
                }

                // Table targets are used as given, with no offset, and always go through the
                // absolute XYZ move whatever Type says.
                if (AcceptX || AcceptY || AcceptZ)
                {
                    // Current table coordinates fill any axis whose Accept flag is false, and a
                    // failed read fails the command.
                    ResultTable pos = gonio._ReadTablePosition() as ResultTable;
                    if (pos != null)
                    {
                        float actualX;
                        if (AcceptX)
                            actualX = X;
                        else
                            actualX = pos.X;
                        float actualY;
                        if (AcceptY)
                            actualY = Y;
                        else
                            actualY = pos.Y;
                        float actualZ;
                        if (AcceptZ)
                            actualZ = Z;
                        else
                            actualZ = pos.Z;

                        if(!gonio._GotoXYZabsPosition(actualX, actualY, actualZ))
                            success = false;
                    }
                    else
                        success = false;
                }

                // Only full success sets csDone. Otherwise m_ExecuteState keeps whatever value it
                // already had before StopExecuting.
                if (success == true)
                    m_ExecuteState = CommandState.csDone;
            }

            return StopExecuting(labor);
        }

        /// <summary>
        /// Checks only the accepted values against the laboratory's validation context. X, Y and Z
        /// get null as the second argument, while CH and GV get whether Type is absolute.
        /// </summary>
        public override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            var context = laboratory.GetValidationContext(this);
            var isAbsolut = Type == SwitchAbsoluteRelative.sarAbsolute;

            if (AcceptX)
                context.ValidateX(X, null);
            if (AcceptY)
                context.ValidateY(Y, null);
            if (AcceptZ)
                context.ValidateZ(Z, null);
            if (AcceptCH)
                context.ValidateH(CH, isAbsolut);
            if (AcceptGV)
                context.ValidateV(GV, isAbsolut);
        }

        /// <summary>
        /// Created lazily on first read through _CreateProperty with the CH field Guid. The setter
        /// replaces the property object itself, and the next read uses that object unless null was
        /// set.
        /// </summary>
        public virtual IValueProperty<float> _prop_CH
        {
            get
            {
                if (_m_prop_CH == null)
                    _CreateProperty(_fieldID_CH, ref _m_prop_CH);
                return _m_prop_CH;
            }
            set
            {
                _m_prop_CH = value;
            }
        }

        /// <summary>
        /// Reads and writes pass through to the property's Value, so the first access also creates
        /// the property.
        /// </summary>
        public float CH
        {
            get
            {
                return _prop_CH.Value;
            }
            set
            {
                _prop_CH.Value = value;
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as _prop_CH, as does every other value below, each tied to
        /// its own field Guid.
        /// </summary>
        public virtual IValueProperty<bool> _prop_AcceptCH
        {
            get
            {
                if (_m_prop_AcceptCH == null)
                    _CreateProperty(_fieldID_AcceptCH, ref _m_prop_AcceptCH);
                return _m_prop_AcceptCH;
            }
            set
            {
                _m_prop_AcceptCH = value;
            }
        }

        public bool AcceptCH
        {
            get
            {
                return _prop_AcceptCH.Value;
            }
            set
            {
                _prop_AcceptCH.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_GV
        {
            get
            {
                if (_m_prop_GV == null)
                    _CreateProperty(_fieldID_GV, ref _m_prop_GV);
                return _m_prop_GV;
            }
            set
            {
                _m_prop_GV = value;
            }
        }

        public float GV
        {
            get
            {
                return _prop_GV.Value;
            }
            set
            {
                _prop_GV.Value = value;
            }
        }

        public virtual IValueProperty<bool> _prop_AcceptGV
        {
            get
            {
                if (_m_prop_AcceptGV == null)
                    _CreateProperty(_fieldID_AcceptGV, ref _m_prop_AcceptGV);
                return _m_prop_AcceptGV;
            }
            set
            {
                _m_prop_AcceptGV = value;
            }
        }

        public bool AcceptGV
        {
            get
            {
                return _prop_AcceptGV.Value;
            }
            set
            {
                _prop_AcceptGV.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_X
        {
            get
            {
                if (_m_prop_X == null)
                    _CreateProperty(_fieldID_X, ref _m_prop_X);
                return _m_prop_X;
            }
            set
            {
                _m_prop_X = value;
            }
        }

        public float X
        {
            get
            {
                return _prop_X.Value;
            }
            set
            {
                _prop_X.Value = value;
            }
        }

        public virtual IValueProperty<bool> _prop_AcceptX
        {
            get
            {
                if (_m_prop_AcceptX == null)
                    _CreateProperty(_fieldID_AcceptX, ref _m_prop_AcceptX);
                return _m_prop_AcceptX;
            }
            set
            {
                _m_prop_AcceptX = value;
            }
        }

        public bool AcceptX
        {
            get
            {
                return _prop_AcceptX.Value;
            }
            set
            {
                _prop_AcceptX.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_Y
        {
            get
            {
                if (_m_prop_Y == null)
                    _CreateProperty(_fieldID_Y, ref _m_prop_Y);
                return _m_prop_Y;
            }
            set
            {
                _m_prop_Y = value;
            }
        }

        public float Y
        {
            get
            {
                return _prop_Y.Value;
            }
            set
            {
                _prop_Y.Value = value;
            }
        }

        public virtual IValueProperty<bool> _prop_AcceptY
        {
            get
            {
                if (_m_prop_AcceptY == null)
                    _CreateProperty(_fieldID_AcceptY, ref _m_prop_AcceptY);
                return _m_prop_AcceptY;
            }
            set
            {
                _m_prop_AcceptY = value;
            }
        }

        public bool AcceptY
        {
            get
            {
                return _prop_AcceptY.Value;
            }
            set
            {
                _prop_AcceptY.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_Z
        {
            get
            {
                if (_m_prop_Z == null)
                    _CreateProperty(_fieldID_Z, ref _m_prop_Z);
                return _m_prop_Z;
            }
            set
            {
                _m_prop_Z = value;
            }
        }

        public float Z
        {
            get
            {
                return _prop_Z.Value;
            }
            set
            {
                _prop_Z.Value = value;
            }
        }

        public virtual IValueProperty<bool> _prop_AcceptZ
        {
            get
            {
                if (_m_prop_AcceptZ == null)
                    _CreateProperty(_fieldID_AcceptZ, ref _m_prop_AcceptZ);
                return _m_prop_AcceptZ;
            }
            set
            {
                _m_prop_AcceptZ = value;
            }
        }

        public bool AcceptZ
        {
            get
            {
                return _prop_AcceptZ.Value;
            }
            set
            {
                _prop_AcceptZ.Value = value;
            }
        }

        /// <summary>
        /// Holds the ObjectID that Execute and ValidateInput compare with
        /// SwitchAbsoluteRelative.sarAbsolute. Any other value takes the non-absolute path.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Type
        {
            get
            {
                if (_m_prop_Type == null)
                    _CreateProperty(_fieldID_Type, ref _m_prop_Type);
                return _m_prop_Type;
            }
            set
            {
                _m_prop_Type = value;
            }
        }

        public ObjectID Type
        {
            get
            {
                return _prop_Type.Value;
            }
            set
            {
                _prop_Type.Value = value;
            }
        }
    }
}
