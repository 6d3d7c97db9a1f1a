/*
 * Calls _ToggleRelativeCoordsMirrored on a goniometer laboratory and marks the command done. Any
 * other laboratory type skips StartExecuting and the toggle, and only reaches StopExecuting.
 */
namespace TORDAVAN.UserClient.Commands
{
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using VELNENEX.Core;

    public class SetRelativeCoordsMirrored : Command
    {
        #region ClassID

        public new const string _ClassIDString = "29a8e3e8-340b-48d9-a32e-12f91061c401";
        public static readonly new ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion

        #region Constructor

        public SetRelativeCoordsMirrored(IComplexProperty parent) :
            base(parent)
        {
        }

        #endregion

        public override ObjectID Execute(ILaboratory labor)
        {
            // The pattern match both checks the laboratory type and gives the typed reference used
            // for the toggle.
            if (labor is ILaborGoniometer goniometer)
            {
                if (StartExecuting(goniometer))
                {
                    goniometer._ToggleRelativeCoordsMirrored();
                    m_ExecuteState = CommandState.csDone;
                }
            }
            return StopExecuting(labor);
        }
    }
}
