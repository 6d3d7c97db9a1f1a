using VELNENEX.Core;
using Tools.General;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Interface for all measure devices.
    /// </summary>
    public interface IMeasureDevice
    {
        /// <summary>
        /// Ermittelt ob es sich um ein Reflektometer handelt oder nicht.
        /// </summary>
        /// <returns>true: Reflektometer</returns>
        bool IsReflexDevice();
        /// <summary>
        /// erhoeht den temporaer ermittelten Photometerkalibrierfaktor am Messgeraet zusaetzlich zu
        /// dem bereits durch den Photometerkalibrierauftrag durchgefuehrten
        /// </summary>
        /// <param name="factor">Faktor mit dem der temporaer ermittelte Photometerkalibrierfaktor multipliziert wird</param>
        /// <returns>true: alles ok; false: es ist ein Fehler aufgetreten</returns>
        bool _SaveFluxCalibrationFactor(float factor);
        /// <summary>
        /// Ermittelt die Anzahl Msec betr. die vom Geraet zur Messung zu wartende Zeit.
        /// Sollte auch die käufliche Zeit enthalten.
        /// </summary>
        /// <param name="totalMsecs">out Wartezeit gesamt</param>
        /// <param name="message">out Zwischentext oder null falls nur ein Text.</param>
        int MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message);

        /// <summary>
        /// Pairs by name with MsecsToWaitBeforeMeasurement, which reports its wait both as a return
        /// value and as totalMsecs. Having no parameters, it cannot select one head or range.
        /// </summary>
        void ResetWaitBeforeMeasurement();

        /// <summary>
        /// This reads the lux-Value
        /// </summary>
        /// <param name="labor">The lab</param>
        /// <returns>result with status</returns>
        Result _MeasureLux(ILaboratory labor);

        /// <summary>
        /// Directly reads new lumen-value
        /// </summary>
        /// <param name="labor">The lab</param>
        /// <returns>result with status</returns>
        Result _MeasureLumen(ILaboratory labor);
    }
}
