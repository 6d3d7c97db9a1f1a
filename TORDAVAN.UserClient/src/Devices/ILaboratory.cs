using VELNENEX.Core;
using System;
using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using Tools.General;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Schnittstelle im Labor
    /// </summary>
    public interface ILaboratory
    {
        /// <summary>returns the physical device associated with the logical device id</summary>
        /// <param name="logicalDeviceID">logical device id of electronic device</param>
        /// <returns>physical device</returns>
        TResult _PhysicalDevice<TResult>(VELNENEX.Core.ObjectID logicalDeviceID)
            where TResult : VELNENEX.Core.Object;

        #region Properties

        /// <summary>
        /// Ausprägung des Labors (Reflektometer/ Schreibtisch- oder Goniometer)
        /// </summary>
        IValueProperty<VELNENEX.Core.ObjectID> _prop_Communication { get; set; }

        /// <summary>
        /// Ausprägung des Labors (Reflektometer/ Schreibtisch- oder Goniometer)
        /// </summary>
        VELNENEX.Core.ObjectID Communication { get; set; }

        /// <summary>
        /// Ort, an dem dieses Labor aufgestellt ist (VELNENEX-Ordner).
        /// </summary>
        VELNENEX.Core.ObjectID Location { get; }

        /// <summary>
        /// Name des Labors
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Informationstext über das Labor.
        /// </summary>
        string Info { get; }

        /// <summary>
        /// Seriennummer des Labors
        /// </summary>
        string SerialNumber { get; }
        #endregion

        void _UpdateCommand(VELNENEX.Core.ObjectID nextCommand);
        /// <summary>
        /// Returns an ObjectID rather than nothing, so the caller receives an ID back for the state
        /// it passed.
        /// </summary>
        VELNENEX.Core.ObjectID _SetCompletionState(VELNENEX.Core.ObjectID state);

        /// <summary>
        /// _AbortCommand returns a bool the caller can check; _SetAbort below returns nothing, so
        /// it gives no feedback.
        /// </summary>
        bool _AbortCommand();

        void _SetAbort();

        /// <summary>
        /// No arguments and no return value, so the length of the wait cannot be chosen or read
        /// back through this call.
        /// </summary>
        void _WaitBeforeCommand();

        /// <summary>
        /// alle Kommandos ausführen
        /// </summary>
        /// <param name="CommandClassID">ID der allgemeinen Kommandoklasse
        /// Kommando.ClassID=CKPreProcessing , dann Start, Warte, Messung, Auswertung ausführen
        /// Kommando.clsssID=CKPostProcessing , dann nur Voreinstellungen ausführen
        /// Kommando.clsssID=CKFinalProcessing , dann nur Voreinstellungen ausführen
        /// </param>
        /// <param name="processingPhase">Verarbeitungsphase "entweder preprocessing" oder "processing" oder "postprocessing" oder "finalprocessing"</param>
        void _ExecutePrePostFinalProcessing(VELNENEX.Core.ObjectID CommandClassID, string processingPhase);

        void _Print();

        /// <summary>
        /// Darstellung einer Meldung mit der Möglichkeit einer Abbruchfunktion
        /// </summary>
        /// <param name="messageID">ObjectID des Dialogkommandos Meldung</param>
        bool _MessageDialog(VELNENEX.Core.ObjectID messageID);

        /// <summary>
        /// Darstellung einer Meldung mit der Möglichkeit einer Abbruchfunktion und Fortschrittsanzeige
        /// </summary>
        /// <param name="messageID">ObjectID des Dialogkommandos Warten und Meldung</param>
        bool _MessageWaitDialog(VELNENEX.Core.ObjectID messageID, int totalMsecs, int doneMsecs, string message);

        /// <summary>
        /// Ausgabe der vorhandenen Geraeteinformationen
        /// A) GXYSteuerrechner.Repository.OnErrorDevice()
        /// B) PRLaborsynopse.Info
        /// </summary>
        bool _CheckHardware();

        /// <summary>
        /// Like _CheckHardware and _CheckStatus, this reports its outcome only as a bool.
        /// </summary>
        bool _CheckMovingTable();

        bool _CheckStatus();

        /// <summary>Zeigt im Status am Labor die übergebene Meldung an.</summary>
        bool _HCGLSystemMessage(string message, bool logAck = false);

        void _HCGLCancel();

        void _HCGLRemote();

        /// <summary>
        /// The whole mask is passed as one int, so every call sets all bits together.
        /// </summary>
        bool _SetDebugMask(int debugMask);

        /// <summary>
        /// No setter here; _SetScope and _ClearScope are the members named for changing the scope.
        /// </summary>
        TORDAVAN.General.Scope Scope { get; }

        /// <summary>
        /// geometry defaults to Scope.GeometryType.Cart, so a call with only unit and distance gets
        /// the Cart geometry.
        /// </summary>
        Scope _SetScope(TORDAVAN.General.Result.ResultUnit unit, float distance, Scope.GeometryType geometry = Scope.GeometryType.Cart);

        void _ClearScope();

        void _ResetMeasureDevice();

        /// <param name="measuredeviceID">zu verwendendes Messgerät CKMeasureDeviceSettings</param>
        /// <param name="rangeID">der zu verwendende Messbereichsparameter CKMeasureDeviceRange</param>
        /// <returns>true=gültige Kombination aus meaureDevice und Messbereich</returns>
        bool _SetMeasureDevice(VELNENEX.Core.ObjectID measuredeviceID, VELNENEX.Core.ObjectID rangeID);

        /// <summary>
        /// Durchführung einer wartbasierten Messung am Messgerät.
        /// </summary>
        /// <param name="waitmeasuredelay">true: warte bis vom Gerät für die Messung notwendige Zeitspanne verstichen ist.</param>
        /// <param name="allowblinking">Messung mit Blinker erlauben</param>
        /// <param name="measureParameter">Additional parameter</param>
        /// <returns>Messergebnis.</returns>
        Tools.General.Result _Measure(bool waitmeasuredelay, bool allowblinking = true, MeasureParameter measureParameter = null);

        /// <summary>
        /// Logical device id of electronic device (still used anywhere?)
        /// </summary>
        VELNENEX.Core.ObjectID LogicalDeviceID { get; }

        /// <summary>
        /// Translates a cartesian point to the position in the lab's viewport scope.
        /// </summary>
        ResultPoint TranslateIntoScope(ResultPoint input);

        /// <summary>
        /// Overloads are picked by the argument's static type at compile time, not by its runtime
        /// type.
        /// </summary>
        ResultPointReaim TranslateIntoScope(ResultPointReaim input);

        // power supply and Blinker
        bool _SetPower(VELNENEX.Core.ObjectID setPowerCommand);
        /// <summary>
        /// Eleven parameters, many sharing the types ObjectID or float, so keep the order bulb,
        /// working point, connector, MuxBits, ramping, control, current, voltage, supply mode at
        /// call sites. frequency and dutycycle default to 0, so callers can leave them out.
        /// </summary>
        bool _SetPower(ObjectID bulbID, ObjectID workingpointID, ObjectID connectorID, int MuxBits, ObjectID rampingID, ObjectID controlID, float current, float voltage, ObjectID supplymodeID, float frequency = 0, float dutycycle = 0);
        /// <summary>
        /// _SetPowerON takes no argument while _SetPowerOFF needs a connectorID, so the two calls
        /// are not symmetric.
        /// </summary>
        bool _SetPowerON();
        bool _SetPowerOFF(ObjectID connectorID);
        /// <summary>
        /// switches a prewarm and a pulse voltage 
        /// </summary>
        /// <param name="voltage">prewarmVoltage</param>
        /// <param name="pulsVoltage">pulsVoltage</param>
        /// <param name="periodSeconds">prewarmVoltage time</param>
        /// <param name="dutyCyclePercent">1-99, 0 disables, 100 is continuous</param>
        /// <param name="count">number of pulses: 0 or 1 = switch once, pulse generation is only relevant for dutyCyclePercent != 0 or 100</param>
        /// <param name="measuredVoltage">returns the last measured voltage</param>
        /// <param name="measuredPulseVoltage">returns the last measured pulse voltage</param>
        bool _SetVoltagePulse(float voltage, float pulsVoltage, float periodSeconds, float dutyCyclePercent, int count, out float measuredVoltage, out float measuredPulseVoltage);
        bool _TogglePower();
        /// <summary>
        /// Both times are in milliseconds and OFF comes first: _StartBlinker(300, 700) means 300 ms
        /// off and 700 ms on, a 1000 ms cycle. Swapping them still compiles.
        /// </summary>
        bool _StartBlinker(int msecsOFF, int msecsON);
        bool _StopBlinker();
        void _UpdateBulbLastValues();

        /// <summary>
        /// Returns the current accuracy depending on the bulb and the device settings
        /// </summary>
        /// <param name="controlVoltage">true to compute power with undercovered voltage accuracy</param>
        float _GetPowerAccuracy(bool controlVoltage);

        /// <summary>
        /// Reads current,voltage and power of the current power supply, or sets them to 0.
        /// </summary>
        /// <param name="current">current in amperes</param>
        /// <param name="voltage">voltage in volts</param>
        /// <param name="power">power in watts=1kW</param>
        /// <returns>false if no power supply is open</returns>
        bool _GetActualPower(out float current, out float voltage, out float power);

        /// <summary>
        /// Controling of 4 Bit Relais (array must have exactly four elements: true = ON, false = OFF).
        /// </summary>
        void _SetRelays(bool[] relays);

        /// <summary>
        /// Controling of 1 Bit Relais
        /// </summary>
        /// <param name="irelay">Number of Bit (from left 1 to right 4)</param>
        /// <param name="relayvalue">equals ON (true) =1 , equals OFF (false) = 0</param>
        void _SetRelay(int irelay, bool relayvalue);
        /// <summary>
        /// toggles  1 Bit Relais
        /// </summary>
        /// <param name="irelay">Number of Bit (from left 1 to right 4)</param>
        void _ToggleRelay(int irelay);
        /// <summary>
        /// sets PWM on Pin 3,5,6,7 de-activate PWM if frequency = 0
        /// </summary>
        /// <param name="switches">boolean array of PWM_U3, PWM_U5, PWM_U6a, PWM_U6b</param>
        /// <param name="frequeny">PWM frequency, assumed to be the same for all output pins</param>
        /// <param name="dutycycle">PWM duty cycle for output pins</param>
        /// <param name="groundswitch">if set true, the switches will open instead of close when pwm output is on</param>
        void _SetPWM(bool[] switches, float frequeny, float dutycycle, bool groundswitch);
        /// <summary>
        /// sets PWM on a single pin or switch, only possible if SetPWM for all pins has been called before
        /// </summary>
        /// <param name="iswitch">must be 0,1,2,3, defining pin PWM_U3, PWM_U5, PWM_U6a, PWM_U6b</param>
        /// <param name="frequeny">governs PWM, frequency=0 de-activates PWM</param>
        /// <param name="dutycycle">governs PWM, low=0 high=90</param>
        /// <param name="groundswitch">if set true, the switches will open instead of close when pwm output is on</param>
        void _SetPWM(int iswitch, float frequeny, float dutycycle, bool groundswitch);
        /// <summary>open hardware device connection to external (logical) device</summary>
        /// <param name="logicalDeviceID">logical Device ID to be connected</param>
        /// <returns>returns external ID or -1</returns>
        int _OpenExternalDevice(VELNENEX.Core.ObjectID logicalDeviceID);
        /// <summary>send data to external (logical) device</summary>
        /// <param name="externalID">connected hardware device id</param>
        /// <param name="buffer">data to be sent</param>
        /// <param name="length">length of data</param>
        /// <returns>returns 0 in case of no error or -1 in case of error</returns>
        int _SendExternalDevice(int externalID, byte[] buffer, int length);
        /// <summary>receive data from external (logical) device</summary>
        /// <param name="externalID">connected hardware device id</param>
        /// <param name="buffer">data to be read</param>
        /// <param name="timeout_msecs">timeout</param>
        /// <returns>returns length of received buffer</returns>
        int _ReadExternelDevice(int externalID, out byte[] buffer, int timeout_msecs);
        /// <summary>close connection to external (logical) device</summary>
        /// <param name="externalID">connected hardware device id</param>
        void _CloseExternalDevice(int externalID);

        /// <summary>
        /// Takes the command to be checked; the returned context's Validate methods all return
        /// void, so results cannot come back as return values.
        /// </summary>
        ILaboratoryValidationContext GetValidationContext(Command command);
    }
}
