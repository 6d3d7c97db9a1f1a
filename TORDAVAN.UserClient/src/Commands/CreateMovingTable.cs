using System;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Presentation.Design;
using VELNENEX.Core;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Command that snapshots the goniometer angle and the measuring-table coordinates into its
    /// stored properties H, V, X, Y and Z. newName and Destination are declared here, but Execute
    /// neither reads nor writes them.
    /// </summary>
    public class CreateMovingTable : Command
    {

        #region Public Constants
        /// <summary>The unique ID to identify this class object outside the program.</summary>
        public const string _ClassIDString = "5b8b944c-ba64-416a-a653-0d27270a74aa";
        /// <summary>The unique ID to identify this class object within the program.</summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_H = new System.Guid("6cb62666-f4c1-4f91-9b17-9ca4d2c7007c");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_V = new System.Guid("2c39d352-c59e-4f55-93c1-55dadd837a03");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_X = new System.Guid("f61ee3fd-44ce-4531-938c-f08618082c75");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_Y = new System.Guid("78c8736f-f276-4696-ab88-44ae857983ef");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_Z = new System.Guid("1d633c43-0986-40d6-8124-a57f102938c0");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_newName = new System.Guid("ee81bc19-11d3-4f84-872b-4e029673d723");
        /// <summary>The unique ID to identify this property within the class <see cref="CreateMovingTable"/>.</summary>
        public static readonly System.Guid _fieldID_Destination = new System.Guid("ea7621f6-1b8a-4621-a7a4-4d9afdec29b0");
        #endregion


        #region Private Fields
        /// <summary>
        /// Each backing field stays null until its property getter first runs, and the getter then
        /// creates the data store entry under the matching field ID.
        /// </summary>
        IValueProperty<float> _m_prop_H;
        IValueProperty<float> _m_prop_V;
        IValueProperty<float> _m_prop_X;
        IValueProperty<float> _m_prop_Y;
        IValueProperty<float> _m_prop_Z;
        IValueProperty<string> _m_prop_newName;
        IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Destination;
        #endregion


        public CreateMovingTable(VELNENEX.Core.IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// Returns csError without touching any state when the laboratory is not an
        /// ILaborGoniometer. Every other path ends through StopExecuting, which receives whatever
        /// m_ExecuteState was set to.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {
            // A failed cast yields null, so a laboratory of the wrong type is caught below rather
            // than throwing.
            ILaborGoniometer lg = labor as ILaborGoniometer;
            if (lg == null)
            {
                return CommandState.csError;
            }
            // When StartExecuting returns false, no device reads happen and the state becomes
            // csAbort.
            if (StartExecuting(lg))
            {
                // Both reads are cast with "as", so a result of an unexpected type counts as
                // missing, just like a null result.
                ResultPosition p = lg._GetActualPosition() as ResultPosition;
                ResultTable t = lg._ReadTablePosition() as ResultTable;
                // All five values are written together or not at all. If either read is missing,
                // the previously stored H, V, X, Y and Z stay unchanged and the state is
                // csNotDone.
                if (p != null && t != null)
                {
                    // H and V take the X and Y components of the goniometer position, while X, Y
                    // and Z come from the table position.
                    H = p.X;
                    V = p.Y;
                    X = t.X;
                    Y = t.Y;
                    Z = t.Z;
                    // m_ExecuteState is set on every branch before StopExecuting reads it.
                    m_ExecuteState = CommandState.csDone;
                }
                else
                {
                    m_ExecuteState = CommandState.csNotDone;
                }
            }
            else
            {
                m_ExecuteState = CommandState.csAbort;
            }
            return StopExecuting(lg);
        }
        #region Public Properties
        /// <summary>A property that provides access to the data store object, which holds the value.</summary>
        public virtual IValueProperty<float> _prop_H
        {
            get
            {
                // The first access creates the store entry through _CreateProperty. A value
                // assigned through the setter replaces the entry, and the lazy creation is skipped
                // while that value is non-null.
                if (_m_prop_H == null)
                    _CreateProperty(_fieldID_H, ref _m_prop_H);

                return _m_prop_H;
            }
            set { _m_prop_H = value; }
        }

        /// <summary>The data value, which is handled over the property <see cref="_prop_H"/>.</summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_H")]
        public float H
        {
            // Reading H before the command has run returns whatever the store entry holds, not a
            // measured value.
            get { return _prop_H.Value; }
            set { _prop_H.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_V
        {
            get
            {
                if (_m_prop_V == null)
                    _CreateProperty(_fieldID_V, ref _m_prop_V);

                return _m_prop_V;
            }
            set { _m_prop_V = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_V"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_V")]
        public float V
        {
            get { return _prop_V.Value; }
            set { _prop_V.Value = value; }
        }

       
        
        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_X
        {
            get
            {
                if (_m_prop_X == null)
                    _CreateProperty(_fieldID_X, ref _m_prop_X);

                return _m_prop_X;
            }
            set { _m_prop_X = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_X"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_X")]
        public float X
        {
            get { return _prop_X.Value; }
            set { _prop_X.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_Y
        {
            get
            {
                if (_m_prop_Y == null)
                    _CreateProperty(_fieldID_Y, ref _m_prop_Y);

                return _m_prop_Y;
            }
            set { _m_prop_Y = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_Y"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_Y")]
        public float Y
        {
            get { return _prop_Y.Value; }
            set { _prop_Y.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_Z
        {
            get
            {
                if (_m_prop_Z == null)
                    _CreateProperty(_fieldID_Z, ref _m_prop_Z);

                return _m_prop_Z;
            }
            set { _m_prop_Z = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_Z"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_Z")]
        public float Z
        {
            get { return _prop_Z.Value; }
            set { _prop_Z.Value = value; }
        }


        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<string> _prop_newName
        {
            get
            {
                if (_m_prop_newName == null)
                    _CreateProperty(_fieldID_newName, ref _m_prop_newName);

                return _m_prop_newName;
            }
            set { _m_prop_newName = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_newName"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_newName")]
        public string newName
        {
            get { return _prop_newName.Value; }
            set { _prop_newName.Value = value; }
        }


        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_Destination
        {
            get
            {
                if (_m_prop_Destination == null)
                    _CreateProperty(_fieldID_Destination, ref _m_prop_Destination);

                return _m_prop_Destination;
            }
            set { _m_prop_Destination = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_Destination"/>.
        /// </summary>
        [DescriptionI18N("TORDAVAN.UserClient.Commands.CreateMovingTable._prop_Destination")]
        public VELNENEX.Core.ObjectID Destination
        {
            get { return _prop_Destination.Value; }
            set { _prop_Destination.Value = value; }
        }
        #endregion
    }
}
