/*
 * Holds sixteen values describing how a measurement was run, as named sub-properties of a
 * ComplexValue tied to the parent given to the constructor: twelve ObjectID references and four
 * float numbers. Each value pairs a fixed Guid field ID with a private IValueProperty backing that
 * stays null until its overridable _prop_ accessor first calls the base class's _CreateProperty.
 * The plain typed properties read and write the backing's Value through those accessors. Touching
 * a value therefore creates its sub-property, while untouched values keep no backing at all. Both
 * CopyFrom overloads set all sixteen values in declaration order, either from a Measurement or
 * from another instance.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// The Guid field IDs are static and shared by all instances, so two instances store the same
    /// value under the same ID. Only the sixteen backing fields are per instance.
    /// </summary>
    public class MeasurementExecutionMetadata : ComplexValue
    {
        /// General Complex Property ID
        public const string _ClassIDString = "78b8f6f1-4404-4143-b660-968763735be1";

        /// Channel ObjectID
        public static readonly Guid _fieldID_Channel = new Guid("9a5adec6-2816-478e-8e2e-a5a20a5eeff5");

        /// <summary>
        /// Null until _prop_Channel is first read. The same Guid-then-null-backing pattern repeats
        /// for each of the other fifteen values.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Channel = null;

        /// Range ObjectID
        public static readonly Guid _fieldID_Range = new Guid("34956210-55c4-4b6e-bd3b-4317be861a2c");

        private IValueProperty<ObjectID> _m_prop_Range = null;

        /// Moving table ObjectID
        public static readonly Guid _fieldID_MovingTable = new Guid("14567d61-6af0-4302-bd3e-abc95d5999f5");

        private IValueProperty<ObjectID> _m_prop_MovingTable = null;

        /// Bulb ObjectID
        public static readonly Guid _fieldID_Bulb = new Guid("85703d92-d395-4c47-942e-60c79290a9f9");

        private IValueProperty<ObjectID> _m_prop_Bulb = null;

        /// Bulb Type ObjectID
        public static readonly Guid _fieldID_BulbType = new Guid("5fcd8a3d-255c-4375-9e6b-49277ad0d962");

        private IValueProperty<ObjectID> _m_prop_BulbType = null;

        /// Working Point ObjectID
        public static readonly Guid _fieldID_WorkingPoint = new Guid("923bf995-714a-4f6f-ac48-b72b0cdb74cf");

        private IValueProperty<ObjectID> _m_prop_WorkingPoint = null;

        /// Virtual Working Point ObjectID
        public static readonly Guid _fieldID_VirtualWorkingPoint = new Guid("ebe12b8f-0d64-4da2-91ef-1b0e8e074805");

        private IValueProperty<ObjectID> _m_prop_VirtualWorkingPoint = null;

        /// Stabilize ObjectID
        public static readonly Guid _fieldID_Stabilize = new Guid("5e313012-f4d8-4fad-862e-95a7f1920452");

        private IValueProperty<ObjectID> _m_prop_Stabilize = null;

        /// Manual Ratio Value
        public static readonly Guid _fieldID_ManualRatio = new Guid("fd6906d8-2f40-48ae-b62c-071907b22063");

        /// <summary>
        /// First of the four float values: ManualRatio, Ratio, Current and Voltage. Their plain
        /// properties return float, a value type, so a caller who reads one gets a copy and cannot
        /// change the stored number through it.
        /// </summary>
        private IValueProperty<float> _m_prop_ManualRatio = null;

        /// Ratio Value
        public static readonly Guid _fieldID_Ratio = new Guid("e069ef45-9633-43b7-a43a-62dfc2075e12");

        private IValueProperty<float> _m_prop_Ratio = null;

        /// Ratio Base ObjectID
        public static readonly Guid _fieldID_RatioBase = new Guid("55ac0999-f117-48a9-bb63-6699be918480");

        private IValueProperty<ObjectID> _m_prop_RatioBase = null;

        /// Current Value
        public static readonly Guid _fieldID_Current = new Guid("d585c9c9-5051-47cc-b887-6502fe0c1088");

        private IValueProperty<float> _m_prop_Current = null;

        /// Voltage Value
        public static readonly Guid _fieldID_Voltage = new Guid("5efc01d4-b3b4-4b03-9161-52a629b68f8f");

        private IValueProperty<float> _m_prop_Voltage = null;

        /// Control ObjectID
        public static readonly Guid _fieldID_Control = new Guid("33971d9c-01e1-4f0b-944e-0465ee483af4");

        private IValueProperty<ObjectID> _m_prop_Control = null;

        /// Connector ObjectID
        public static readonly Guid _fieldID_Connector = new Guid("2184f113-24b3-468c-9498-512880e2c4ef");

        private IValueProperty<ObjectID> _m_prop_Connector = null;

        /// Ramping ObjectID
        public static readonly Guid _fieldID_Ramping = new Guid("cbb23349-da18-43d5-ba2f-cf859871f02b");

        /// <summary>
        /// Last of the sixteen values. Adding a value needs a Guid here, a backing field, both
        /// accessors and one line in each CopyFrom overload; without those lines the copies leave
        /// the new value unchanged.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Ramping = null;

        /// Special ObjectID for this complex property class
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Only hands the parent to ComplexValue. No sub-property exists until one of the values is
        /// read or written.
        /// </summary>
        public MeasurementExecutionMetadata(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Copies the sixteen execution values from a measurement by reading each same-named member
        /// and assigning it through this class's setter, which forces creation of every
        /// sub-property. A null measurement throws at the first read, before anything changes. An
        /// exception part way through leaves the values before it already overwritten and the ones
        /// after it as they were.
        /// </summary>
        public void CopyFrom(Measurement measurement)
        {
            this.Channel = measurement.Channel;
            this.Range = measurement.Range;
            this.MovingTable = measurement.MovingTable;
            this.Bulb = measurement.Bulb;
            this.BulbType = measurement.BulbType;
            this.WorkingPoint = measurement.WorkingPoint;
            this.VirtualWorkingPoint = measurement.VirtualWorkingPoint;
            this.Stabilize = measurement.Stabilize;
            // ManualRatio and Ratio are copied as two separate floats. Neither assignment derives
            // one from the other.
            this.ManualRatio = measurement.ManualRatio;
            this.Ratio = measurement.Ratio;
            this.RatioBase = measurement.RatioBase;
            // Current and Voltage are plain float assignments, so the numbers arrive exactly as
            // the Measurement reports them; for example, 0.35f stays 0.35f, with no unit
            // conversion or rounding here.
            this.Current = measurement.Current;
            this.Voltage = measurement.Voltage;
            this.Control = measurement.Control;
            this.Connector = measurement.Connector;
            this.Ramping = measurement.Ramping;
        }

        /// <summary>
        /// Performs the same sixteen assignments from another instance. Reading through the
        /// source's accessors creates any sub-property the source has not yet created. Passing this
        /// instance to itself rewrites each value with its own current value. A null argument
        /// throws on the first read.
        /// </summary>
        public void CopyFrom(MeasurementExecutionMetadata metadata)
        {
            this.Channel = metadata.Channel;
            this.Range = metadata.Range;
            this.MovingTable = metadata.MovingTable;
            this.Bulb = metadata.Bulb;
            this.BulbType = metadata.BulbType;
            this.WorkingPoint = metadata.WorkingPoint;
            this.VirtualWorkingPoint = metadata.VirtualWorkingPoint;
            this.Stabilize = metadata.Stabilize;
            this.ManualRatio = metadata.ManualRatio;
            this.Ratio = metadata.Ratio;
            this.RatioBase = metadata.RatioBase;
            this.Current = metadata.Current;
            this.Voltage = metadata.Voltage;
            this.Control = metadata.Control;
            this.Connector = metadata.Connector;
            this.Ramping = metadata.Ramping;
        }

        /// Channel property internal use
        public virtual IValueProperty<ObjectID> _prop_Channel
        {
            // Lazy creation happens here. On the first get the field is null, so _CreateProperty
            // is called with _fieldID_Channel and the field by ref. The getter returns whatever
            // the field then holds. Later gets skip creation and return the same object.
            get
            {
                if (this._m_prop_Channel == null)
                {
                    // Passing the field by ref lets _CreateProperty fill the private field in
                    // place, which is what stops the null check from passing again on the next
                    // access.
                    _CreateProperty(_fieldID_Channel, ref this._m_prop_Channel);
                }
                return this._m_prop_Channel;
            }
            // Replaces the backing object outright without calling _CreateProperty. Assigning null
            // makes the next get create a fresh sub-property under _fieldID_Channel.
            set
            {
                this._m_prop_Channel = value;
            }
        }

        /// Channel public access for reading property value
        public ObjectID Channel
        {
            get
            {
                // A read alone creates the sub-property. For example, the first read of Channel on
                // a new instance triggers one _CreateProperty call, and a second read goes
                // straight to Value.
                return _prop_Channel.Value;
            }
            set
            {
                // Writes into the Value of the existing or just created sub-property and keeps the
                // same sub-property object, unlike the _prop_Channel setter.
                _prop_Channel.Value = value;
            }
        }

        /// Range property internal use
        public virtual IValueProperty<ObjectID> _prop_Range
        {
            get
            {
                if (this._m_prop_Range == null)
                {
                    _CreateProperty(_fieldID_Range, ref this._m_prop_Range);
                }
                return this._m_prop_Range;
            }
            set
            {
                this._m_prop_Range = value;
            }
        }

        /// Range public access for reading property value
        public ObjectID Range
        {
            get
            {
                return _prop_Range.Value;
            }
            set
            {
                _prop_Range.Value = value;
            }
        }

        /// Moving table property internal use
        public virtual IValueProperty<ObjectID> _prop_MovingTable
        {
            // Because this accessor is virtual, an override decides both how the MovingTable
            // sub-property is created and which object MovingTable reads from and writes to.
            get
            {
                if (this._m_prop_MovingTable == null)
                {
                    _CreateProperty(_fieldID_MovingTable, ref this._m_prop_MovingTable);
                }
                return this._m_prop_MovingTable;
            }
            set
            {
                this._m_prop_MovingTable = value;
            }
        }

        /// Moving table public access for reading property value
        public ObjectID MovingTable
        {
            get
            {
                return _prop_MovingTable.Value;
            }
            set
            {
                _prop_MovingTable.Value = value;
            }
        }

        /// Bulb property internal use
        public virtual IValueProperty<ObjectID> _prop_Bulb
        {
            get
            {
                if (this._m_prop_Bulb == null)
                {
                    _CreateProperty(_fieldID_Bulb, ref this._m_prop_Bulb);
                }
                return this._m_prop_Bulb;
            }
            set
            {
                this._m_prop_Bulb = value;
            }
        }

        /// Bulb public access for reading property value
        public ObjectID Bulb
        {
            get
            {
                return _prop_Bulb.Value;
            }
            set
            {
                _prop_Bulb.Value = value;
            }
        }

        /// Bulb Type property internal use
        public virtual IValueProperty<ObjectID> _prop_BulbType
        {
            get
            {
                if (this._m_prop_BulbType == null)
                {
                    _CreateProperty(_fieldID_BulbType, ref this._m_prop_BulbType);
                }
                return this._m_prop_BulbType;
            }
            set
            {
                this._m_prop_BulbType = value;
            }
        }

        /// Bulb Type public access for reading property value
        public ObjectID BulbType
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

        /// Working Point property internal use
        public virtual IValueProperty<ObjectID> _prop_WorkingPoint
        {
            get
            {
                if (this._m_prop_WorkingPoint == null)
                {
                    _CreateProperty(_fieldID_WorkingPoint, ref this._m_prop_WorkingPoint);
                }
                return this._m_prop_WorkingPoint;
            }
            set
            {
                this._m_prop_WorkingPoint = value;
            }
        }

        /// Working Point public access for reading property value
        public ObjectID WorkingPoint
        {
            get
            {
                return _prop_WorkingPoint.Value;
            }
            set
            {
                _prop_WorkingPoint.Value = value;
            }
        }

        /// Virtual Working Point property internal use
        public virtual IValueProperty<ObjectID> _prop_VirtualWorkingPoint
        {
            get
            {
                if (this._m_prop_VirtualWorkingPoint == null)
                {
                    // Uses its own Guid, separate from WorkingPoint's, so the two values are
                    // stored as different sub-properties.
                    _CreateProperty(_fieldID_VirtualWorkingPoint, ref this._m_prop_VirtualWorkingPoint);
                }
                return this._m_prop_VirtualWorkingPoint;
            }
            set
            {
                this._m_prop_VirtualWorkingPoint = value;
            }
        }

        /// Virtual Working Point public access for reading property value
        public ObjectID VirtualWorkingPoint
        {
            get
            {
                return _prop_VirtualWorkingPoint.Value;
            }
            set
            {
                _prop_VirtualWorkingPoint.Value = value;
            }
        }

        /// Stabilize property internal use
        public virtual IValueProperty<ObjectID> _prop_Stabilize
        {
            get
            {
                if (this._m_prop_Stabilize == null)
                {
                    _CreateProperty(_fieldID_Stabilize, ref this._m_prop_Stabilize);
                }
                return this._m_prop_Stabilize;
            }
            set
            {
                this._m_prop_Stabilize = value;
            }
        }

        /// Stabilize public access for reading property value
        public ObjectID Stabilize
        {
            get
            {
                return _prop_Stabilize.Value;
            }
            set
            {
                _prop_Stabilize.Value = value;
            }
        }

        /// Manual Ratio property internal use
        public virtual IValueProperty<float> _prop_ManualRatio
        {
            get
            {
                // ManualRatio gets a sub-property separate from Ratio's, so the two can hold
                // different numbers at the same time.
                if (this._m_prop_ManualRatio == null)
                {
                    _CreateProperty(_fieldID_ManualRatio, ref this._m_prop_ManualRatio);
                }
                return this._m_prop_ManualRatio;
            }
            set
            {
                this._m_prop_ManualRatio = value;
            }
        }

        /// Manual Ratio public access for reading property value
        public float ManualRatio
        {
            get
            {
                // Returns the float held by the sub-property. On a new instance the read first
                // creates the sub-property, and the number returned then depends on how
                // _CreateProperty initialised it.
                return _prop_ManualRatio.Value;
            }
            set
            {
                _prop_ManualRatio.Value = value;
            }
        }

        /// Ratio property internal use
        public virtual IValueProperty<float> _prop_Ratio
        {
            get
            {
                if (this._m_prop_Ratio == null)
                {
                    _CreateProperty(_fieldID_Ratio, ref this._m_prop_Ratio);
                }
                return this._m_prop_Ratio;
            }
            set
            {
                this._m_prop_Ratio = value;
            }
        }

        /// Ratio public access for reading property value
        public float Ratio
        {
            get
            {
                return _prop_Ratio.Value;
            }
            set
            {
                // Writing Ratio changes neither ManualRatio nor RatioBase, because each setter
                // touches only its own sub-property.
                _prop_Ratio.Value = value;
            }
        }

        /// Ratio Base property internal use
        public virtual IValueProperty<ObjectID> _prop_RatioBase
        {
            get
            {
                if (this._m_prop_RatioBase == null)
                {
                    _CreateProperty(_fieldID_RatioBase, ref this._m_prop_RatioBase);
                }
                return this._m_prop_RatioBase;
            }
            set
            {
                this._m_prop_RatioBase = value;
            }
        }

        /// Ratio Base public access for reading property value
        public ObjectID RatioBase
        {
            get
            {
                return _prop_RatioBase.Value;
            }
            set
            {
                _prop_RatioBase.Value = value;
            }
        }

        /// Current property internal use
        public virtual IValueProperty<float> _prop_Current
        {
            get
            {
                if (this._m_prop_Current == null)
                {
                    _CreateProperty(_fieldID_Current, ref this._m_prop_Current);
                }
                return this._m_prop_Current;
            }
            set
            {
                this._m_prop_Current = value;
            }
        }

        /// Current public access for reading property value
        public float Current
        {
            get
            {
                return _prop_Current.Value;
            }
            set
            {
                // Assigns the float straight into the sub-property's Value. This setter does no
                // range check of its own, so a negative number reaches the sub-property as given.
                _prop_Current.Value = value;
            }
        }

        /// Voltage property internal use
        public virtual IValueProperty<float> _prop_Voltage
        {
            get
            {
                if (this._m_prop_Voltage == null)
                {
                    _CreateProperty(_fieldID_Voltage, ref this._m_prop_Voltage);
                }
                return this._m_prop_Voltage;
            }
            set
            {
                this._m_prop_Voltage = value;
            }
        }

        /// Voltage public access for reading property value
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

        /// Control property internal use
        public virtual IValueProperty<ObjectID> _prop_Control
        {
            get
            {
                if (this._m_prop_Control == null)
                {
                    _CreateProperty(_fieldID_Control, ref this._m_prop_Control);
                }
                return this._m_prop_Control;
            }
            set
            {
                // Swapping the backing for any other IValueProperty<ObjectID> makes Control read
                // from and write to that object from then on.
                this._m_prop_Control = value;
            }
        }

        /// Control public access for reading property value
        public ObjectID Control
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

        /// Connector property internal use
        public virtual IValueProperty<ObjectID> _prop_Connector
        {
            get
            {
                if (this._m_prop_Connector == null)
                {
                    _CreateProperty(_fieldID_Connector, ref this._m_prop_Connector);
                }
                return this._m_prop_Connector;
            }
            set
            {
                this._m_prop_Connector = value;
            }
        }

        /// Connector public access for reading property value
        public ObjectID Connector
        {
            get
            {
                return _prop_Connector.Value;
            }
            set
            {
                _prop_Connector.Value = value;
            }
        }

        /// Ramping property internal use
        public virtual IValueProperty<ObjectID> _prop_Ramping
        {
            get
            {
                if (this._m_prop_Ramping == null)
                {
                    // This is the last lazily created field. A value added after it needs the same
                    // check, create and return sequence, because its plain property dereferences
                    // the backing without a null check.
                    _CreateProperty(_fieldID_Ramping, ref this._m_prop_Ramping);
                }
                return this._m_prop_Ramping;
            }
            set
            {
                this._m_prop_Ramping = value;
            }
        }

        /// Ramping public access for reading property value
        public ObjectID Ramping
        {
            get
            {
                return _prop_Ramping.Value;
            }
            set
            {
                // Like the other setters, this writes only Ramping and leaves the other fifteen
                // values untouched.
                _prop_Ramping.Value = value;
            }
        }
    }
}
