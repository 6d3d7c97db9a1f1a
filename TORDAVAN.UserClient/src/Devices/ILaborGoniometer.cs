using System;
using TORDAVAN.General;
using VELNENEX.Core;
using Tools.General;
using TORDAVAN.UserClient.Data.Blocks;
using Result = Tools.General.Result;

namespace TORDAVAN.UserClient.Devices
{
    /// <summary>
    /// Interface for all goniometer devices.
    /// </summary>
    public interface ILaborGoniometer : ILaborMeasurement
    {
        /// <summary>
        /// The Tuple holds the scan as Item1 and the grid as Item2; handlers must not swap them.
        /// </summary>
        event EventHandler<Tuple<ScanData, GridData>> OnNewAreaScan;

        #region Reaim Parameter

        /// <summary>
        /// Radius to reaim around a point
        /// </summary>
        float ReaimRadius { get; set; }
        /// <summary>
        /// First reaim position (absolut)
        /// </summary>
        float ReaimStart { get; set; }
        /// <summary>
        /// Reaiming position stepwidth
        /// </summary>
        float ReaimStep { get; set; }
        /// <summary>
        /// Drive a half circle to always come to the same side of the measurement position
        /// </summary>
        bool ReaimRotation { get; set; }
        /// <summary>
        /// Number of scans while reaiming, starting with position equal to ReaimStart after first scan
        /// </summary>
        int ReaimCount { get; set; }
        /// <summary>
        /// Take measurement at first scan?
        /// </summary>
        bool ReaimTakeFirst { get; set; }

        #endregion

        bool IsLaboratoryType(string labType);

        String DefaultLaboratoryType { get; }

        ObjectID relativePosition { get; set; }               // type of moving table (ObjectIDs in LampStore oder LampStore2)
        ObjectID relativeZero { get; set; }                   // current position
        ObjectID relativeHardware { get; set; }               // position in hardware relative to limits
        float offsetCH { get; set; }                          // current relative offset horizontal
        float offsetGV { get; set; }                          // current relative offset vertical
        ObjectID absolutePosition { get; set; }               // current position
        ObjectID StartTable { get; set; }                     // current table for moving table system
        ObjectID ActualTable { get; set; }                       // table to record path
        ObjectID SpeedMap { get; set; }                       // speed table to use during scan at firs time_t
        /// <summary>
        /// verwendeter Vermessungstyp (Rotation oder Scan).
        /// </summary>
        ObjectID GoniometerType { get; }

        /// <summary>
        /// Without an argument no axis is chosen; the overload below takes vertical, true for the
        /// vertical axis and false for the horizontal one.
        /// </summary>
        float MinStepSize();

        float MinStepSize(bool vertical);

        void _Reset();
        /// <summary>
        /// Four floats: x and y shift for the high range, then x and y for the low range. All share
        /// one type, so a swapped argument still compiles.
        /// </summary>
        void _SetScanLRShift(float xshiftHighRange, float yshiftHighRange, float xshiftLowRange, float yshiftLowRange);
        void _ResetScanLRShift();

        /// <summary>
        /// Wurden während des letzten Messlaufs neue Scan-Lag-Kompensationsparameter eingestellt?
        /// </summary>
        ScanShiftParameter LastScanShiftParameter { get; }

        /// <summary>
        /// Returns a bool rather than a Result, so no error code comes back; vertical picks the
        /// axis the shift applies to.
        /// </summary>
        bool SaveScanShift(ObjectID logicalDeviceID, ObjectID speedID, float shift, bool vertical);

        /// <summary>
        /// Ermittelt zu einer horizontalen Scan-Geschwindigkeit die passende vertikale Scan-Geschwindigkeit.
        /// </summary>
        /// <param name="horSpeedID">Die horizontal Scan-Geschwindigkeit.</param>
        ObjectID _GetCorrespondingVerticalSpeed(ObjectID horSpeedID);

        bool _ToggleRelativeCoordsMirrored();

        /// <summary>
        /// Liest aktuelle Position des Tisches ein.
        /// </summary>
        Result _GetActualPosition();
        /// <summary>
        /// Liest relativen Offset.
        /// </summary>
        Result _GetOffset();

        Result _GotoPosition(float x, float y);

        /// <summary>
        /// Führt eine Einzelmessung aus.
        /// </summary>
        /// <param name="x">absolute horizontale Position</param>
        /// <param name="y">absolute vertikale Position</param>
        Result _MeasurePoint(float x, float y);

        /// <summary>
        /// Seven floats in a row. Keep the order x, y, factor, interimfactor, gradefactor,
        /// lowerlimit, upperlimit at every call, because swaps compile silently.
        /// </summary>
        Result _MeasurePointReaim(float x, float y, float factor, float interimfactor, float gradefactor, float lowerlimit, float upperlimit);

        /// <summary>
        /// Führt einen Scan aus.
        /// </summary>
        /// <param name="from">Startwinkel</param>
        /// <param name="to">Endwinkel</param>
        /// <param name="at">fester Winkel</param>
        /// <param name="step">Schrittweite</param>
        /// <param name="vertical">true wenn vertikaler Scan</param>
        /// <param name="speedID">ObjectID, zu verwendende Scan-Geschwindigkeitstabelle. <see cref="ObjectID.Null"/> wenn die im CKGoniophotometer.TimeMap-Element eingestellte zu verwenden ist.</param>
        /// <param name="firstScan">true, wenn der erste Scan der Messung ausgeführt wird.</param>
        /// <returns>Resultat mit ErrorCode</returns>
        Result _MeasureScan(float from, float to, float at, float step, bool vertical, ObjectID speedID, bool firstScan);

        /// <summary>
        /// Six floats come before speedID, all of one type, so the compiler does not catch swapped
        /// coordinates.
        /// </summary>
        Result _MeasureArea(float xa, float ya, float xe, float ye, float xs, float ys, ObjectID speedID);

        /// <summary>
        /// Messung mit zeitabhängigen Blinken
        /// </summary>
        Result _MeasureTimeScan(float start, float periodTime, float step, int periodCount = 1);

        /// <summary>
        /// Gibt die die hörizontale bzw. vertikale minimal Position der zu messenden Lampe in Abhängikeit zur Photometerentfernung.
        /// </summary>
        bool _GetAbsoluteMinPosition(out float x, out float y);

        /// <summary>
        /// Gibt die die hörizontale bzw. vertikale maximal Position der zu messenden Lampe in Abhängikeit zur Photometerentfernung.
        /// </summary>
        bool _GetAbsoluteMaxPosition(out float x, out float y);

        /// <summary>
        /// Set Tabelle suv der verschiebbaren tische, wenn Link "CKGoniophotometer.PositionTable" auf CKRelAbsPosition1 zeigt
        /// </summary>
        bool _SetMovingTable(ObjectID movingTable);

        Result _ReadTablePosition();
        /// <summary>
        /// Each coordinate carries its own fix flag, so x, y and z can be fixed independently of
        /// each other.
        /// </summary>
        Result _InitializeMovingTable(float x, bool xfix, float y, bool yfix, float z, bool zfix);
        /// <summary>
        /// The absolute and the relative variant take the same three floats; calling the wrong one
        /// compiles without complaint.
        /// </summary>
        bool _GotoXYZabsPosition(float x, float y, float z);
        bool _GotoXYZrelPosition(float x, float y, float z);
        /// <summary>
        /// offset for moving table h,v
        /// </summary>
        void _SetHVoffset(float h, float v, bool moveOrChange);
        /// <summary>
        /// offset for moving table x,y,z
        /// </summary>
        void _SetXYZoffset(float x, float y, float z);
        bool _StartStopTeleControlAdjustMovingTable(bool startstop);
        /// <summary>
        /// Delegate zur Tastatursteuerung
        /// </summary>
        void _MoveXYZstep(char axis, int direction);
        /// <summary>
        /// Tastatursteuerung Geschwindigkeitsänderung
        /// </summary>
        void _CCTincreaseSpeed(char axis, int direction);
        /// <summary>
        /// Tastatursteuerung Schrittweitenänderung
        /// </summary>
        void _IncreaseStepSize(int direction);
        /// <summary>
        /// read actual offset positions
        /// </summary>
        void _ReadMovingTableOffset();
        bool _ToggleRelativeHardware(ObjectID relativePosition);
        /// <summary>
        /// As C# requires, x and y are assigned even when false is returned, so check the result
        /// before using them.
        /// </summary>
        bool _GetAbsPositionOfRelzero(out float x, out float y);

        /// <summary>
        /// Sets the relative zero from the table's current position; _SetAsRelativeZero takes it
        /// from given x and y instead, and _AddToRelativeZero shifts it by x and y.
        /// </summary>
        bool _SetActualPosAsRelativeZero();
        bool _SetAsRelativeZero(float x, float y);
        /// <summary>
        /// relative position to new relativ pos by adding given x and y
        /// </summary>
        bool _AddToRelativeZero(float x, float y);

        /// <summary>
        /// Rückstellung auf die bei der letzten Messung eingestellte Position, entweder räumlich oder relativ
        /// </summary>
        void _GotoLastRelativePosition();
    }
}
