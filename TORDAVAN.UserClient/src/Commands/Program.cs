/*
 * Models a measurement program as a list of child commands. Its settings are stored value
 * properties, each created the first time it is read, under a fixed field GUID. Execute first
 * calls _SetScope, which fills in any missing result unit, distance and geometry. These defaults
 * come from the parent Measurement's channel name and light function, and are then pushed to a
 * goniometer laboratory. While the children run, the laboratory's communication object carries
 * this program's ObjectID, and it is reset to ObjectID.Null afterwards. Two import paths (ATF and
 * Clipper) build the child list from external records, and _Update_1v6 derives unit, distance and
 * geometry from older data by matching the channel name.
 */
using log4net;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Logicals;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;

using VELNENEX.Core;

using TORDAVAN.General;
using Tools.General.ELVIFEN;

namespace TORDAVAN.UserClient.Commands
{
    public class Program : ListOfCommands
    {
        #region public static readonly ObjectID _ClassID

        /// <summary>
        /// Class identifier built from a fixed GUID string, so every run yields the same ObjectID
        /// for this class.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("eda61b41-8a2f-49f8-9f51-f7fa7f8793b3");

        #endregion
        /// <summary>
        /// Logger named after the declaring type; the Clipper import and _ClearScope write to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region fields

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_MinDistance = new System.Guid("d82be165-1668-4752-bf03-ea43dad0d8ee");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_Ambit = new System.Guid("a005ff67-c602-4870-baeb-d65861e278df");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_IlluminantType = new System.Guid("03720bc2-6b98-4f4a-815e-9918f45f99e7");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_LightFunction = new System.Guid("abea57da-2802-4ecb-92f6-75cea49f143e");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_ProgramType = new System.Guid("bdab425b-ccbc-4192-98f5-87dcebde5e32");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_Description = new System.Guid("e8f5e06a-125a-45c1-a39d-58475cdb4806");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_Version = new System.Guid("cca2d7a8-34f9-4592-bce5-347e25ac794b");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_ColorArea = new System.Guid("d9120bb1-be0a-4ddf-986e-a39c9a3ba20e");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_Comment = new System.Guid("f0c635e4-883d-4672-99dc-0b4a079cf281");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_ResultDistance = new System.Guid("39b55183-7454-4e37-a3c7-bafce523c957");

        /// <summary>
        /// ValueField: 
        /// </summary>
        public static readonly System.Guid _fieldID_ResultGeometry = new System.Guid("7f0b5f67-e970-4cb5-a5b4-3823632dcd9a");

        #endregion
        #region private IValueProperty _m_prop_

#pragma warning disable 169

        /// <summary>
        /// These backing fields stay null until the matching _prop_ getter creates them through
        /// _CreateProperty. Warning 169 is suppressed around them.
        /// </summary>
        private IValueProperty<System.Single> _m_prop_MinDistance;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Ambit;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_IlluminantType;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_LightFunction;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_ProgramType;
        private IValueProperty<System.String> _m_prop_Description;
        private IValueProperty<System.String> _m_prop_Version;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_ColorArea;
        private IValueProperty<System.String> _m_prop_Comment;
        private IValueProperty<System.Single> _m_prop_ResultDistance;
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_ResultGeometry;

#pragma warning restore 169

        #endregion
        #region public constructor(s)

        /// <summary>
        /// Constructor to initialize a new instance of this class.
        /// </summary>
        public Program(IComplexProperty parent) : base(parent) { }

        #endregion

        #region public override Scope Scope

        /// <summary>
        /// Reads the stored values as they are and fills in no defaults, unlike _SetScope. The
        /// geometry is looked up only when the unit is Lx; any other unit uses
        /// Scope.GeometryType.Distant. For example, Cd at 25 gives a distant scope at 25, while Lx
        /// with the sphere geometry gives a spherical scope.
        /// </summary>
        public override Scope Scope => new Scope(UnitType.getUnit(ResultUnit),
                                                 ResultDistance,
                                                 ResultUnit.Equals(UnitType.Lx) ? Geometry.GetGeometry(ResultGeometry) : Scope.GeometryType.Distant);

        #endregion


        #region protected override void ResetResultUnit()

        /// <summary>
        /// Left empty, so this hook never clears the program's result unit; the unit is only
        /// assigned in _SetScope and _Update_1v6.
        /// </summary>
        protected override void ResetResultUnit() { }

        #endregion

        #region partial Execute

        public override ObjectID Execute(ILaboratory labor)
        {
            // When StartExecuting returns false, nothing below runs, but StopExecuting is still
            // called and its result returned.
            if (StartExecuting(labor))
            {
                // Runs before the state check, and its returned Scope is ignored. For a laboratory
                // that is not a goniometer it does nothing and sets no defaults.
                _SetScope(labor);
                // Child commands run only if the state is still csExecuting after starting and
                // setting the scope.
                if (m_ExecuteState == CommandState.csExecuting)
                {
                    // TryGet may find no communication object; the children still run, just
                    // without the program marker.
                    var hw = _Repository.TryGet<LaborCommunication>(labor.Communication);
                    if (hw != null)
                        hw.Program = ObjectID;
                    // The combined state of the children becomes this program's execute state,
                    // which StopExecuting then sees.
                    m_ExecuteState = ExecListOfCommands(labor, Commands);
                    if (hw != null)
                        hw.Program = ObjectID.Null;
                }
            }

            // Every path of Execute ends here, so StopExecuting runs whether or not the children
            // were executed.
            return StopExecuting(labor);
        }

        #endregion

        #region public override IPropertyBase[] _SubCommands

        /// <summary>
        /// Only the Commands list is exposed as sub-commands; the value properties are not walked
        /// as children.
        /// </summary>
        public override IPropertyBase[] _SubCommands => new IPropertyBase[] { _prop_Commands };

        #endregion

        #region public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)

        public override void _ImportLimesATF(ImportATFContext context, LimesATFcommand atfCommand)
        {
            // The base import runs first, for every kind of ATF command, including ones that are
            // not programs.
            base._ImportLimesATF(context, atfCommand);
            var program = atfCommand as LimesATFprogram;
            // An ATF command that is not a LimesATFprogram gets only the base import.
            if (program == null) return;

            // The name is taken even when the program has no lines.
            Name = program.ProgramName;

            // With no lines, Comment and State are left as they were, so the program is not marked
            // done.
            if (program.ProgramLines == null || program.ProgramLines.Count == 0) return;

            Comment = program.GetComment();
            foreach (var line in program.ProgramLines)
            {
                // The context picks the command type for each line; lines it returns null for are
                // skipped without error.
                var command = context.CreateCommand(line);
                if (command != null)
                {
                    // Each child imports its own line before being appended, so Commands keeps the
                    // order of ProgramLines.
                    command._ImportLimesATF(context, line);
                    Commands.Append(command);
                }
            }

            // Marked done only after every line has been handled.
            State = CommandState.csDone;
        }

        #endregion

        #region public override void _ImportClipper(ImportClipperContext context)

        public override void _ImportClipper(ImportClipperContext context)
        {
            // A null context is ignored completely, including the base import.
            if (context == null) return;

            base._ImportClipper(context);

            Log.Info($"Import Clipper Program : {context.ProgramName}/{context.FileNr}");

            // Reads records until the context reports one that is not OK; each record becomes at
            // most one child command.
            while (context.RecordOK)
            {
                // The command class is chosen from the current record's function.
                var cmd = context.Repository.create<Command>(context.GetFunction(), false);
                if (cmd != null)
                {
                    cmd._ImportClipper(context);
                    // The child is appended by class and ObjectID, and its repository is
                    // synchronized after every append.
                    Commands.Append(cmd.Class, cmd.ObjectID);
                    cmd._Repository._Synchronize();
                }
                // Advances on every pass, even when no command was created; otherwise the loop
                // would never end on an unknown function.
                context.NextRecord();
            }
            // The name is assigned after all records are consumed, taken from the context's
            // program name.
            Name = context.ProgramName;
        }

        #endregion

        #region public override ColorArea _func_getColorArea(IDependenceTarget target)

        /// <summary>
        /// Registers the caller as dependent on ColorArea before the value is checked, so the
        /// caller is linked to the property even when null is returned.
        /// </summary>
        public override ColorArea _func_getColorArea(IDependenceTarget target)
        {
            _prop_ColorArea.AddTarget(target);
            if (ColorArea.IsValid())
            {
                // Returns null when the ID is valid but no ColorArea with it is in the repository.
                var colorArea = _Repository.TryGet<ColorArea>(ColorArea);
                return colorArea;
            }
            return null;
        }

        #endregion

        #region public Scope _SetScope(ILaboratory labor)

        public Scope _SetScope(ILaboratory labor)
        {
            // Only goniometer laboratories get a scope; for anything else this returns null and
            // leaves every property unchanged.
            if (labor is not ILaborGoniometer goniolabor) return null;

            // The nearest Measurement ancestor supplies the channel and light function used for
            // the defaults below.
            var device = _FindParent<Measurement>();

            // The unit is guessed only when none is set and a Measurement ancestor exists; a unit
            // that is already set is never overwritten.
            if (ResultUnit.IsNull() && device != null)
            {
                var obj = _Repository.TryGetObject(device.Channel)?.ObjectValue;
                if (obj != null)
                {
                    // Matching is on the upper-cased name in the order shown, so "CD" wins over
                    // the later checks. For example, "Lx_Color" gives Lx, and a name with no known
                    // part gives Cd.
                    var name = obj.Name.ToUpper();
                    if (name.Contains("CD"))
                    {
                        ResultUnit = UnitType.Cd;
                    }
                    else if (name.Contains("LX"))
                    {
                        ResultUnit = UnitType.Lx;
                    }
                    else if (name.Contains("COLOR"))
                    {
                        ResultUnit = UnitType.Lx;
                    }
                    else if (name.Contains("RETRO"))
                    {
                        // Here RETRO maps to CdProQm. In _Update_1v6, RETRO maps to McdProLx and
                        // LUMINANCE maps to CdProQm.
                        ResultUnit = UnitType.CdProQm;
                    }
                    else
                    {
                        ResultUnit = UnitType.Cd;
                    }
                }
            }
            // Any distance below 0.001, including the default zero, counts as not set.
            if (ResultDistance < 0.001)
            {
                if (device != null)
                {
                    // Headlamp measurements default to 25; any other light function defaults to
                    // 3.16.
                    if (device.LightFunction.Equals(Datatypes.LightFunction.HeadLamp))
                    {
                        ResultDistance = 25;
                    }
                    else
                    {
                        ResultDistance = 3.16f;
                    }
                }
                else
                {
                    // Without a Measurement ancestor the distance defaults to 25.
                    ResultDistance = 25;
                }
            }

            if (ResultGeometry.IsNull())
            {
                // The sphere geometry is the default whenever none is stored.
                ResultGeometry = Geometry.geometrySphere;
            }
            // The defaults were written into the stored properties above, so later runs and the
            // Scope getter see them. The scope itself is built from the same three values.
            return goniolabor._SetScope(UnitType.getUnit(ResultUnit), ResultDistance, Geometry.GetGeometry(ResultGeometry));
        }

        #endregion

        #region public static void _ClearScope(ILaboratory labor)

        /// <summary>
        /// Static, so it can be called without a program instance; for laboratories that are not
        /// goniometers it does nothing.
        /// </summary>
        public static void _ClearScope(ILaboratory labor)
        {

            if (labor is ILaborGoniometer laborGoniometer)
            {
                Log.Debug("Clearing Scope");
                laborGoniometer._ClearScope();
            }
        }

        #endregion


        #region public override void _Update_1v6()

        public override void _Update_1v6()
        {

            // The geometry is reset to the sphere for every updated program, whatever was stored
            // before.
            ResultGeometry = Geometry.geometrySphere;
            // Only the direct parent is checked, unlike _SetScope, which searches all ancestors
            // for a Measurement.
            var command = _Repository.tryGetObject(this.Parent)?.ObjectValue as Measurement;
            if (command != null)
            {
                var channel = _Repository.tryGetObject(command.Channel)?.ObjectValue;
                // The channel must be a MeasureDevice; otherwise execution falls through to the Cd
                // default at the end.
                if (channel is MeasureDevice measureDevice)
                {
                    var name = measureDevice.Name.ToUpper();
                    // The "CD" check comes first, so a name containing both "CD" and "LX" becomes
                    // Cd with no distance change.
                    if (name.Contains("CD"))
                    {
                        ResultUnit = UnitType.Cd;
                        return;
                    }
                    else if (name.Contains("LX") || name.Contains("COLOR"))
                    {
                        ResultUnit = UnitType.Lx;
                        // "25" is tested before "5" because a name with "25" also contains "5".
                        // For example, "LX 25M" gives Lx at 25, "LUX5" gives Lx at 5, and "LX3"
                        // gives Lx at 3.16.
                        if (name.Contains("25"))
                        {
                            ResultDistance = 25;
                            return;
                        }
                        else if (name.Contains("10"))
                        {
                            ResultDistance = 10;
                            return;
                        }
                        else if (name.Contains("5"))
                        {
                            ResultDistance = 5;
                            return;
                        }
                        else if (name.Contains("3"))
                        {
                            ResultDistance = 3.16f;
                            return;
                        }
                        // An Lx or color channel with no matching digits keeps its current
                        // distance.
                        return;
                    }
                    // Reached only when the name contains neither "CD" nor "LX" nor "COLOR".
                    if (name.Contains("RETRO"))
                    {
                        ResultUnit = UnitType.McdProLx;
                        return;
                    }
                    else if (name.Contains("LUMINANCE"))
                    {
                        ResultUnit = UnitType.CdProQm;
                        return;
                    }
                }

            }
            // Every case that did not return above ends with Cd: no Measurement parent, a channel
            // that is not a MeasureDevice, or a name matching none of the checks.
            ResultUnit = UnitType.Cd;
        }

        #endregion

        #region partial MinDistance

        /// <summary>
        /// The property the MinDistance.
        /// </summary>
        public virtual IValueProperty<float> _prop_MinDistance
        {
            // Creates the property through _CreateProperty with its field ID on first read, then
            // returns the same instance. The other value properties below follow this same pattern
            // with their own field IDs.
            get
            {
                if (_m_prop_MinDistance == null)
                    _CreateProperty(_fieldID_MinDistance, ref _m_prop_MinDistance);
                return _m_prop_MinDistance;
            }
            // Assigning replaces the property object itself and does not create one, so a null
            // assigned here is rebuilt on the next read.
            set { _m_prop_MinDistance = value; }
        }

        /// <summary>
        /// The value of the property MinDistance.
        /// </summary>
        public float MinDistance { get => _prop_MinDistance.Value; set => _prop_MinDistance.Value = value; }

        #endregion

        #region partial Ambit

        /// <summary>
        /// The property the Ambit.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_Ambit
        {
            get
            {
                // Created lazily under _fieldID_Ambit; the Ambit value goes through this property
                // on every read and write.
                if (_m_prop_Ambit == null)
                    _CreateProperty(_fieldID_Ambit, ref _m_prop_Ambit);
                return _m_prop_Ambit;
            }
            set { _m_prop_Ambit = value; }
        }

        /// <summary>
        /// The value of the property Ambit.
        /// </summary>
        public VELNENEX.Core.ObjectID Ambit { get => _prop_Ambit.Value; set => _prop_Ambit.Value = value; }

        #endregion

        #region partial IlluminantType

        /// <summary>
        /// The property the IlluminantType.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_IlluminantType
        {
            get
            {
                if (_m_prop_IlluminantType == null)
                    _CreateProperty(_fieldID_IlluminantType, ref _m_prop_IlluminantType);
                return _m_prop_IlluminantType;
            }
            set { _m_prop_IlluminantType = value; }
        }

        /// <summary>
        /// The value of the property IlluminantType.
        /// </summary>
        public VELNENEX.Core.ObjectID IlluminantType { get => _prop_IlluminantType.Value; set => _prop_IlluminantType.Value = value; }

        #endregion

        #region partial LightFunction

        /// <summary>
        /// The property the LightFunction.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_LightFunction
        {
            get
            {
                // The program's own LightFunction property; _SetScope reads the light function of
                // the parent Measurement instead.
                if (_m_prop_LightFunction == null)
                    _CreateProperty(_fieldID_LightFunction, ref _m_prop_LightFunction);
                return _m_prop_LightFunction;
            }
            set { _m_prop_LightFunction = value; }
        }

        /// <summary>
        /// The value of the property LightFunction.
        /// </summary>
        public VELNENEX.Core.ObjectID LightFunction { get => _prop_LightFunction.Value; set => _prop_LightFunction.Value = value; }

        #endregion

        #region partial ProgramType

        /// <summary>
        /// The property the ProgramType.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_ProgramType
        {
            get
            {
                if (_m_prop_ProgramType == null)
                    _CreateProperty(_fieldID_ProgramType, ref _m_prop_ProgramType);
                return _m_prop_ProgramType;
            }
            set { _m_prop_ProgramType = value; }
        }

        /// <summary>
        /// The value of the property ProgramType.
        /// </summary>
        public VELNENEX.Core.ObjectID ProgramType { get => _prop_ProgramType.Value; set => _prop_ProgramType.Value = value; }

        #endregion

        #region partial Description

        /// <summary>
        /// The property the Description.
        /// </summary>
        public virtual IValueProperty<System.String> _prop_Description
        {
            get
            {
                if (_m_prop_Description == null)
                    _CreateProperty(_fieldID_Description, ref _m_prop_Description);
                return _m_prop_Description;
            }
            set { _m_prop_Description = value; }
        }

        /// <summary>
        /// The value of the property Description.
        /// </summary>
        public System.String Description { get => _prop_Description.Value; set => _prop_Description.Value = value; }

        #endregion

        #region partial Version

        /// <summary>
        /// The property the Version.
        /// </summary>
        public virtual IValueProperty<System.String> _prop_Version
        {
            get
            {
                if (_m_prop_Version == null)
                    _CreateProperty(_fieldID_Version, ref _m_prop_Version);
                return _m_prop_Version;
            }
            set { _m_prop_Version = value; }
        }

        /// <summary>
        /// The value of the property Version.
        /// </summary>
        public System.String Version { get => _prop_Version.Value; set => _prop_Version.Value = value; }

        #endregion

        #region partial ColorArea

        /// <summary>
        /// The property the ColorArea.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_ColorArea
        {
            get
            {
                // Created under _fieldID_ColorArea; _func_getColorArea adds dependence targets to
                // this property.
                if (_m_prop_ColorArea == null)
                    _CreateProperty(_fieldID_ColorArea, ref _m_prop_ColorArea);
                return _m_prop_ColorArea;
            }
            set { _m_prop_ColorArea = value; }
        }

        /// <summary>
        /// The value of the property ColorArea.
        /// </summary>
        public VELNENEX.Core.ObjectID ColorArea { get => _prop_ColorArea.Value; set => _prop_ColorArea.Value = value; }

        #endregion

        #region partial Comment

        /// <summary>
        /// The property the Comment.
        /// </summary>
        public virtual IValueProperty<System.String> _prop_Comment
        {
            get
            {
                // Filled from the ATF program's comment during import, but only when that program
                // has lines.
                if (_m_prop_Comment == null)
                    _CreateProperty(_fieldID_Comment, ref _m_prop_Comment);
                return _m_prop_Comment;
            }
            set { _m_prop_Comment = value; }
        }

        /// <summary>
        /// The value of the property Comment.
        /// </summary>
        public System.String Comment { get => _prop_Comment.Value; set => _prop_Comment.Value = value; }

        #endregion

        #region partial ResultDistance

        /// <summary>
        /// The property the ResultDistance.
        /// </summary>
        public virtual IValueProperty<float> _prop_ResultDistance
        {
            get
            {
                // Created under _fieldID_ResultDistance; _SetScope replaces values below 0.001
                // with a default distance.
                if (_m_prop_ResultDistance == null)
                    _CreateProperty(_fieldID_ResultDistance, ref _m_prop_ResultDistance);
                return _m_prop_ResultDistance;
            }
            set { _m_prop_ResultDistance = value; }
        }

        /// <summary>
        /// The value of the property ResultDistance.
        /// </summary>
        public float ResultDistance { get => _prop_ResultDistance.Value; set => _prop_ResultDistance.Value = value; }

        #endregion

        #region partial ResultGeometry

        /// <summary>
        /// The property the ResultGeometry.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_ResultGeometry
        {
            get
            {
                // Created under _fieldID_ResultGeometry; the value is resolved through
                // Geometry.GetGeometry in both Scope and _SetScope.
                if (_m_prop_ResultGeometry == null)
                    _CreateProperty(_fieldID_ResultGeometry, ref _m_prop_ResultGeometry);
                return _m_prop_ResultGeometry;
            }
            set { _m_prop_ResultGeometry = value; }
        }

        /// <summary>
        /// The value of the property ResultGeometry.
        /// </summary>
        public VELNENEX.Core.ObjectID ResultGeometry { get => _prop_ResultGeometry.Value; set => _prop_ResultGeometry.Value = value; }

        #endregion
    }
}
