/*
 * Defines a manually placed measuring point. When ReadCurrentPosition is set, Execute first copies
 * the goniometer's actual position into H and V, then measures the point there.
 */
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Commands
{
    public class ManualPoint : Point, IManualCommand, IHaveAreaInterval, IHaveHorizontalInterval, IHaveVerticalInterval
    {

        public const string _ClassIDString = "bbd2bb82-48a0-4f94-9c53-972b9f0fda23";
        public ManualPoint(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }
        #region IValueProperty<bool> prop_ReadCurrentPosition

        private IValueProperty<bool> _m_prop_ReadCurrentPosition;

        public static readonly Guid _fieldID_ReadCurrentPosition = new Guid("1b0523ac-0ce3-4d5e-abf6-5ee2f11a7d78");
        /// <summary>
        /// Created on first access through _CreateProperty and cached in the backing field.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_ReadCurrentPosition { get { if (_m_prop_ReadCurrentPosition is null) _CreateProperty(_fieldID_ReadCurrentPosition, ref _m_prop_ReadCurrentPosition); return _m_prop_ReadCurrentPosition; } set => _m_prop_ReadCurrentPosition = value; }
        public bool ReadCurrentPosition { get => _prop_ReadCurrentPosition.Value; set => _prop_ReadCurrentPosition.Value = value; }

        #endregion

        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        /// <summary>
        /// Adds nothing to the base initialization.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }
        /// <summary>
        /// Requires a goniometer laboratory and returns csError otherwise. The flag is cleared
        /// before the reported position is checked, so one request reads the position at most once.
        /// H and V change only when a ResultPosition comes back, with X becoming H and Y becoming
        /// V.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(TORDAVAN.UserClient.Devices.ILaboratory labor)
        {
            var laborG = labor as ILaborGoniometer;
            if (laborG == null)
            {
                return CommandState.csError;
            }
            if (StartExecuting(laborG))
            {
                if (ReadCurrentPosition)
                {
                    var lastSetPosition = laborG._GetActualPosition() as ResultPosition;
                    ReadCurrentPosition = false;
                    if (lastSetPosition is not null)
                    {
                        H = lastSetPosition.X;
                        V = lastSetPosition.Y;
                    }
                }
                _m_MeasurePoint(laborG);
            }
            return StopExecuting(labor);
        }

        /// <summary>
        /// Answers false for every manual point.
        /// </summary>
        public override bool ShowInGrid() => false;
        /// <summary>
        /// These explicit IManualCommand members forward to the inherited Name and ACL.
        /// </summary>
        string IManualCommand.Name { get => this.Name; set => Name = value; }
        ObjectID IManualCommand.ACL { get => this.ACL; set => ACL = value; }
    }
}
