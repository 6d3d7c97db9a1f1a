using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tools.General.IOAdapter;
using Tools.General.IOController;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using log4net;
using ELVIFEN.L2I;
using ELVIFEN.GeneralPhotometry.Spatial;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Event signature for external step settings
    /// </summary>
    public delegate void SetStepExternEventHandler(bool vertical, int stepsize);


    /// <summary>
    /// AC power source whose output frequency can be read and set.
    /// </summary>
    public interface IACPowerUnit
    {
        float _ReadFreq();

        void _WriteF(double frequency);
    }


    /// <summary>
    /// Every measurement device should be inherited from this interface
    /// </summary>
    public interface IDevice
    {
       
        #region Device Communication

        bool _Open();
        bool _Initialize();
        void _SetAbort(bool abort);
        void _Close();

        #region For Logfile in Test Procedure
        void _SetTestLogfileController(object controller);
        #endregion
    
        #endregion
    }

    /// <summary>
    /// Photometric head with distance settings, range handling and wait timing used between
    /// measurements.
    /// </summary>
    public interface IMeasureDevice : IDevice
    {
        float TestDistance { get; set; }
        float CalibrationDistance { get; set; }
        float ScreenDistance { get; set; }
        float CalibrationFactor { get; set; }

        /// <summary>
        /// Gets the distance which has to be applied to measured result to be compared to the set value
        /// </summary>
        float ResultDistance { get; }

        int DebugMask { get; set; }

        //------------// Properties from ELVIFEN_HW_5FIx.cs//---------------------//
        int HeadNr { get; }
        int HeadSpeed { get; }
        int LastExponent { get; }
        bool AutoRange { get; }
        bool UpRangeOnly { get; }
        float MaxWaitAfterRangeChange { get; }

            
        //-----------// Methods from ELVIFEN_HW_5FIx.cs //--------------------------//

        bool _OpenMeasurement();

        /// <summary>
        /// Gets the milliseconds which have to be waited before the next measurement can start
        /// </summary>
        int _MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message);

        /// <summary>
        /// Use this function to reset the variable used to determine how long to wait before the next measurement
        /// This must be reset before a new measurement series starts
        /// </summary>
        void _ResetWaitBeforeMeasurement();

        /// <summary>
        /// Gets the spefified interval in milliseconds to wait beetween to stable measurement
        /// </summary>
        /// <returns>wait time [ms]</returns>
        int _MsecsToWaitBetweenStableMeasurment();

        bool _CloseMeasurement();
        void _SetStableMeasurement(bool on);
        void _SetCali(int head, ResultUnit unit, int speed, float maxmantisse, int minexponent, int maxexponent, float waitAfterRangeChange, float waitAfterLowestRangeChange, int waitAfterLampONsecs = 0);
        bool _SetRange(int exponent);
        void _ResetDevice();

        /// <summary>
        /// Set the parameters that determine the distances of device and calibration setup
        /// </summary>
        /// <param name="testDistance">Distance from DUT to device measurement point</param>
        /// <param name="calibrationDistance">Distance from DUT to calbration measurement point</param>
        /// <param name="screenDistance">Distance from DUT to goniometer axis</param>
        /// <param name="calibrationFactor"></param>
        void _SetDistance(float testDistance, float calibrationDistance, float screenDistance, float calibrationFactor);
        int _CheckDeviceSetting();
        Result _GetResult(MeasureParameter measureParameter = null);
        Result _GetResult(float hpos, float vpos);

        //-----------------------------------------------------------------------
        event EventHandler<Result> OnMeasurementResult;
    }


    /// <summary>
    /// Measuring device that can also record values while a goniometer axis moves.
    /// </summary>
    public interface IScanDevice : IMeasureDevice
    {
        /// <summary>
        /// sets UpRangeOnly = true in provided measurement result files, to simulate high light conditions. 
        /// Used in testing scan methods
        /// </summary>
        bool UpRangeOnlyInScan { get; }

        void _ResetScanStartRange();

        //-----------// Methods from ELVIFEN_HW_5FIx.cs //--------------------------//
        void _ResetScanData();
        void _SetScan(bool start, int direction = 0, bool vertical = false);
        void _SetScanData(Result result, bool overrange, int elapsedMilliseconds = 0);

        /// <summary>
        /// Starts a timer til _StopScanTimer is called. This value is then used for calculation of the scan data
        /// </summary>
        /// <param name="timeScan">if true, a timer is started, if not this will be done by _StartScanData(),
        /// as it is required for some setup with using the PolarRobotUnit</param>
        void _StartScanTimer(bool timeScan);

        /// <summary>
        /// Stops the timer for measuring the elapsed time during the course of a goniometer scan.
        /// </summary>
        void _StopScanTimer();
       

        List<float> _PrepareScanData(float xs, float ys, float to, float step, int nsteps, int speed, float xshiftHighRange, float yshiftHighRange, float xshiftLowestRange, float yshiftLowestRange, bool vertical);
        Result _GetScanData(float h, float v);
        float MinMantisse { get; }
        float MaxMantisse { get; }
        float MaxMantisseInScan { get; set; }
        bool Scanning { get; }

        /// <summary>
        /// chekc if range change would be necessary, if a measument with maximum intensity is performed.
        /// If no further measurent is done with a low range, i.e. this was the final point, range change is not necessary
        /// </summary>
        /// <param name="loopcount">index of actual measurement. If greater than 0, a further measurement will be perfomred in actual displacement. If 0 point will be skipped </param>
        /// <returns>true if a further scan with high light conditions is necessary</returns>
        bool _CheckRangeChangeInScan(int loopcount); 
        
        ScanShiftParameter LastScanShiftParameter { get; }

        event EventHandler<bool> OnScanningChanged;
    }

    public interface IVoltagePulse
    {
        /// <summary>
        /// Looped pulses of provided voltage and duration. Will be executed with the frequency 1/periodsecons 
        /// </summary>
        /// <param name="voltage">Level of voltage to be applied during pulses</param>
        /// <param name="pulseVoltage">Level of voltage to be applied during the pulse</param>
        /// <param name="periodSeconds">periode time of the pulse train</param>
        /// <param name="dutyCyclePercent">percent ratio of pulse to periode length</param>
        /// <param name="count">number of pulses which can be performed, -1 indicates a continuous number of pulses</param>
        bool _SetVoltagePulse(float voltage, float pulseVoltage, float periodSeconds, float dutyCyclePercent, int count);
    }

    /// <summary>
    /// Camera that captures luminance images.
    /// </summary>
    public interface ICameraDriver : IMeasureDevice
    {
        float CameraResolution { get; }        
        bool IsConnected { get; }

        /// <summary>
        /// Captures LID images with provided maximum integrationtime beginning with the provided time and continuous cutting back up to the maximumzns 
        /// </summary>
        /// <param name="maxintegrationtime">Minimum needed time oft camera shutter open for the darkest spot in the image</param>
        /// <param name="timeRatio">Ratio of time to cut-back to </param>
        /// <param name="averagecount">Number of images te take and average to produce LID-Image</param>
        /// <param name="imageInfo">Additional information about the image</param>
        /// <returns>float-Array of length Columns x Rows of values in lux</returns>
        float[] _GetLID(float maxintegrationtime, float timeRatio, int averagecount, out ImageInfo imageInfo);

        /// <summary>
        /// Capture a single picture of the current image in luminance image
        /// </summary>
        /// <param name="imageInfo"></param>
        /// <returns>float-Array of length Columns x Rows of values in lux</returns>
        float[] _GetLUM(out ImageInfo imageInfo);
        bool _SaveImage(string filename);
        [Obsolete("This method was introduced by use in the LIDCheckerCamera. It is not used elsewhere and the name is misleading")]
        bool _SaveLuminance(string filename, float maxintegrationtime, float timeRatio);

       /// <summary>
       /// Captures an LID image dynamically computing the proper integration time based on the starting parameters and 
       /// the pixels around the measurement point
       /// </summary>
       /// <param name="integrationtime"></param>
       /// <param name="averagecount"></param>
       /// <param name="smearimagecount"></param>
       /// <param name="modulationfrequency"></param>
       /// <returns></returns>
        LuminanceImage CaptureLuminanceImage(float integrationtime = 0.1f, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0);
        LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime, float timeRatio = 3f, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0);
        LuminanceImage CaptureHDRColorImage(float maxintegrationtime, float timeRatio = 3f, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0);

        /// <summary>
        /// Frequency for modulated image capturing
        /// </summary>
        float ModulationFrequency { get; set; }

        void Close();

        bool Connect();

        double[] GetAngularSize(); // Y and X max eccentricity values in degree

        /// <summary>
        /// filename is created based on date and time
        /// </summary>
        /// <param name="filename"></param>
        bool SaveCapturedLuminanceOrColorImage(string filename);
    }
}
