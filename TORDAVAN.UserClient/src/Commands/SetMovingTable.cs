using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Collections.Generic;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Command step positioning the goniometer's moving table.
    /// </summary>
    public class SetMovingTable : Command
    {
        public static readonly ObjectID _ClassID = new ObjectID("e8d0fdc8-f521-4b32-9a3c-b325a259f4aa");
        public static readonly Guid _fieldID_MovingTable = new Guid("4b83f541-e282-42bf-b0c6-a48b5aff3635");

        private IValueProperty<ObjectID> _m_prop_MovingTable;

        public SetMovingTable(IComplexProperty parent) : base(parent)
        {
        }

        public virtual IValueProperty<ObjectID> _prop_MovingTable
        {
            get
            {
                if (_m_prop_MovingTable == null)
                {
                    _CreateProperty<IValueProperty<ObjectID>>(_fieldID_MovingTable, ref _m_prop_MovingTable);
                }
                return _m_prop_MovingTable;
            }
            set { _m_prop_MovingTable = value; }
        }

        public ObjectID MovingTable
        {
            get { return _prop_MovingTable.Value; }
            set { _prop_MovingTable.Value = value; }
        }

        public override ObjectID Execute(ILaboratory labor)
        {
            // A laboratory without a goniometer fails at once with csError, without StartExecuting
            // or StopExecuting being called.
            var goniometer = labor as ILaborGoniometer;
            if(goniometer == null)
            {
                return CommandState.csError;
            }

            if (StartExecuting(goniometer))
            {
                // The validity check short-circuits, so an invalid table reference never reaches
                // the goniometer; either failure leaves csNotDone.
                if (MovingTable.IsValid() && goniometer._SetMovingTable(MovingTable))
                {
                    m_ExecuteState = CommandState.csDone;
                }
                else
                {
                    m_ExecuteState = CommandState.csNotDone;
                }
            }

            return StopExecuting(labor);
        }

        public override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            // An unresolvable table reference is not reported here; validation simply ends and
            // Execute later rejects it.
            var prepos = ((IObjectAccess)_Repository).TryGet<MovingTable>(MovingTable);
            if (prepos == null)
            {
                return;
            }

            var context = laboratory.GetValidationContext(this);
            // Checks the table's coordinates against the laboratory's context for this command.
            context.ValidateXYZ(prepos);
        }
    }
}
