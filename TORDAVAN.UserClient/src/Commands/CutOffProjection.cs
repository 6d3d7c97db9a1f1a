using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using VELNENEX.IO.Classes;

using TORDAVAN.UserClient.Devices;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Toggles the cut-off line projection. If nothing is shown, it projects the chosen display
    /// type with the stored offset and scale. If something is shown, it clears the projection.
    /// </summary>
    public class CutOffProjection : EvaluationCommand
    {
        #region Public Constants
        /// <summary>The unique ID to identify this class object outside the program.</summary>
        public const string _ClassIDString = "c107c424-ad83-4cfa-a7f9-ac53d5309278";
        /// <summary>The unique ID to identify this class object within the program.</summary>
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        /// <summary>The unique ID to identify this property within the class <see cref="CutOffProjection"/>.</summary>
        public static readonly Guid _fieldID_CutoffDisplaytype = new Guid("aa402a82-4191-450d-a5a6-2aecf723b8c0");
        /// <summary>The unique ID to identify this property within the class <see cref="CutOffProjection"/>.</summary>
        public static readonly Guid _fieldID_OffsetXmm = new Guid("9ec3ed72-5e3c-4747-9d74-09088955f7fd");
        /// <summary>The unique ID to identify this property within the class <see cref="CutOffProjection"/>.</summary>
        public static readonly Guid _fieldID_OffsetYmm = new Guid("099fad95-d2f7-49be-aa4e-4ddfb3de7260");
        /// <summary>The unique ID to identify this property within the class <see cref="CutOffProjection"/>.</summary>
        public static readonly Guid _fieldID_Scale = new Guid("3801fe25-a091-4a40-a1cb-64f818b16220");
        #endregion


        #region Private Fields
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Caches the projector found on the first successful search, so later runs skip the device
        /// lookup.
        /// </summary>
        PhysicalDevice _unit = null;
        CompositeDevice _lab = null;
        IValueProperty<VELNENEX.Core.ObjectID> _m_prop_CutoffDisplaytype;
        IValueProperty<float> _m_prop_OffsetXmm;
        IValueProperty<float> _m_prop_OffsetYmm;
        IValueProperty<float> _m_prop_Scale;
        #endregion

        public PhysicalDevice Unit { get => _unit; private set => _unit = value; }
        public CompositeDevice Lab { get => _lab; set => _lab = value; }


        public CutOffProjection(VELNENEX.Core.IComplexProperty parent) : base(parent) { }

        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {

            // The search runs only while no projector is cached, so a lab without one is searched
            // again on every execution.
            if (Unit == null)
            {
                // The cast is not checked. A laboratory that is not a CompositeDevice makes comp
                // null, and the next line then throws.
                CompositeDevice comp =  labor as CompositeDevice;
                List<VELNENEX.Core.Object> _devices = comp.Devices.GetObjects();
                for (int i = 0; i < _devices.Count; i++)
                {
                    Type t = _devices[i].GetType();
                    // The first device whose runtime type implements IProjectCutOffLines wins, and
                    // any later ones are ignored.
                    if (typeof(IProjectCutOffLines).IsAssignableFrom(t))
                    {
                        // If the matching device is not a PhysicalDevice, this sets Unit to null,
                        // and the outcome is the same as finding no projector.
                        Unit = _devices[i] as PhysicalDevice;
                        break;
                    }

                }
            }

            
             if (Unit != null)
            {
                
                // The current display state decides the action, so running the command twice shows
                // the pattern and then clears it.
                if (((IProjectCutOffLines)Unit).DisplayingObject.IsNull())
                {
                    // Looks up the display type only so it can be named in the log.
                    // DisplayCutOffLine receives the raw ID.
                    CutoffDisplayType dispType = ((IObjectAccess)_Repository.BaseRepository).TryGet<CutoffDisplayType>(CutoffDisplaytype);
                    // A scale of 0 is treated as unset and is persisted as 1, for example Scale 0
                    // becomes 1 before projecting. Negative values pass through unchanged.
                    if(Scale == 0)
                    {
                        Scale = 1;
                    }
                    ((IProjectCutOffLines)Unit).SetOffsetAndScale(OffsetXmm, OffsetYmm, Scale);
                    Log.Info($@"LAPProjector display {dispType} at OffsetX={OffsetXmm}, OffsetY={OffsetYmm}, Scale={Scale}");
                    ((IProjectCutOffLines)Unit).DisplayCutOffLine(CutoffDisplaytype);

                }
                else
                {
                    Log.Info($@"LAPProjector clear");
                    ((IProjectCutOffLines)Unit).ClearDisplay();
                }
                // Both showing and clearing count as done, and errors thrown by the device are not
                // caught here.
                return CommandState.csDone;
            }
            else
            {
                Log.Warn($@"No Unit found implementing IProjectCutOffLines");
                // Reports csNotDone when no projector was found. Nothing is cached, so the next
                // run searches again.
                return CommandState.csNotDone;
            }


        }

        #region Public Properties
        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.ObjectID> _prop_CutoffDisplaytype
        {
            get
            {
                // The store entry is created lazily on first access, the same as for the other
                // properties.
                if (_m_prop_CutoffDisplaytype == null)
                    _CreateProperty(_fieldID_CutoffDisplaytype, ref _m_prop_CutoffDisplaytype);

                return _m_prop_CutoffDisplaytype;
            }
            set { _m_prop_CutoffDisplaytype = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_CutoffDisplaytype"/>.
        /// </summary>
        [VELNENEX.Presentation.Design.DescriptionI18N("TORDAVAN.UserClient.Commands.CutOffProjection._prop_CutoffDisplaytype")]
        public VELNENEX.Core.ObjectID CutoffDisplaytype
        {
            get { return _prop_CutoffDisplaytype.Value; }
            set { _prop_CutoffDisplaytype.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_OffsetXmm
        {
            get
            {
                if (_m_prop_OffsetXmm == null)
                    _CreateProperty(_fieldID_OffsetXmm, ref _m_prop_OffsetXmm);

                return _m_prop_OffsetXmm;
            }
            set { _m_prop_OffsetXmm = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_OffsetXmm"/>.
        /// </summary>
        [VELNENEX.Presentation.Design.DescriptionI18N("TORDAVAN.UserClient.Commands.CutOffProjection._prop_OffsetXmm")]
        public float OffsetXmm
        {
            get { return _prop_OffsetXmm.Value; }
            set { _prop_OffsetXmm.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_OffsetYmm
        {
            get
            {
                if (_m_prop_OffsetYmm == null)
                    _CreateProperty(_fieldID_OffsetYmm, ref _m_prop_OffsetYmm);

                return _m_prop_OffsetYmm;
            }
            set { _m_prop_OffsetYmm = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_OffsetYmm"/>.
        /// </summary>
        [VELNENEX.Presentation.Design.DescriptionI18N("TORDAVAN.UserClient.Commands.CutOffProjection._prop_OffsetYmm")]
        public float OffsetYmm
        {
            get { return _prop_OffsetYmm.Value; }
            set { _prop_OffsetYmm.Value = value; }
        }

        /// <summary>
        /// A property that provides access to the data store object, which holds the value.
        /// </summary>
        public virtual IValueProperty<float> _prop_Scale
        {
            get
            {
                if (_m_prop_Scale == null)
                    _CreateProperty(_fieldID_Scale, ref _m_prop_Scale);

                return _m_prop_Scale;
            }
            set { _m_prop_Scale = value; }
        }

        /// <summary>
        /// The data value, which is handled over the property <see cref="_prop_Scale"/>.
        /// </summary>
        [VELNENEX.Presentation.Design.DescriptionI18N("TORDAVAN.UserClient.Commands.CutOffProjection._prop_Scale")]
        public float Scale
        {
            // The default stored value may be 0, which Execute replaces with 1 when it projects.
            get { return _prop_Scale.Value; }
            set { _prop_Scale.Value = value; }
        }
        #endregion
    }
}
