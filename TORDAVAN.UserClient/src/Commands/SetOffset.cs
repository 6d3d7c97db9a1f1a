using log4net;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Command step holding horizontal and vertical offsets; Hoffset and Voffset are stored values
    /// only.
    /// </summary>
    public class SetOffset : Command
    {
        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0103-000000000001");
        public static readonly Guid _fieldID_Hoffset = new Guid("7e4117e5-4711-f1ed-0103-000000000001");
        public static readonly Guid _fieldID_Voffset = new Guid("7e4117e5-4711-f1ed-0103-000000000002");

        private IValueProperty<float> _m_prop_Hoffset;
        private IValueProperty<float> _m_prop_Voffset;

        public SetOffset(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Created lazily from _fieldID_Hoffset on first access; a value assigned through the
        /// setter replaces the created property.
        /// </summary>
        public virtual IValueProperty<float> _prop_Hoffset
        {
            get
            {
                if (_m_prop_Hoffset == null)
                {
                    _CreateProperty<IValueProperty<float>>(_fieldID_Hoffset, ref _m_prop_Hoffset);
                }
                return _m_prop_Hoffset;
            }
            set { _m_prop_Hoffset = value; }
        }

        public float Hoffset
        {
            get { return _prop_Hoffset.Value; }
            set { _prop_Hoffset.Value = value; }
        }

        /// <summary>
        /// Created lazily from _fieldID_Voffset, mirroring the horizontal offset property.
        /// </summary>
        public virtual IValueProperty<float> _prop_Voffset
        {
            get
            {
                if (_m_prop_Voffset == null)
                {
                    _CreateProperty<IValueProperty<float>>(_fieldID_Voffset, ref _m_prop_Voffset);
                }
                return _m_prop_Voffset;
            }
            set { _m_prop_Voffset = value; }
        }

        public float Voffset
        {
            get { return _prop_Voffset.Value; }
            set { _prop_Voffset.Value = value; }
        }

        public override void _Initialize()
        {
            base._Initialize();
        }

        public override ObjectID Execute(ILaboratory labor)
        {
            // Execution does not apply the offsets to the laboratory; it only marks the step done
            // once StartExecuting succeeds.
            if (StartExecuting(labor))
            {
                m_ExecuteState = CommandState.csDone;
            }

            return StopExecuting(labor);
        }    
    }
}
