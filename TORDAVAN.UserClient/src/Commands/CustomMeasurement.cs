/*
 * Defines a measurement variant that adds three stored values to the base Measurement: a vehicle
 * type reference, an integer index and a free-text appendix. Each value lives in a property object
 * that is created on first access from a fixed field GUID. The plain properties read and write
 * through those objects. Index and Appendix are marked WritableRow; VehicleType is not.
 */
using System;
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
using VELNENEX.Forms.Actions;
using MathNet.Spatial.Euclidean;
using ClosedXML.Excel;
using System.Diagnostics.CodeAnalysis;

namespace TORDAVAN.UserClient.Commands
{
    public class CustomMeasurement : Measurement, IIndexProperty
    {
        #region Constructors

        public CustomMeasurement(IComplexProperty parent) : base(parent) { }

        #endregion

        #region Fields

        /// <summary>
        /// Each slot stays null until its _prop_ getter first runs; the _prop_ setters replace the
        /// property object itself rather than its value.
        /// </summary>
        private IValueProperty<VELNENEX.Core.ObjectID> m_prop_VehicleType;
        private IValueProperty<int> m_prop_Index;
        private IValueProperty<string> m_prop_Appendix;

        #endregion

        #region Properties

        #region _prop_VehicleType : ObjectID

        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_VehicleType
        {
            get
            {
                // First access creates the property object through _CreateProperty, which fills
                // the slot by ref under _fieldID_VehicleType; later reads return that same object.
                if (m_prop_VehicleType == null)
                    _CreateProperty<IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_VehicleType, ref m_prop_VehicleType);
                return m_prop_VehicleType;
            }
            set
            {
                m_prop_VehicleType = value;
            }
        }
        public VELNENEX.Core.ObjectID VehicleType { get { return _prop_VehicleType.Value; } set { _prop_VehicleType.Value = value; } }

        #endregion


        #region _prop_Index : int

        public virtual IValueProperty<int> _prop_Index
        {
            get
            {
                if (m_prop_Index == null)
                    _CreateProperty<IValueProperty<int>>(_fieldID_Index, ref m_prop_Index);
                return m_prop_Index;
            }
            set
            {
                m_prop_Index = value;
            }
        }
        /// <summary>
        /// Index and Appendix both read and write through their lazily created property objects, so
        /// the first use of either creates its object.
        /// </summary>
        [WritableRow]
        public int Index { get { return _prop_Index.Value; } set { _prop_Index.Value = value; } }
        #endregion

        #region _prop_Appendix : string

        public virtual IValueProperty<string> _prop_Appendix
        {
            get
            {
                if (m_prop_Appendix == null)
                    _CreateProperty<IValueProperty<string>>(_fieldID_Appendix, ref m_prop_Appendix);
                return m_prop_Appendix;
            }
            set
            {
                m_prop_Appendix = value;
            }
        }
        [WritableRow]
        public string Appendix { get { return _prop_Appendix.Value; } set { _prop_Appendix.Value = value; } }
        #endregion

        #endregion

        #region Class constants

        public const string _ClassIDString = "6294b397-0280-4c89-b4d7-e78631b9cec8";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion
         /// <summary>
         /// Field GUIDs that bind each property object to its stored value; changing one rebinds
         /// that property to a different stored field.
         /// </summary>
         public static readonly System.Guid _fieldID_VehicleType = new System.Guid("0e7772dc-7d3b-406e-a3a3-e21c209eadfa");
        public static readonly System.Guid _fieldID_Index = new System.Guid("9bae5ad8-82d7-437c-a53f-d03e2527a887");
        public static readonly System.Guid _fieldID_Appendix = new System.Guid("566bd5ca-bd36-4b88-89de-c990d4cdab04");
       
    }
}
