using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    ///     Klasse bildet das GONIOMETER MIT Farbmessköpfen und RETROMETER ab.
    /// </summary>
    public class GOH : Goniometer
    {
        /// <summary>
        ///     ColometerUnit für das Messgerät
        /// </summary>
        protected ColormeterUnit m_ColormeterSlow;

        /// <summary>
        /// Second colour meter, a C3300 read through _GetColorFast. The slow one is a C1210.
        /// </summary>
        protected ColormeterUnit m_ColormeterFast;

        /// <summary>
        ///     RetrometerUnit für das Messgerät
        /// </summary>
        protected RetrometerUnit m_RetrometerUnit;

        /// <summary>
        ///     PowerUnit für das Messgerät
        /// </summary>
        private readonly List<PowerUnit> m_PowerUnit;

        /// <summary>
        ///     Gets or sets the colometer unit.
        /// </summary>
        /// <value>The colometer.</value>
        public ColormeterUnit ColometerSlow
        {
            get => m_ColormeterSlow;
            set => m_ColormeterSlow = value;
        }

        public ColormeterUnit ColometerFast
        {
            get => m_ColormeterFast;
            set => m_ColormeterFast = value;
        }

        /// <summary>
        ///     Gets or sets the retrometer unit.
        /// </summary>
        /// <value>The retrometer unit.</value>
        public RetrometerUnit RetrometerUnit
        {
            get => m_RetrometerUnit;
            set => m_RetrometerUnit = value;
        }

        /// <summary>
        ///     Konstruktor
        /// </summary>
        /// <param name="positionsPerSecond">Anzahl der angefahrenen Positionen pro Sekunde (Geschwindigkeit)</param>
        protected GOH(int positionsPerSecond)
            : base(positionsPerSecond)
        {
            m_DeviceOK = false;
            m_PowerUnit = new List<PowerUnit>();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="inqueue">Queue (aus dem gelesen wird) für Informationen des Messgerät</param>
        ///<param name="outqueue">Queue (in den geschrieben wird) für Informationen des Messgerät</param>
        /// <param name="configuration">Konfigurationsdaten des LuDW</param>
        /// <param name="positionsPerSecond">Anzahl der angefahrenen Positionen pro Sekunde (Geschwindigkeit)</param>
        public GOH(Queue inqueue, Queue outqueue, Configuration configuration, int positionsPerSecond)
            : this(positionsPerSecond)
        {
            var settingAsString = "";
            short setting;

            // All GPIB devices share this one controller built on the in/out queues.
            IController controller = new QIOController(inqueue, outqueue);

            //-----------Photometer init

            settingAsString = configuration.GetSetting("photometer", "address", "16");
            // An address that is missing or unparsable falls back to the default shown in the
            // GetSetting call.
            if (!short.TryParse(settingAsString, out setting))
                setting = 16;

            IOAdapter adapter = new GPIBAdapter(controller, setting, 0, 13, 1);
            // The photometer is created only if its adapter opens, so m_PhotometerUnit can stay
            // null. The callers below check for that.
            if (adapter._Open())
                m_PhotometerUnit = new PhotometerUnit_G2(adapter, PhotometerUnit_G2.AngleSensorType.PM360);

            //------------controlunit-init

            settingAsString = configuration.GetSetting("controlunit", "address", "17");
            if (!short.TryParse(settingAsString, out setting))
                setting = 17;

            var adapter1 = new GPIBAdapter(controller, setting, 0, 13, 0);
            if (adapter1._Open())
            {
                // Six default horizontal and vertical steps, overridable as hdiff1..6 and
                // vdiff1..6. A failed parse sets the entry to 0, not to the default.
                float[] hDistances = {0.04f, 0.08f, 0.15f, 0.3f, 0.6f, 1.2f};
                float[] vDistances = {0.04f, 0.08f, 0.15f, 0.3f, 0.6f, 1.2f};
                for (var d = 0; d < hDistances.Length; d++)
                {
                    settingAsString = configuration.GetSetting("controlunit", $"hdiff{d + 1}", hDistances[d].ToString(Util.nfi_us));
                    float.TryParse(settingAsString, NumberStyles.Float, Util.nfi_us, out hDistances[d]);
                    settingAsString = configuration.GetSetting("controlunit", $"vdiff{d + 1}", vDistances[d].ToString(Util.nfi_us));
                    float.TryParse(settingAsString, NumberStyles.Float, Util.nfi_us, out vDistances[d]);
                }

                // The control unit also gets the photometer, which may be null. Axis limits are
                // ±190 horizontal and ±100 vertical.
                m_ControlUnit = new ControlUnit_G2(adapter1, m_PhotometerUnit, hDistances, -190.0f, 190.0f,
                    vDistances, -100.0f, 100.0f);
            }
            //-------------- Colometer init

            settingAsString = configuration.GetSetting("colorslow", "address", "20");
            if (!short.TryParse(settingAsString, out setting))
                setting = 20;

            // Unlike the photometer, the colour meters and the retrometer are created even if
            // opening fails, so the _Get methods never hit null. Whether they work depends on the
            // device.
            ColometerSlow = new ColormeterC1210(new GPIBAdapter(controller, setting, 0, 13, 1));
            ColometerSlow._Open();

            settingAsString = configuration.GetSetting("colorfast", "address", "21");
            if (!short.TryParse(settingAsString, out setting))
                setting = 21;

            ColometerFast = new ColormeterC3300(new GPIBAdapter(controller, setting, 0, 13, 1));
            ColometerFast._Open();
            //-------------Retrometer init
            settingAsString = configuration.GetSetting("retro1000", "address", "18");
            if (!short.TryParse(settingAsString, out setting))
                setting = 18;
            
            m_RetrometerUnit = new RetrometerUnit_R1000(
                new GPIBAdapter(controller, setting, 0, 13, 1));
             m_RetrometerUnit._Open();
            //---------- Powerunits init

            settingAsString = configuration.GetSetting("power_1", "address", "8");
            if (!short.TryParse(settingAsString, out setting))
                setting = 8;

            // Only power supplies that open are added, so numbering (unit 1, 2) shifts if the
            // first one fails.
            AddPowersupply(new PowerUnit_FUG(new GPIBAdapter(controller, setting, 0, 13, 1)));


            settingAsString = configuration.GetSetting("power_2", "address", "9");
            if (!short.TryParse(settingAsString, out setting))
                setting = 9;

            AddPowersupply(new PowerUnit_FUG(new GPIBAdapter(controller, setting, 0, 13, 1)));
        }

        /// <summary>
        ///     fügt eine Powerunit geöffente hinzu
        /// </summary>
        public bool AddPowersupply(PowerUnit powerunit)
        {
            var ok = false;

            if (powerunit != null && powerunit._Open())
            {
                m_PowerUnit.Add(powerunit);
                ok = true;
            }

            return ok;
        }

        /// <summary>
        ///     Gibt die aktuelle XYM Position und des Messkopfes
        /// </summary>
        /// <returns>XYM</returns>
        public Result _GetXYM()
        {
            // m_ControlUnit is null when the control unit adapter did not open; then no result.
            return m_ControlUnit?._ReadXYM();
        }
        
        /// <summary>
        ///     Gibt die grenzen für Scan zurück
        /// </summary>
        /// <param name="xlow">unten</param>
        /// <param name="ylow">unten</param>
        /// <param name="xupp">obere</param>
        /// <param name="yupp">obere</param>
        /// <param name="xstep">step size</param>
        /// <param name="ystep">step size</param>
        /// <param name="istimescan">Zeitscan</param>
        /// <returns>true = etwas ausgefüllt</returns>
        public bool GetScanBounds(out float xlow, out float ylow, out float xupp, out float yupp, out float xstep, out float ystep, out bool istimescan)
        {
            xlow = ylow = xupp = yupp = xstep = ystep = 0;
            istimescan = false;
            return m_ControlUnit != null && m_ControlUnit._GetScanBounds(out xlow, out ylow, out xupp, out yupp, out xstep, out ystep, out istimescan);
        }

        /// <summary>
        ///     Gibt den aktuellen Farbmesskopf resultat
        /// </summary>
        /// <returns>ColorResult</returns>
        public Result _GetColorSlow()
        {
            return m_ColormeterSlow._GetResult();
        }

        public Result _GetColorFast()
        {
            return m_ColormeterFast._GetResult();
        }

        /// <summary>
        ///     Gibt den aktuellen Retrometer resultat
        /// </summary>
        /// <returns>RetrometerResult</returns>
        public Result _GetRetro()
        {
            return m_RetrometerUnit._GetResult();
        }


        /// <summary>
        ///     liest den Strom in Ampere
        /// </summary>
        /// <param name="unit">Nummer der Powerunit (1-5)</param>
        /// <returns>Strom in Ampere</returns>
        public float _ReadI(int unit)
        {
            float i = 0;

            var j = unit - 1;

            // Units are numbered from 1. An out-of-range number returns 0 and does not throw.
            if (0 <= j && j < m_PowerUnit.Count)
                i = m_PowerUnit[j]._ReadI();

            return i;
        }

        /// <summary>
        ///     liest die Spannung in Volt
        /// </summary>
        /// <param name="unit">Nummer der Powerunit (1-5)</param>
        /// <returns>Spannung in Volt</returns>
        public float _ReadU(int unit)
        {
            float u = 0;

            var j = unit - 1;

            if (0 <= j && j < m_PowerUnit.Count)
                u = m_PowerUnit[j]._ReadU();

            return u;
        }

        /// <summary>
        ///     schreibt den Strom in Ampere
        /// </summary>
        /// <param name="unit">Nummer der Powerunit (1-5)</param>
        /// <param name="amps">Strom in Ampere</param>
        public void _WriteI(int unit, float amps)
        {
            var j = unit - 1;

            // An out-of-range unit number is ignored without notice.
            if (0 <= j && j < m_PowerUnit.Count) m_PowerUnit[j]._WriteI(amps);
        }

        /// <summary>
        ///     schreibt die Spannung in Volt
        /// </summary>
        /// <param name="unit"> Nummer der Powerunit (1-5)</param>
        /// <param name="volt">Spannung in Volt</param>
        public void _WriteU(int unit, float volt)
        {
            var j = unit - 1;

            if (0 <= j && j < m_PowerUnit.Count) m_PowerUnit[j]._WriteU(volt);
        }

        /// <summary>
        ///     schaltet die Powerunit aus oder ein
        /// </summary>
        /// <param name="unit">Nummer der Powerunit (1-5)</param>
        /// <param name="OffOn">[false/true] = off/on</param>
        public void _SwitchON(int unit, bool OffOn)
        {
            var j = unit - 1;

            if (0 <= j && j < m_PowerUnit.Count) m_PowerUnit[j]._SwitchON(OffOn);
        }

        /// <summary>
        /// evtl. Umrechnung von Umgebungsdaten
        /// </summary>
        /// <param name="testdistance">Messfeldlänge [Millimeter]</param>
        /// <param name="calibrationdistance">Messfeldabstand Kalibrierung [Millimeter]</param>
        /// <param name="screendistance">Messfeldabstand Bildschirm [Millimeter]</param>
        public void _SetDeviceDistances(float testdistance, float calibrationdistance, float screendistance)
        {
            if (m_PhotometerUnit == null)
                return;

            m_PhotometerUnit._SetDistance(testdistance, calibrationdistance, screendistance, m_PhotometerUnit.CalibrationFactor);
        }

        /// <summary>
        ///     Setzt die Kalibrierungsdaten für den Photometermesskopf
        /// </summary>
        /// <param name="head">Nummer des Messkoppfes (1 - >5)</param>
        /// <param name="unit">Messeinheit</param>
        /// <param name="speed">Messgeschwindigkeit (0 - 101)</param>
        /// <param name="maxmantisse">max. Mantisse (2 - 9.9999)</param>
        /// <param name="minexponent">min. Exponent (-12 - )</param>
        /// <param name="maxexponent">max. Exponent (- 6)</param>
        /// <param name="waitAfterRangeChange">Zeit nach Bereichsänderung [in Scannereinheiten]</param>
        /// <param name="waitAfterLowestRangeChange">Zeit nach kleinste Bereichsänderung [in Scannereinheiten]</param>
        public void _SetPhotometerCali(int head, ResultUnit unit, int speed, float maxmantisse, int minexponent,
            int maxexponent, int waitAfterRangeChange, int waitAfterLowestRangeChange)
        {
            if (m_PhotometerUnit == null)
                return;

            m_PhotometerUnit._SetCali(head, unit, speed, maxmantisse, minexponent, maxexponent, waitAfterRangeChange, waitAfterLowestRangeChange,
                0);
            // The pause lets the device take the new setting before the position display is
            // refreshed.
            Thread.Sleep(500);
            _m_ShowPosition(null, null);
        }


        /// <summary>
        /// Setzt den Bereich des Photometermesskopfes
        /// </summary>
        /// <param name="range">Nummer des Bereiches (1 -> .01cd, 2 -> .1cd, 3 -> 1cd, 4 -> 10cd, 5 -> 100cd, 6 -> 1kcd, 7 -> 10kcd)</param>
        public void _SetPhotometerRange(int range)
        {
            if (m_PhotometerUnit == null)
                return;

            m_PhotometerUnit._SetRange(range);
            Thread.Sleep(500);
            _m_ShowPosition(null, null);
        }

        /// <summary>
        /// Setzt die Kalibrierungsdaten für den Retrometer
        /// </summary>
        /// <param name="head">Nummer des Messkopfes (1 - >5)</param> 
        /// <param name="unit">Messeinheit</param>
        /// <param name="speed">Messgeschwindigkeit (0 - 101)</param>
        /// <param name="maxmantisse">max. Mantisse (2 - 9.9999)</param>
        /// <param name="minexponent">min. Exponent (-12 - )</param>
        /// <param name="maxexponent">max. Exponent (- 6)</param>
        /// <param name="waitAfterRangeChange">Zeit nach Bereichsänderung [in Scannereinheiten]</param>
        /// <param name="waitAfterLowestRangeChange">Zeit nach kleinste Bereichsänderung [in Scannereinheiten]</param>
        public void _SetRetrometerCali(int head, ResultUnit unit, int speed, float maxmantisse, int minexponent, int maxexponent, int waitAfterRangeChange, int waitAfterLowestRangeChange)
        {
            if (m_RetrometerUnit == null)
                return;
            
            m_RetrometerUnit._SetCali(head, unit, speed, maxmantisse, minexponent, maxexponent, waitAfterRangeChange, waitAfterLowestRangeChange, 0);
        }

        /// <summary>
        /// Setzt den Bereich des Retrometer
        /// </summary>
        /// <param name="range">Nummer des Bereiches (1 -> .1cd, 2 -> 1cd, 3 -> 10cd, 4 -> 100cd, 5 -> 1kcd )</param>
        public void _SetRetrometerRange(int range)
        {
            if (m_RetrometerUnit == null)
                return;

            m_RetrometerUnit._SetRange(range);
        }
    }
}
