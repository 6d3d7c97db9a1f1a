/*
 * Switches one laboratory relay on or off, or toggles it. Execute resolves the GonioSwitch
 * ObjectID to a switch datatype and turns its Index into a relay number. SwitchAction._Action then
 * picks on for 1, toggle for -1, or off for any other value. The state becomes csDone only when a
 * relay call was made.
 */
using System;

namespace TORDAVAN.UserClient.Commands
{
    using log4net;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using VELNENEX.Core;
    using System.Reflection;

    public class SetGonioSwitch : Command
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region ClassID

        public new const string _ClassIDString = "5c3080a9-068d-40f2-814b-46bbbdc63e29";
        public static readonly new ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion // ClassID

        #region Constructor

        public SetGonioSwitch(IComplexProperty parent) :
            base(parent)
        {
        }

        #endregion // Constructor

        #region _Initialize()

        /// <summary>
        /// This adds nothing to the base initialization.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
        }

        #endregion //_Initialize()

        #region Execute()

        public override ObjectID Execute(ILaboratory labor)
        {
            if (StartExecuting(labor))
            {
                if (GonioSwitch.IsValid())
                {
                    Datatypes.GonioSwitch itbl = _Repository.TryGet<Datatypes.GonioSwitch>
                        (GonioSwitch);
                    // If the ID is valid but does not resolve, the command only logs this and the
                    // state is not set to done.
                    if (itbl != null)
                    {
                        // Index is 1-based, so switch index 1 drives relay 0.
                        int index = itbl.Index - 1;
                        switch (Datatypes.SwitchAction._Action(SwitchAction))
                        {
                            case 1:
                                labor._SetRelay(index, true);
                                break;
                            // Because default shares the off branch, an unknown action switches
                            // the relay off rather than leaving it unchanged.
                            case 0:
                            default:
                                labor._SetRelay(index, false);
                                break;
                            case -1:
                                labor._ToggleRelay(index);
                                break;
                        }
                        m_ExecuteState = CommandState.csDone;
                    }
                    else
                    {
                        Log.Info($"GoniSwitch from ObjectID: {GonioSwitch} is null");
                    }
                }
            }
            return StopExecuting(labor);
        }

        #endregion // Execute()

        #region Opt_GonioSwitch

        /// <summary>Notify when Opt_GonioSwitch is changed.</summary>
        public static readonly Guid _fieldID_GonioSwitch = new Guid("b933d798-0c1b-4258-b319-f7a565bb7ad1");
        /// <summary>
        /// This is the ObjectID of the switch to drive; like the other option properties, it is
        /// created on first access.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_GonioSwitch
        {
            get
            {
                if (_m_prop_GonioSwitch == null) this._CreateProperty(_fieldID_GonioSwitch, ref this._m_prop_GonioSwitch);
                return _m_prop_GonioSwitch;
            }
            set { _m_prop_GonioSwitch = value; }
        }
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_GonioSwitch;
        public ObjectID GonioSwitch
        {
            get { return _prop_GonioSwitch.Value; }
            set { _prop_GonioSwitch.Value = value; }
        }

        #endregion // Opt_GonioSwitch

        #region Opt_SwitchAction

        /// <summary>Notify when Opt_SwitchAction is changed.</summary>
        public static readonly Guid _fieldID_SwitchAction = new Guid("c74d6205-282c-473d-8b92-cb6f9427566f");
        /// <summary>
        /// This ObjectID is not used directly; it is interpreted through SwitchAction._Action as 1,
        /// 0 or -1.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_SwitchAction
        {
            get
            {
                if (_m_prop_SwitchAction == null) this._CreateProperty(_fieldID_SwitchAction, ref this._m_prop_SwitchAction);
                return _m_prop_SwitchAction;
            }
            set { _m_prop_SwitchAction = value; }
        }
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_SwitchAction;
        public ObjectID SwitchAction
        {
            get { return _prop_SwitchAction.Value; }
            set { _prop_SwitchAction.Value = value; }
        }

        #endregion // Opt_SwitchAction


    }
}
