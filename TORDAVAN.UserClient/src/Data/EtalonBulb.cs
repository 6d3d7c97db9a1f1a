/*
 * Extends StandardBulb with a stored burning time, rated lifetime, expiry flag and number, and
 * counts burning time while the readings show the lamp is lit. Each stored value sits behind an
 * IValueProperty that is created on first read and keyed by a field GUID, with a plain typed
 * accessor over its Value. SetCurrentValues first passes the readings to the base class, then
 * decides on or off from voltage and current thresholds. When on, it starts a one-second
 * System.Threading.Timer whose callback adds one second to burningTime; when off, it disposes that
 * timer. IsExpired compares the accumulated burning time with lifeTime.
 */
using System;
using System.Threading;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using TimeSpan = System.TimeSpan;

namespace TORDAVAN.UserClient.Data
{
    public class EtalonBulb : StandardBulb
    {
        /// <summary>
        /// Этот член определяет класса объектов
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(EtalonBulb._ClassIDString);
        new public const string _ClassIDString = "7e4117e5-4711-c1a5-0051-000000000001";

        private IValueProperty<TimeSpan> _m_prop_burningTime;
        private IValueProperty<TimeSpan> _m_prop_lifeTime;
        private IValueProperty<bool> _m_prop_Expired;
        private IValueProperty<string> _m_prop_Number;

        /// <summary>
        /// Накопленное время горения 
        /// </summary>
        public static readonly Guid _fieldID_burningTime = new Guid("6fa1687c-6e4b-49dd-bedc-afd7d4ebd9e2");
        /// <summary>
        /// Накопленное время горения 
        /// </summary>
        public virtual IValueProperty<TimeSpan> _prop_burningTime
        {
            get
            {
                // Built on first read through _CreateProperty with this field's GUID; the setter
                // below replaces the property object outright and skips creation.
                if (_m_prop_burningTime == null)
                {
                    _CreateProperty(_fieldID_burningTime, ref _m_prop_burningTime);
                }

                return _m_prop_burningTime;
            }
            set { _m_prop_burningTime = value; }
        }
        public TimeSpan burningTime
        {
            get { return _prop_burningTime.Value; }
            set { _prop_burningTime.Value = value; }
        }

        /// <summary>
        /// Деррективное время горения
        /// </summary>
        public static readonly Guid _fieldID_lifeTime = new Guid("93903c5f-32a2-47f6-9f23-ea61def7382e");
        /// <summary>
        /// Деррективное время горения
        /// </summary>
        public virtual IValueProperty<TimeSpan> _prop_lifeTime
        {
            get
            {
                if (_m_prop_lifeTime == null)
                {
                    _CreateProperty(_fieldID_lifeTime, ref _m_prop_lifeTime);
                }

                return _m_prop_lifeTime;
            }
            set { _m_prop_lifeTime = value; }
        }
        public TimeSpan lifeTime
        {
            get { return _prop_lifeTime.Value; }
            set { _prop_lifeTime.Value = value; }
        }

        /// <summary>
        /// Признак достижения максимального накопленного времени горения
        /// </summary>
        public static readonly Guid _fieldID_Expired = new Guid("fd0fcdb1-9b5d-4257-87e2-3ffcf261309e");
        /// <summary>
        /// Признак достижения максимального накопленного времени горения
        /// </summary>
        public virtual IValueProperty<bool> _prop_Expired
        {
            get
            {
                if (_m_prop_Expired == null)
                {
                    _CreateProperty(_fieldID_Expired, ref _m_prop_Expired);
                }

                return _m_prop_Expired;
            }
            set { _m_prop_Expired = value; }
        }
        public bool Expired
        {
            get { return _prop_Expired.Value; }
            set { _prop_Expired.Value = value; }
        }

        /// <summary>
        /// Номер образцовой лампы
        /// </summary>
        public static readonly Guid _fieldID_Number = new Guid("2a88de0c-32f9-4d48-af27-8d8321f03948");
        /// <summary>
        /// Номер образцовой лампы
        /// </summary>
        public virtual IValueProperty<string> _prop_Number
        {
            get
            {
                if (_m_prop_Number == null)
                {
                    _CreateProperty(_fieldID_Number, ref _m_prop_Number);
                }

                return _m_prop_Number;
            }
            set { _m_prop_Number = value; }
        }
        public string Number
        {
            get { return _prop_Number.Value; }
            set { _prop_Number.Value = value; }
        }

        #region Constructors

        public EtalonBulb(IComplexProperty parent)
            : base(parent)
        {
            // A null ticker is the off state that SetCurrentValues tests. The one-second span is
            // both the timer period and the amount added per tick. Zero last readings let the
            // first lit reading be recorded.
            ticker = null;
            elapstick = new TimeSpan(0, 0, 0, 1);
            m_lastCurrent = 0f;
            m_lastVoltage = 0f;
        }

        #endregion Constructors

        private TimeSpan elapstick;
        /// <summary>
        /// Timer to increase burningTime while lamp is turned on
        /// </summary>
        private Timer ticker;
        private float m_lastCurrent;
        private float m_lastVoltage;

        #region IStandardBulb Members

        public override void SetCurrentValues(float current, float voltage, float power = 0, float powerfactor = 0, float frequency = 0)
        {
            base.SetCurrentValues(current, voltage, power, powerfactor, frequency);
            // The lamp counts as lit only when current is above 0.0001 and voltage is above 0.01,
            // or above half of NomVoltage when NomVoltage exceeds 0.01; for example, NomVoltage
            // 220 gives a voltage threshold of 110.
            const float _MIN_VALUBLE_CURRENT = 0.0001f;
            float _MIN_VALUBLE_VOLTAGE = 0.01f;

            if (_MIN_VALUBLE_VOLTAGE < NomVoltage)
            {
                _MIN_VALUBLE_VOLTAGE = NomVoltage / 2;
            }
            System.Console.WriteLine("EtalonBulb {0} : {1}/{2} <?< {3}/{4}", Name, _MIN_VALUBLE_CURRENT.ToString(), current.ToString(), _MIN_VALUBLE_VOLTAGE.ToString(), voltage.ToString());


            if (_MIN_VALUBLE_VOLTAGE < voltage && _MIN_VALUBLE_CURRENT < current)
            {
                System.Console.WriteLine("EtalonBulb On ...");
                // A timer is created only if none is running, so repeated lit readings share one
                // timer and the count carries on across calls.
                if (ticker == null)
                {
                    ticker = new Timer(new TimerCallback(ticker_Elapsed), this, elapstick, elapstick);
                }
                // Readings are recorded only when both voltage and current exceed the highest
                // values recorded in this lit period: after 1.0 A at 220 V, a reading of 0.9 A at
                // 230 V is ignored because the current did not rise.
                if (m_lastVoltage < voltage && m_lastCurrent < current)
                {
                    this.lastCurrent = current;
                    this.lastVoltage = voltage;
                    this.lastPower = power;
                    System.Console.WriteLine("last current = {0}", this.lastCurrent.ToString());
                    System.Console.WriteLine("last voltage = {0}", this.lastVoltage.ToString());
                    m_lastCurrent = current;
                    m_lastVoltage = voltage;
                }
            }
            else
            {
                // Going dark resets the recorded peaks to zero, so the next lit period records
                // afresh, and disposes the timer so burning time stops growing.
                System.Console.WriteLine("EtalonBulb Off ...");
                m_lastCurrent = 0f;
                m_lastVoltage = 0f;
                if (ticker != null)
                {
                    ticker.Dispose();
                    ticker = null;
                }
            }
        }

        #endregion

        public bool IsExpired()
        {
            // Zero accumulated time never counts as expired, even when lifeTime is zero; with a
            // lifeTime of 100 hours, a burning time of 100 hours or more returns true.
            return burningTime > TimeSpan.Zero && burningTime >= lifeTime;
        }

        /// <summary>
        /// Событие таймера, инкриментирует значение накопленного времини горения в лампе
        /// </summary>
        /// <param name="state"></param>
        private void ticker_Elapsed(object state)
        {
            // System.Threading.Timer runs this callback on a thread-pool thread; the increment is
            // handed to _Application.BeginInvoke rather than written to burningTime there.
            _Application.BeginInvoke(new Action(() =>
            {
                this.burningTime += elapstick;
            }));
        }
    }
}
