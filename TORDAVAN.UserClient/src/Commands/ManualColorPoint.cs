/*
 * Defines a manually placed color point. When ReadCurrentPosition is set, Execute first copies the
 * goniometer's actual position into H and V, then measures color there.
 */
using ELVIFEN.GeneralPhotometry.Spatial;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Xml.Serialization;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// 
    /// </summary>
    /// <remarks></remarks>
    public class ManualColorPoint : ColorPoint, IManualCommand
    {

        public const string _ClassIDString = "aacfa7fd-a73d-4218-9c0b-9351007b4815";

        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
        public ManualColorPoint(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
        }
        #region IValueProperty<bool> prop_ReadCurrentPosition

        private IValueProperty<bool> _m_prop_ReadCurrentPosition;

        public static readonly Guid _fieldID_ReadCurrentPosition = new Guid("35f192f0-8b98-4e44-8e68-17e188c28902");
        /// <summary>
        /// Created on first access through _CreateProperty and cached in the backing field.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<bool> _prop_ReadCurrentPosition { get { if (_m_prop_ReadCurrentPosition is null) _CreateProperty(_fieldID_ReadCurrentPosition, ref _m_prop_ReadCurrentPosition); return _m_prop_ReadCurrentPosition; } set => _m_prop_ReadCurrentPosition = value; }
        public bool ReadCurrentPosition { get => _prop_ReadCurrentPosition.Value; set => _prop_ReadCurrentPosition.Value = value; }

        #endregion
        /// <summary>
        /// Requires a goniometer laboratory and returns csError otherwise. ReadCurrentPosition is
        /// one-shot: it is cleared before the position is checked. If the goniometer reports no
        /// ResultPosition, the flag is still reset and H and V keep their old values.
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
                        // X of the reported position becomes H and Y becomes V.
                        H = lastSetPosition.X;
                        V = lastSetPosition.Y;
                    }
                }
                _m_MeasureColor(laborG);
            }
            return StopExecuting(labor);
        }

        /// <summary>
        /// These explicit IManualCommand members forward to the inherited Name and ACL.
        /// </summary>
        string IManualCommand.Name { get => this.Name; set => Name = value; }
        ObjectID IManualCommand.ACL { get => this.ACL; set => ACL = value; }
    }
}
