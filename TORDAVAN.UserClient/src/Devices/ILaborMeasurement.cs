using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Schnittstelle am Labor für alle Messungen
    /// </summary>
    public interface ILaborMeasurement : ILaboratory
    {
        // parameters
        // main tabs
        float ColorUncertainty { get; }

        /// <summary>
        /// No setter here; range IDs are passed in through _Ranging and _SetMeasureDevice instead.
        /// </summary>
        ObjectID LastRangeID { get; }
        #region Properties

        /// <summary>start channel for scan measurements or default value.</summary>
        IValueProperty<VELNENEX.Core.ObjectID> _prop_StartChannel { get; set; }
        /// <summary>start channel for scan measurements or default value.</summary>
        VELNENEX.Core.ObjectID StartChannel { get; set; }

        /// <summary>
        /// verwendetes Messgerät
        /// </summary>
        IValueProperty<VELNENEX.Core.ObjectID> _prop_MeasureDevice { get; set; }
        /// <summary>
        /// verwendetes Messgerät
        /// </summary>
        VELNENEX.Core.ObjectID MeasureDevice { get; set; }

        /// <summary>Logisches Gerät, das logische Anschlusspunkt usw liefert.</summary>
        IValueProperty<VELNENEX.Core.ObjectID> _prop_LogicalDevice { get; set; }
        /// <summary>Logisches Gerät, das logische Anschlusspunkt usw liefert.</summary>
        VELNENEX.Core.ObjectID LogicalDevice { get; set; }

        /// <summary>
        /// Photometer, das aktuell im Labor für die Messung am Laborplatz verwendet wird.
        /// </summary>
        IMeasureDevice ActiveMeasureDevice { get; }
        #endregion

        /// <summary>
        /// Stellt die Blinkerparameter temporär für die nächste Messung ein. Gespeicherte Parameter im Gerät bleiben unverändert.
        /// </summary>
        /// <param name="periodTime">Zeitdauer gesamt aus on und off</param>
        /// <param name="periodCount">Anzahl der Perioden (hoch momentan auf 1 gesetzt, sodass on und off ausgeführt wird)</param>
        /// <param name="sampleTime">Zeitdauer in der gemessen wird am Ende von on</param>
        void _SetBlinkParameter(float periodTime = 0.0f, int periodCount = 0, float sampleTime = 0.0f);

        /// <summary>
        /// Ermittelt zur Unit des Laborplatzes und einer Kopfnummer das eingestellte logische Messgerät.
        /// </summary>
        /// <param name="headNr">Nummer des Messkopfes oder auch defice Port.</param>
        /// <param name="deviceUnit">Hardwaregerät am Messplatz. Die Unit dieses Gerätes wird ausgewertet.</param>
        /// <returns>
        ///     ObjectID.Null wenn headNr ungültig ist oder eine Unit nicht ermittelt werden konnte.
        ///     ObjectID.Null wenn in der Unit des Laborplatzes kein Messgerät für die headNr gefunden wird.
        ///     ObjectID des CKMeasureDeviceSettings wenn auf der Unit des Laborplatzes ein gültiges Messgerät eingestellt ist.
        /// </returns>
        VELNENEX.Core.ObjectID _GetLimesMeasureDevice(int headNr, VELNENEX.Core.ObjectID deviceUnit);

        /// <summary>
        /// Setzt das als Parameter übergebene Messgerät für die nächste Messung als Messgerät ein.
        /// </summary>
        /// <param name="deviceSettings">ID des zu verwendente Messgerätes (CKMeasureDeviceSettings).</param>
        VELNENEX.Core.ObjectID _SetMeasureDeviceParameter(VELNENEX.Core.ObjectID deviceSettings);

        /// <summary>
        /// Works on range ObjectIDs, while GetMeasureDeviceRanges below reports ranges as int
        /// indices; the two forms are not interchangeable.
        /// </summary>
        VELNENEX.Core.ObjectID _Ranging(VELNENEX.Core.ObjectID rangeID);

        /// <summary>
        /// The out values are assigned even when false is returned, as C# requires, so check the
        /// result first. currentrange has the same int type that GetMeasureDeviceMaxValue(int)
        /// takes.
        /// </summary>
        bool GetMeasureDeviceRanges(out int currentrange, out int minrange, out int maxrange);

        /// <summary>
        /// Returns the maximum value of the currently set measuring range
        /// </summary>
        double GetMeasureDeviceMaxValue();

        /// <summary>
        /// Returns the maximum value of the specified measuring range
        /// </summary>
        double GetMeasureDeviceMaxValue(int range);

        /// <summary>
        /// Dispatcht in Messtabs.
        /// </summary>
        void _UpdateTime(int done, int total);

        /// <summary>
        /// commandname defaults to null, so a parameterless call is allowed and implementations
        /// have to accept null.
        /// </summary>
        bool _SwitchTestController(string commandname = null);

    }
}
