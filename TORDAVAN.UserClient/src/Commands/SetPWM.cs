/*
 * Configures PWM output on a goniometer laboratory for a chosen set of six switches. Execute reads
 * a comma-separated channel list from a string field of the object referenced by Position; that
 * field is found by a fixed field GUID. It turns the list into switch flags, clamps Frequency and
 * DutyCycle, and passes them to _SetPWM. The call is made and the state set to csDone only if the
 * laboratory is a goniometer and every lookup succeeds; otherwise execution simply stops.
 */
using System;

namespace TORDAVAN.UserClient.Commands
{
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Datatypes;
    using TORDAVAN.UserClient.Devices;
    using VELNENEX.Core;

    public class SetPWM : Command
    {
        #region ClassID

        public new const string _ClassIDString = "22e07070-6c48-4cb1-bd54-6e94176bdddb";
        public static readonly new ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion

        #region Constructor

        public SetPWM(IComplexProperty parent) :
            base(parent)
        {
        }

        #endregion

        /// <summary>
        /// Switch numbers 1 to 6 map to flags 0 to 5; frequency is clamped to 0 to 9999.9, and duty
        /// cycle to 0 to 100.
        /// </summary>
        const int NumberOfSwitches = 6;
        const float MaxFrequency = 9999.9f;
        const float MaxDutyCycle = 100f;

        public override ObjectID Execute(ILaboratory labor)
        {
            ILaborGoniometer lr3Gon = labor as ILaborGoniometer;
            if (lr3Gon != null)
            {
                if (StartExecuting(lr3Gon))
                {
                    if (Position.IsValid())
                    {
                        Object obj = _Repository.TryGet<Object>(Position);
                        if (obj != null)
                        {
                            ComplexField fieldChannel;
                            // The channel field is looked up by GUID in the object's type field
                            // table, and its value is read by reflection through the field's
                            // PropertyInfo.
                            if (obj._ComplexType._FieldIDTable.TryGetValue(new Guid("ce6ad058-4653-4381-80aa-7a1c9d707f82"), out fieldChannel))
                            {
                                IValueProperty<string> prop = fieldChannel._PropertyInfo.GetValue(obj, null) as IValueProperty<string>;
                                if (prop != null)
                                {
                                    // For example, "1,3,x,7" enables switches 0 and 2: "x" does
                                    // not parse and 7 is out of range, so both are ignored.
                                    // int.TryParse accepts surrounding spaces, so "1, 3" behaves
                                    // the same.
                                    string[] channels = prop.Value.Split(',');

                                    bool[] switches = new bool[NumberOfSwitches];
                                    for (int ii = 0; ii < NumberOfSwitches; ii++)
                                        switches[ii] = false;

                                    foreach (string s in channels)
                                    {
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            // "all" is matched case-insensitively; it enables
                                            // every switch and ends parsing, so entries after it
                                            // are ignored.
                                            if (s.ToLower().Equals("all"))
                                            {
                                                for (int ii = 0; ii < NumberOfSwitches; ii++)
                                                    switches[ii] = true;

                                                break;
                                            }
                                            else if (int.TryParse(s, out int index))
                                            {
                                                if (0 < index && index <= NumberOfSwitches)
                                                    switches[index - 1] = true;
                                            }
                                        }
                                    }

                                    // Out-of-range values are clamped, not rejected: 12000 becomes
                                    // 9999.9, and a duty cycle of -5 becomes 0.
                                    float frequency = Frequency;
                                    if (frequency < 0) frequency = 0;
                                    if (MaxFrequency < frequency) frequency = MaxFrequency;

                                    float dutyCycle = DutyCycle;
                                    if (dutyCycle < 0) dutyCycle = 0;
                                    if (MaxDutyCycle < dutyCycle) dutyCycle = MaxDutyCycle;

                                    lr3Gon._SetPWM(switches, frequency, dutyCycle, false);

                                    m_ExecuteState = CommandState.csDone;
                                }
                            }
                        }
                    }
                }
            }
            return StopExecuting(labor);
        }

        #region Opt_Frequency

        /// <summary>Notify when Opt_Frequency is changed.</summary>
        public static readonly Guid _fieldID_Frequency = new Guid("3078fcf3-7dd6-4119-9f01-528fc7225b7d");
        public virtual IValueProperty<System.Single> _prop_Frequency
        {
            get
            {
                if (_m_prop_Frequency == null) this._CreateProperty(_fieldID_Frequency, ref this._m_prop_Frequency);
                return _m_prop_Frequency;
            }
            set { _m_prop_Frequency = value; }
        }
        private VELNENEX.Core.IValueProperty<System.Single> _m_prop_Frequency;
        public System.Single Frequency
        {
            get { return _prop_Frequency.Value; }
            set { _prop_Frequency.Value = value; }
        }

        #endregion // Opt_Frequency

        #region Opt_DutyCycle

        /// <summary>Notify when Opt_DutyCycle is changed.</summary>
        public static readonly Guid _fieldID_DutyCycle = new Guid("1efaae14-8d44-4ea2-a8ef-448998d16aec");
        public virtual IValueProperty<System.Single> _prop_DutyCycle
        {
            get
            {
                if (_m_prop_DutyCycle == null) this._CreateProperty(_fieldID_DutyCycle, ref this._m_prop_DutyCycle);
                return _m_prop_DutyCycle;
            }
            set { _m_prop_DutyCycle = value; }
        }
        private VELNENEX.Core.IValueProperty<System.Single> _m_prop_DutyCycle;
        public System.Single DutyCycle
        {
            get { return _prop_DutyCycle.Value; }
            set { _prop_DutyCycle.Value = value; }
        }

        #endregion // Opt_DutyCycle

        #region Opt_Position

        /// <summary>Notify when Opt_Position is changed.</summary>
        public static readonly Guid _fieldID_Position = new Guid("cfe5c161-6dc1-4c76-b354-03c240d968b4");
        /// <summary>
        /// This is the ObjectID of the object whose string field holds the channel list.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Position
        {
            get
            {
                if (_m_prop_Position == null) this._CreateProperty(_fieldID_Position, ref this._m_prop_Position);
                return _m_prop_Position;
            }
            set { _m_prop_Position = value; }
        }
        private VELNENEX.Core.IValueProperty<ObjectID> _m_prop_Position;
        public ObjectID Position
        {
            get { return _prop_Position.Value; }
            set { _prop_Position.Value = value; }
        }

        #endregion // Opt_Position

    }
}
