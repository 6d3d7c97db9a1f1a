/*
 * Bulb is a repository-backed object that keeps a lamp's set values, measured ("actual") values, a
 * last-used snapshot, current and voltage limits, and a list of working-point IDs. Each stored
 * value sits behind a typed property that is fetched lazily through _CreateProperty and keyed by
 * one of the fixed Guid field IDs. A selected WorkingPoint is held only as a plain in-memory
 * reference, and NomCurrent and NomVoltage are read from it. Copy duplicates the bulb under
 * another parent and maps two given working-point IDs to their counterparts in the copy by list
 * position. _ImportLimesATF fills the values from one imported lamp record, and
 * ValidateCommandInput rejects requests that exceed a positive limit.
 */
using log4net;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.ImportPrograms;
using TORDAVAN.UserClient.InputValidation;
using VELNENEX.Core;
using Tools.General.ELVIFEN;
using System;
using System.Reflection;

namespace TORDAVAN.UserClient.Data
{
    public class Bulb : VELNENEX.Core.Object
    {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection when the class is
        /// loaded.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // This is the string you want to match to the results of object.ClassID        
        public const string _ClassIDString = "7c779ed5-8a72-43bd-99b6-61a4132cbe35";

        // This represents that class as a string wrapped in an VELNENEX.Core.ObjectID.
        // This should always be in sync with _ClassIDString
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString); // Do not change this!!!

        /// <summary>
        /// Each Guid below is the field key that the matching _prop_ getter passes to
        /// _CreateProperty, so changing one makes that getter ask for a different field.
        /// </summary>
        public static readonly System.Guid _fieldID_BulbType = new System.Guid("e4b49a0b-42ea-43ff-b019-e960ca1413a2");
        public static readonly System.Guid _fieldID_Location = new System.Guid("6470bf47-98e0-473e-b446-80b748c07adf");
        public static readonly System.Guid _fieldID_Current = new System.Guid("6ad93f43-b800-46f3-828e-f9847e2e424f");
        public static readonly System.Guid _fieldID_Voltage = new System.Guid("70a76503-020a-42f2-a855-2cd92b49297c");
        public static readonly System.Guid _fieldID_Control = new System.Guid("c027c0fd-49b1-4c63-8a34-c4132147d394");
        public static readonly System.Guid _fieldID_Power = new System.Guid("86b64758-d779-43fe-a20b-ece9fab75132");
        public static readonly System.Guid _fieldID_SupplyMode = new System.Guid("ee84a59d-87b4-4be8-8137-b1fada282ddd");
        public static readonly System.Guid _fieldID_Frequency = new System.Guid("f327c796-7635-462d-8e9d-57a577d6e0bc");
        public static readonly System.Guid _fieldID_DutyCycle = new System.Guid("2272ba07-4925-4c17-90e9-f18cb22e40ab");
        public static readonly System.Guid _fieldID_Ramping = new System.Guid("447bf197-fb4f-4699-bf2d-6490f5ae2945");
        /// <summary>
        /// The actual* keys hold measured values, which SetCurrentValues, SetCurrentFrequency and
        /// _ImportLimesATF write.
        /// </summary>
        public static readonly System.Guid _fieldID_actualCurrent = new System.Guid("13698f1c-ccb8-4154-8a9f-4c352d14e4e1");
        public static readonly System.Guid _fieldID_actualVoltage = new System.Guid("61abc5e4-6d0e-428f-b398-468bc39bab7a");
        public static readonly System.Guid _fieldID_actualPower = new System.Guid("2d455726-a28c-47e2-95a1-bc6a23df4789");
        public static readonly System.Guid _fieldID_actualPowerFactor = new System.Guid("7ecea5e7-12be-4295-a2bd-9f531103a425");
        public static readonly System.Guid _fieldID_actualFrequency = new System.Guid("fb509ccb-b613-4293-9177-7f3cd7c041bf");
        /// <summary>
        /// The last* keys hold the snapshot that SetLastValues and _ImportLimesATF write.
        /// </summary>
        public static readonly System.Guid _fieldID_lastUsed = new System.Guid("da4b0293-f6a4-46bb-8e06-6f21b232a493");
        public static readonly System.Guid _fieldID_lastCurrent = new System.Guid("49450d4c-b4fe-4106-988a-b3afb4384d71");
        public static readonly System.Guid _fieldID_lastVoltage = new System.Guid("30c801c8-1e81-4192-938d-36d6abbd0c7d");
        public static readonly System.Guid _fieldID_lastPower = new System.Guid("6f19b61a-921e-43b5-87ae-55b99ddebf53");
        /// <summary>
        /// This key backs a container property (a list of ObjectIDs) rather than a single value.
        /// </summary>
        public static readonly System.Guid _fieldID_workingPoints = new System.Guid("971d4e6c-5418-4e99-991e-ecf6b9c7dca7");
        /// <summary>
        /// The MaxCurrent and MaxVoltage keys back the limits that ValidateCommandInput enforces.
        /// </summary>
        public static readonly System.Guid _fieldID_MaxCurrent = new System.Guid("2a07b7a7-9315-4e37-8b31-d700987572a3");
        public static readonly System.Guid _fieldID_MaxVoltage = new System.Guid("030d9404-7d21-4f69-808d-3aa9dd4831e3");

        /// <summary>
        /// Plain field, not a repository property, so it is not created through _CreateProperty. It
        /// starts null and is the only source for NomCurrent and NomVoltage.
        /// </summary>
        private WorkingPoint m_WorkingPoint;

        /// <summary>
        /// These hold the last value returned by NomCurrent and NomVoltage, and are overwritten on
        /// every read.
        /// </summary>
        private float m_nomCurrent;
        private float m_nomVoltage;

        // VALUE_PROPERTY:BulbType [BulbType,bulbType]
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_BulbType;
        // VALUE_PROPERTY:Location [Location,location]
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Location;
        // VALUE_PROPERTY:Current [Current,current]
        private VELNENEX.Core.IValueProperty<float> _m_prop_Current;
        // VALUE_PROPERTY:Voltage [Voltage,voltage]
        private VELNENEX.Core.IValueProperty<float> _m_prop_Voltage;
        // VALUE_PROPERTY:Control [Control,control]
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Control;
        // VALUE_PROPERTY:Power [Power,power]
        private VELNENEX.Core.IValueProperty<float> _m_prop_Power;
        // VALUE_PROPERTY:SupplyMode [SupplyMode,mode]
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SupplyMode;
        // VALUE_PROPERTY:Frequency [Frequency,frequency]
        private VELNENEX.Core.IValueProperty<float> _m_prop_Frequency;
        // VALUE_PROPERTY:DutyCycle [DutyCycle,dutycycle]
        private VELNENEX.Core.IValueProperty<float> _m_prop_DutyCycle;
        // VALUE_PROPERTY:Ramping [Ramping,ramping]
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Ramping;
        // VALUE_PROPERTY:actualCurrent [actualCurrent,actualcurrent]
        private VELNENEX.Core.IValueProperty<float> _m_prop_actualCurrent;
        // VALUE_PROPERTY:actualVoltage [actualVoltage,actualvoltage]
        private VELNENEX.Core.IValueProperty<float> _m_prop_actualVoltage;
        // VALUE_PROPERTY:actualPower [actualPower,actualpower]
        private VELNENEX.Core.IValueProperty<float> _m_prop_actualPower;
        // VALUE_PROPERTY:actualPowerFactor [actualPowerFactor,actualpowerfactor]
        private VELNENEX.Core.IValueProperty<float> _m_prop_actualPowerFactor;
        // VALUE_PROPERTY:actualFrequency [actualFrequency,actualfrequency]
        private VELNENEX.Core.IValueProperty<float> _m_prop_actualFrequency;
        // VALUE_PROPERTY:lastUsed [lastUsed,lastused]
        private VELNENEX.Core.IValueProperty<System.DateTime> _m_prop_lastUsed;
        // VALUE_PROPERTY:lastCurrent [lastCurrent,lastcurrent]
        private VELNENEX.Core.IValueProperty<float> _m_prop_lastCurrent;
        // VALUE_PROPERTY:lastVoltage [lastVoltage,lastvoltage]
        private VELNENEX.Core.IValueProperty<float> _m_prop_lastVoltage;
        // VALUE_PROPERTY:lastPower [lastPower,lastpower]
        private VELNENEX.Core.IValueProperty<float> _m_prop_lastPower;
        // CONTAINER_PROPERTY:workingPoints [workingPoints,workingpoints]
        private VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _m_prop_workingPoints;
        // VALUE_PROPERTY:MaxCurrent [MaxCurrent]
        private VELNENEX.Core.IValueProperty<float> _m_prop_MaxCurrent;
        // VALUE_PROPERTY:MaxVoltage [MaxVoltage]
        private VELNENEX.Core.IValueProperty<float> _m_prop_MaxVoltage;
        /// <summary>
        /// Plain get and set with no check that the assigned working point is one of the IDs in
        /// workingPoints.
        /// </summary>
        public WorkingPoint WorkingPoint
        {
            get
            {
                return m_WorkingPoint;
            }
            set
            {
                m_WorkingPoint = value;
            }
        }

        /// <summary>
        /// Returns the selected working point's Current, or 0.0f when none is selected. For
        /// example, with a WorkingPoint whose Current is 1.5 it returns 1.5, and after WorkingPoint
        /// = null it returns 0.
        /// </summary>
        public float NomCurrent
        {
            get
            {
                if (m_WorkingPoint != null)
                {
                    m_nomCurrent = m_WorkingPoint.Current;
                }
                else
                {
                    m_nomCurrent = 0.0f;
                }
                return m_nomCurrent;
            }
        }

        /// <summary>
        /// Same rule as NomCurrent, using the working point's Voltage: the value is 0.0f when no
        /// working point is selected.
        /// </summary>
        public float NomVoltage
        {
            get
            {
                if (m_WorkingPoint != null)
                {
                    m_nomVoltage = m_WorkingPoint.Voltage;
                }
                else
                {
                    m_nomVoltage = 0.0f;
                }
                return m_nomVoltage;
            }
        }

        /// <summary>
        /// Passes parent to the base object and starts with no working point, so NomCurrent and
        /// NomVoltage read 0 until WorkingPoint is set.
        /// </summary>
        public Bulb(VELNENEX.Core.IComplexProperty parent) : base(parent)
        {
            m_nomCurrent = 0.0f;
            m_nomVoltage = 0.0f;
            m_WorkingPoint = null;
        }

        /// <summary>
        /// Writes all five actual* properties. Because the optional arguments default to 0, a call
        /// that passes only current and voltage also resets power, power factor and frequency to 0
        /// instead of keeping their old values.
        /// </summary>
        public virtual void SetCurrentValues(float current, float voltage, float power = 0, float powerfactor = 0, float frequency = 0)
        {
            actualCurrent = current;
            actualVoltage = voltage;
            actualPower = power;
            actualPowerFactor = powerfactor;
            actualFrequency = frequency;
        }

        /// <summary>
        /// Updates only actualFrequency and leaves the other measured values as they are.
        /// </summary>
        public virtual void SetCurrentFrequency(float frequency)
        {
            actualFrequency = frequency;
        }

        /// <summary>
        /// Stores a snapshot of current and voltage and stamps lastUsed with local time from
        /// DateTime.Now. lastPower is not touched here.
        /// </summary>
        public void SetLastValues(float current, float voltage)
        {
            lastCurrent = current;
            lastVoltage = voltage;
            lastUsed = DateTime.Now;
        }

        /// <summary>
        /// Returns the ObjectID of the new copy, or ObjectID.Null when no copy is made. wp1Copy and
        /// wp2Copy receive the copy's working points at the same list positions as wp1Alt and
        /// wp2Alt in this bulb, and stay ObjectID.Null when there is no match.
        /// </summary>
        public ObjectID Copy(ObjectID parentID, ObjectID wp1Alt, ObjectID wp2Alt, out ObjectID wp1Copy, out ObjectID wp2Copy)
        {
            // The out parameters are set before any early return, as C# requires, so callers
            // always see Null for a failed copy.
            ObjectID copyRetVal = ObjectID.Null;
            wp1Copy = ObjectID.Null;
            wp2Copy = ObjectID.Null;

            // A copy under the bulb's current parent is refused and returns Null.
            if (Parent.Equals(parentID))
            {
                return copyRetVal;
            }

            // If the target parent cannot be found in the repository, no copy is made.
            IObjectProperty parentProp = _Repository.TryGetObject(parentID);
            if (parentProp == null)
            {
                return copyRetVal;
            }

            // The repository copies this object using the new parent's ACL. The flag false and
            // ObjectID.Null are passed as they stand.
            copyRetVal = _Repository.Copy(ObjectID, parentProp.ObjectValue.ACL, false, ObjectID.Null);
            // If the copied object cannot be read back as a Bulb, the method returns the ID from
            // Copy unchanged and both out IDs stay Null.
            Bulb copy = _Repository.TryGet<Bulb>(copyRetVal);
            if (copy != null)
            {
                copyRetVal = copy.ObjectID;
                // Moves the copy under the requested parent and clears its group, so the copy does
                // not keep the original's group.
                copy.Parent = parentID;
                copy.Group = ObjectID.Null;

                // Walks the indices from last to first. The mapping relies on copy.workingPoints
                // having the same order as this list. Example: with original [A, B, C] and wp1Alt
                // = B, the match occurs at i = 1 and wp1Copy = copy.workingPoints[1]. If an ID
                // occurs twice, the lower index wins because it is assigned last.
                for (int i = workingPoints.Count; 0 < i;)
                {
                    --i;
                    // An invalid wp1Alt skips matching, so wp1Copy stays Null.
                    if (wp1Alt.IsValid())
                    {
                        if (workingPoints[i].Equals(wp1Alt))
                        {
                            wp1Copy = copy.workingPoints[i];
                        }
                    }

                    // wp2Alt is checked on its own, so both out IDs can point at the same position
                    // if wp1Alt and wp2Alt are equal.
                    if (wp2Alt.IsValid())
                    {
                        if (workingPoints[i].Equals(wp2Alt))
                        {
                            wp2Copy = copy.workingPoints[i];
                        }
                    }
                }
            }
            return copyRetVal;
        }

        /// <summary>
        /// Fills this bulb from one imported lamp record. A null record returns at once and leaves
        /// the bulb unchanged.
        /// </summary>
        public void _ImportLimesATF(ImportATFContext context, Tools.General.ELVIFEN.LimesATFlamp atfLamp)
        {
            if (atfLamp == null)
            {
                return;
            }

            base.Name = atfLamp.LampName;

            // The lamp's channel-1 set values become the set Voltage and Current.
            Voltage = atfLamp.LampSetVoltage1;
            Current = atfLamp.LampSetCurrent1;

            // The measured values from the record feed both the actual* and last* properties.
            // lastUsed is not stamped here.
            actualVoltage = atfLamp.LampVoltage1;
            actualCurrent = atfLamp.LampCurrent1;
            actualPower = atfLamp.LampPower;
            lastVoltage = atfLamp.LampVoltage1;
            lastCurrent = atfLamp.LampCurrent1;
            lastPower = atfLamp.LampPower;

            // Any nonzero LampSetValue1 selects current control, and 0 selects voltage control.
            // For example, 1 gives sllCurrent and 0 gives sllVoltage.
            if (atfLamp.LampSetValue1 != 0)
            {
                Control = SwitchCurrentVoltage.sllCurrent;
            }
            else
            {
                Control = SwitchCurrentVoltage.sllVoltage;
            }

            // The comparison is case-insensitive through ToUpper. "ac" or "AC" gives alternating
            // current with the lamp's frequency. Any other text, such as "DC", gives direct
            // current with Frequency 0.
            if (atfLamp.LampDc.ToUpper().Equals("AC"))
            {
                SupplyMode = Datatypes.SupplyMode.AlternateCurrent;
                Frequency = atfLamp.LampFrequency;
            }
            else
            {
                SupplyMode = Datatypes.SupplyMode.DirectCurrent;
                Frequency = 0;
            }

            // Creates a new WorkingPoint through the repository. It must come after the Control
            // assignment above, because it copies this.Control. Append adds it to the list, so
            // each import adds another "WP1" entry rather than replacing existing ones.
            WorkingPoint workingPoint = _Repository.create<WorkingPoint>(WorkingPoint._ClassID, false);
            workingPoint.Name = "WP1";
            workingPoint.Current = atfLamp.LampSetCurrent1;
            workingPoint.Voltage = atfLamp.LampSetVoltage1;
            workingPoint.Control = this.Control;
            workingPoints.Append(workingPoint);
        }

        /// <summary>
        /// Throws when a requested value is above its limit and returns normally otherwise. A limit
        /// of 0 or less turns its check off. The comparison is strict: with MaxCurrent 2, a current
        /// of 2.5 throws and a current of exactly 2 passes. Current is checked first, so when both
        /// values exceed their limits only the current exception is raised.
        /// </summary>
        public void ValidateCommandInput(Command command, float current, float voltage)
        {
            if ((MaxCurrent > 0) && (current > MaxCurrent))
            {
                throw new MaxBulbCurrentExceededException(command, ObjectID, current, MaxCurrent);
            }

            if ((MaxVoltage > 0) && (voltage > MaxVoltage))
            {
                throw new MaxBulbVoltageExceededException(command, ObjectID, voltage, MaxVoltage);
            }
        }

        /// <summary>
        /// Lazy property: on the first read, while the backing field is null, it calls
        /// _CreateProperty with the field Guid and the backing field by ref, and then returns the
        /// field. The setter replaces the instance directly without _CreateProperty, and assigning
        /// null makes the next read go through creation again. The same pattern repeats for every
        /// _prop_ member below.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_BulbType
        {
            get
            {
                if (_m_prop_BulbType == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_BulbType, ref _m_prop_BulbType);
                }
                return _m_prop_BulbType;
            }
            set
            {
                _m_prop_BulbType = value;
            }
        }

        /// <summary>
        /// Reads and writes go through _prop_BulbType, so the first access of either one triggers
        /// the lazy creation.
        /// </summary>
        public VELNENEX.Core.ObjectID BulbType
        {
            get
            {
                return _prop_BulbType.Value;
            }
            set
            {
                _prop_BulbType.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Location.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Location
        {
            get
            {
                if (_m_prop_Location == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Location, ref _m_prop_Location);
                }
                return _m_prop_Location;
            }
            set
            {
                _m_prop_Location = value;
            }
        }

        public VELNENEX.Core.ObjectID Location
        {
            get
            {
                return _prop_Location.Value;
            }
            set
            {
                _prop_Location.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Current. This set value is written by
        /// _ImportLimesATF from LampSetCurrent1.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Current
        {
            get
            {
                if (_m_prop_Current == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Current, ref _m_prop_Current);
                }
                return _m_prop_Current;
            }
            set
            {
                _m_prop_Current = value;
            }
        }

        public float Current
        {
            get
            {
                return _prop_Current.Value;
            }
            set
            {
                _prop_Current.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Voltage. This set value is written by
        /// _ImportLimesATF from LampSetVoltage1.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Voltage
        {
            get
            {
                if (_m_prop_Voltage == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Voltage, ref _m_prop_Voltage);
                }
                return _m_prop_Voltage;
            }
            set
            {
                _m_prop_Voltage = value;
            }
        }

        public float Voltage
        {
            get
            {
                return _prop_Voltage.Value;
            }
            set
            {
                _prop_Voltage.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Control.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Control
        {
            get
            {
                if (_m_prop_Control == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Control, ref _m_prop_Control);
                }
                return _m_prop_Control;
            }
            set
            {
                _m_prop_Control = value;
            }
        }

        /// <summary>
        /// Holds an ObjectID such as SwitchCurrentVoltage.sllCurrent or sllVoltage, as assigned
        /// during import. The import also copies it into the new working point.
        /// </summary>
        public VELNENEX.Core.ObjectID Control
        {
            get
            {
                return _prop_Control.Value;
            }
            set
            {
                _prop_Control.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Power. No shown method writes this set value.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_Power
        {
            get
            {
                if (_m_prop_Power == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Power, ref _m_prop_Power);
                }
                return _m_prop_Power;
            }
            set
            {
                _m_prop_Power = value;
            }
        }

        public float Power
        {
            get
            {
                return _prop_Power.Value;
            }
            set
            {
                _prop_Power.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_SupplyMode
        {
            get
            {
                if (_m_prop_SupplyMode == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_SupplyMode, ref _m_prop_SupplyMode);
                }
                return _m_prop_SupplyMode;
            }
            set
            {
                _m_prop_SupplyMode = value;
            }
        }

        /// <summary>
        /// Holds a Datatypes.SupplyMode ID: the import chooses AlternateCurrent or DirectCurrent
        /// from the lamp's LampDc text.
        /// </summary>
        public VELNENEX.Core.ObjectID SupplyMode
        {
            get
            {
                return _prop_SupplyMode.Value;
            }
            set
            {
                _prop_SupplyMode.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Frequency
        {
            get
            {
                if (_m_prop_Frequency == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Frequency, ref _m_prop_Frequency);
                }
                return _m_prop_Frequency;
            }
            set
            {
                _m_prop_Frequency = value;
            }
        }

        /// <summary>
        /// The import sets this to 0 for direct current and to the lamp's frequency for alternating
        /// current.
        /// </summary>
        public float Frequency
        {
            get
            {
                return _prop_Frequency.Value;
            }
            set
            {
                _prop_Frequency.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_DutyCycle.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_DutyCycle
        {
            get
            {
                if (_m_prop_DutyCycle == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_DutyCycle, ref _m_prop_DutyCycle);
                }
                return _m_prop_DutyCycle;
            }
            set
            {
                _m_prop_DutyCycle = value;
            }
        }

        public float DutyCycle
        {
            get
            {
                return _prop_DutyCycle.Value;
            }
            set
            {
                _prop_DutyCycle.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_Ramping. Ramping holds an ObjectID, not a number.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Ramping
        {
            get
            {
                if (_m_prop_Ramping == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Ramping, ref _m_prop_Ramping);
                }
                return _m_prop_Ramping;
            }
            set
            {
                _m_prop_Ramping = value;
            }
        }

        public VELNENEX.Core.ObjectID Ramping
        {
            get
            {
                return _prop_Ramping.Value;
            }
            set
            {
                _prop_Ramping.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_actualCurrent. The measured current is written by
        /// SetCurrentValues and by the import.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_actualCurrent
        {
            get
            {
                if (_m_prop_actualCurrent == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_actualCurrent, ref _m_prop_actualCurrent);
                }
                return _m_prop_actualCurrent;
            }
            set
            {
                _m_prop_actualCurrent = value;
            }
        }

        public float actualCurrent
        {
            get
            {
                return _prop_actualCurrent.Value;
            }
            set
            {
                _prop_actualCurrent.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_actualVoltage
        {
            get
            {
                if (_m_prop_actualVoltage == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_actualVoltage, ref _m_prop_actualVoltage);
                }
                return _m_prop_actualVoltage;
            }
            set
            {
                _m_prop_actualVoltage = value;
            }
        }

        public float actualVoltage
        {
            get
            {
                return _prop_actualVoltage.Value;
            }
            set
            {
                _prop_actualVoltage.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_actualPower
        {
            get
            {
                if (_m_prop_actualPower == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_actualPower, ref _m_prop_actualPower);
                }
                return _m_prop_actualPower;
            }
            set
            {
                _m_prop_actualPower = value;
            }
        }

        public float actualPower
        {
            get
            {
                return _prop_actualPower.Value;
            }
            set
            {
                _prop_actualPower.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_actualPowerFactor. Only SetCurrentValues writes it,
        /// defaulting to 0 when the argument is omitted.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_actualPowerFactor
        {
            get
            {
                if (_m_prop_actualPowerFactor == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_actualPowerFactor, ref _m_prop_actualPowerFactor);
                }
                return _m_prop_actualPowerFactor;
            }
            set
            {
                _m_prop_actualPowerFactor = value;
            }
        }

        public float actualPowerFactor
        {
            get
            {
                return _prop_actualPowerFactor.Value;
            }
            set
            {
                _prop_actualPowerFactor.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_actualFrequency
        {
            get
            {
                if (_m_prop_actualFrequency == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_actualFrequency, ref _m_prop_actualFrequency);
                }
                return _m_prop_actualFrequency;
            }
            set
            {
                _m_prop_actualFrequency = value;
            }
        }

        /// <summary>
        /// Written by both SetCurrentValues and SetCurrentFrequency, so whichever call comes last
        /// sets the value.
        /// </summary>
        public float actualFrequency
        {
            get
            {
                return _prop_actualFrequency.Value;
            }
            set
            {
                _prop_actualFrequency.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<System.DateTime> _prop_lastUsed
        {
            get
            {
                if (_m_prop_lastUsed == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<System.DateTime>>(_fieldID_lastUsed, ref _m_prop_lastUsed);
                }
                return _m_prop_lastUsed;
            }
            set
            {
                _m_prop_lastUsed = value;
            }
        }

        /// <summary>
        /// Stamped with local time by SetLastValues.
        /// </summary>
        public System.DateTime lastUsed
        {
            get
            {
                return _prop_lastUsed.Value;
            }
            set
            {
                _prop_lastUsed.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_lastCurrent
        {
            get
            {
                if (_m_prop_lastCurrent == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_lastCurrent, ref _m_prop_lastCurrent);
                }
                return _m_prop_lastCurrent;
            }
            set
            {
                _m_prop_lastCurrent = value;
            }
        }

        public float lastCurrent
        {
            get
            {
                return _prop_lastCurrent.Value;
            }
            set
            {
                _prop_lastCurrent.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_lastVoltage
        {
            get
            {
                if (_m_prop_lastVoltage == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_lastVoltage, ref _m_prop_lastVoltage);
                }
                return _m_prop_lastVoltage;
            }
            set
            {
                _m_prop_lastVoltage = value;
            }
        }

        public float lastVoltage
        {
            get
            {
                return _prop_lastVoltage.Value;
            }
            set
            {
                _prop_lastVoltage.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_lastPower
        {
            get
            {
                if (_m_prop_lastPower == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_lastPower, ref _m_prop_lastPower);
                }
                return _m_prop_lastPower;
            }
            set
            {
                _m_prop_lastPower = value;
            }
        }

        /// <summary>
        /// Written only by _ImportLimesATF in the shown code, because SetLastValues leaves it
        /// unchanged.
        /// </summary>
        public float lastPower
        {
            get
            {
                return _prop_lastPower.Value;
            }
            set
            {
                _prop_lastPower.Value = value;
            }
        }

        /// <summary>
        /// Same lazy pattern, for a container property holding working-point IDs.
        /// </summary>
        public virtual VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _prop_workingPoints
        {
            get
            {
                if (_m_prop_workingPoints == null)
                {
                    _CreateProperty<VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_workingPoints, ref _m_prop_workingPoints);
                }
                return _m_prop_workingPoints;
            }
            set
            {
                _m_prop_workingPoints = value;
            }
        }

        /// <summary>
        /// Returns the container property itself rather than a value, so callers index, count and
        /// Append on it directly, as Copy and _ImportLimesATF do. The setter replaces the whole
        /// container.
        /// </summary>
        public VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> workingPoints
        {
            get
            {
                return _prop_workingPoints;
            }
            set
            {
                _prop_workingPoints = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_MaxCurrent
        {
            get
            {
                if (_m_prop_MaxCurrent == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_MaxCurrent, ref _m_prop_MaxCurrent);
                }
                return _m_prop_MaxCurrent;
            }
            set
            {
                _m_prop_MaxCurrent = value;
            }
        }

        /// <summary>
        /// The current limit read by ValidateCommandInput, where 0 or less means no limit.
        /// </summary>
        public float MaxCurrent
        {
            get
            {
                return _prop_MaxCurrent.Value;
            }
            set
            {
                _prop_MaxCurrent.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_MaxVoltage
        {
            get
            {
                if (_m_prop_MaxVoltage == null)
                {
                    _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_MaxVoltage, ref _m_prop_MaxVoltage);
                }
                return _m_prop_MaxVoltage;
            }
            set
            {
                _m_prop_MaxVoltage = value;
            }
        }

        /// <summary>
        /// The voltage limit read by ValidateCommandInput, where 0 or less means no limit.
        /// </summary>
        public float MaxVoltage
        {
            get
            {
                return _prop_MaxVoltage.Value;
            }
            set
            {
                _prop_MaxVoltage.Value = value;
            }
        }
    }
}
