using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using TORDAVAN.General;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    ///     Klasse bildet die aktiven Flimmereinheiten für das Messgerät das ELVIFEN ab
    /// </summary>
    public class FlickerUnit : MeasureDevice
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const float MasterClockMhz = 60.0f;
        private const int MaxOversampling = 8;
        private const int Maxrange = 7;
        private const int MaxSamplingRate = 20;
        private const int MinOversampling = 0;
        private const int MinRange = 0;
        private const int MinSamplingRate = 0;
        /// <summary>
        /// Timeout in milliseconds for each line read and each block read on the serial port: 60 s.
        /// </summary>
        private const int Timeout = 60000;
        private readonly string _unitName;
        private SerialAdapter _serialAdapter;
        private int _firmwareMajor;
        private int _firmwareMinor;
        private int _firmwareRevision;
        private bool _abortMeasurement;
        private byte[] _dataBuffer;
        /// <summary>
        /// Divider per sampling-rate index 0..20, so the table length has to stay MaxSamplingRate +
        /// 1. Effective rate in kHz = 60 MHz * 1000 / divider / 2^oversampling, e.g. index 1 and
        /// oversampling 0 give 60000 / 114 ≈ 526.3 kHz.
        /// </summary>
        private readonly int[] _frequencyDivider =
        {
            113, 114, 115, 228, 229, 230, 457, 458, 459, 914, 916, 918, 1825, 1831,
            1837, 3640, 3662, 3685, 7235, 7324, 7415
        };
        
        /// <summary>
        /// -1 means not yet read from the unit. The getters query the device lazily, and a failed
        /// query leaves -1 in place, so the next access asks again.
        /// </summary>
        private int _dataFormat = -1;
        private int _oversampling = -1;
        private int _range = -1;
        private int _samplingRate = -1;

        /// <summary>
        ///     Konstruktor
        /// </summary>
        /// <param name="serialAdapter">SerialAdapter über den Inforamtionen ausgetauscht werden können</param>
        /// <param name="unitName">Name der Einheit</param>
        public FlickerUnit(SerialAdapter serialAdapter, string unitName)
        {
            // A null unit name is stored as an empty string, so the log messages that embed the
            // name never have to deal with null.
            _unitName = unitName ?? "";
            _firmwareMajor = 0;
            _firmwareMinor = 0;
            _firmwareRevision = 0;
            if (serialAdapter == null)
            {
                // A unit named "MultiFlicker" may be built without its own serial adapter, so the
                // warning is suppressed only for that name.
                if (unitName == null || !unitName.Equals("MultiFlicker"))
                    Log.Warn("Flicker unit warning: No serial adapter specified.");
            }

            // The adapter is only stored here. _Open casts it to SerialAdapter and opens it, so
            // commands are silently dropped until _Open has run.
            m_Adapter = serialAdapter;
            m_HeadNr = 1;
            m_HeadSpeed = 0;
        }

        /// <summary>
        ///     DataFormat der Einheit
        /// </summary>
        public virtual int DataFormat
        {
            get
            {
                if (_dataFormat == -1)
                    _dataFormat = GetDataformat();
                return _dataFormat;
            }
            set
            {
                // Only 0 (short, "S") and 1 (long, "L") are valid. Any other value is ignored
                // without sending anything or changing the cache.
                if (value != 0 && value != 1)
                    return;

                // Pending input is drained before each setting command so that a later read does
                // not pick up a stale reply.
                Purge();

                if (value == 0)
                    SendCommand("FLI:DAT S");
                if (value == 1)
                    SendCommand("FLI:DAT L");
                _dataFormat = value;
            }
        }

        /// <summary>
        ///     Oversampling der Einheiten
        /// </summary>
        public virtual int Oversampling
        {
            get
            {
                if (_oversampling == -1)
                    _oversampling = GetOversampling();
                return _oversampling;
            }
            set
            {
                // Writing the cached value again sends nothing. If the cache still holds -1, any
                // valid value is sent.
                if (value == _oversampling)
                    return;
                if (value < MinOversampling || value > MaxOversampling)
                    return;

                Purge();

                SendCommand("FLI:OVE " + value);
                _oversampling = value;
            }
        }

        /// <summary>
        ///     Detektor Range der Flimmereinheiten
        /// </summary>
        public virtual int Range
        {
            get
            {
                // Unlike the other getters, range is always queried from the device, because in
                // auto mode (A) the unit can change the range by itself.
                _range = GetRange();
                return _range;
            }
            set
            {
                // Values of 100 and above all mean auto range, so switching from one auto value to
                // another is a no-op. Fixed ranges must be 0..7.
                if (value == _range || (value >= 100 && _range >= 100))
                    return;
                if ((value < MinRange || value > Maxrange) && value < 100)
                    return;
                Purge();
                if (value >= 100)
                {
                    SendCommand("FLI:RAN A");
                }
                else
                {
                    SendCommand("FLI:RAN " + value);   
                }
                _range = value;
            }
        }

        /// <summary>
        ///     SamplingRate der Flimmereinheit
        /// </summary>
        public virtual int SamplingRate
        {
            get
            {
                if (_samplingRate == -1)
                    _samplingRate = GetSamplingRate();
                return _samplingRate;
            }
            set
            {
                if (value == _samplingRate)
                    return;
                if (value < MinSamplingRate || value > MaxSamplingRate)
                    return;

                Purge();

                SendCommand("FLI:FRE " + value);
                _samplingRate = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device supports continuous sampling.
        /// Version of firmware must be at least 1.2.7 for this feature.
        /// </summary>
        /// <value><c>true</c> if support is given; <c>false</c> otherwise.</value>
        public bool ContinuousMeasurementSupport => _firmwareMajor > 1
                                                    || (_firmwareMajor == 1 && _firmwareMinor > 2)
                                                    || (_firmwareMajor == 1 && _firmwareMinor == 2 && _firmwareRevision >= 7);

        public override bool _Initialize()
        {
            if (_serialAdapter == null || !_serialAdapter.IsOpen)
                return false;
            Purge();

            // Each setter writes the value without confirming it, so the getters below read every
            // value back from the device to confirm it was taken. Range = 100 selects auto range.
            Oversampling = 0;
            SamplingRate = 1;
            DataFormat = 1;
            Range = 100;
            if (GetOversampling() != 0)
            {
                Log.Error("ERROR flicker unit >" + _unitName + "<: Could not set oversampling.");
                return false;
            }

            if (GetSamplingRate() != 1)
            {
                Log.Error("ERROR flicker unit >" + _unitName + "<: Could not set frequency.");
                return false;
            }

            if (GetDataformat() != 1)
            {
                Log.Error("ERROR flicker unit >" + _unitName + "<: Could not set data format.");
                return false;
            }

            if (GetRange() < 100)
            {
                Log.Error("ERROR flicker unit >" + _unitName + "<: Could not set range.");
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Verbindung zu der Flimmereinheiten aufbauen
        /// </summary>
        /// <returns>true = Verbindung aufgebaut</returns>
        public override bool _Open()
        {
            Log.Info("Open flicker unit >" + _unitName + "<");

            // This cast throws if the base adapter is not a SerialAdapter.
            _serialAdapter = (SerialAdapter)m_Adapter;

            if (_serialAdapter == null)
            {
                Log.Error("Cannot open flicker unit. No serial adapter.");
                return false;
            }

            if (!_serialAdapter._Open())
            {
                Log.Error("Open flicker unit failed.");
                return false;
            }

            bool flickerIdnFound;
            // The IDN query is retried up to 21 times, bounded by the same constant as the
            // sampling rate, with 500 ms between failed attempts.
            var maxRetries = MaxSamplingRate;

            Purge();

            // Stop current measurement and reset flicker unit
            SendSTP();
            SendRST();

            Thread.Sleep(200);
            Purge();

            do
            {
                // The reply is split on ';'. Field 0 must contain FLI:IDN, and field 1 carries a
                // version such as 1.2.7. The regex takes all digits of the revision, so
                // 1.2.10 parses as revision 10.
                var allId = SendIDN().ToUpperInvariant().Split(';');
                flickerIdnFound = allId.Length>2 && allId[0].Contains("FLI:IDN");
                if (flickerIdnFound)
                {
                    var idRegex = new Regex(@"\d+\.\d+\.\d+");
                    var plainVersion = idRegex.Match(allId[1]);
                    if (plainVersion.Success)
                    {
                        var version = plainVersion.Value.Split('.');
                        if (version.Length != 3 || !int.TryParse(version[0], out _firmwareMajor) ||
                            !int.TryParse(version[1], out _firmwareMinor) || !int.TryParse(version[2], out _firmwareRevision))
                        {
                            // An unparsable version falls back to 0.0.0, which disables continuous
                            // measurement.
                            _firmwareMajor = 0;
                            _firmwareMinor = 0;
                            _firmwareRevision = 0;
                        }
                    }
                    else
                    {
                        _firmwareMajor = 0;
                        _firmwareMinor = 0;
                        _firmwareRevision = 0;
                    }
                }
                else
                    Thread.Sleep(500);
            } while (maxRetries-- > 0 && !flickerIdnFound);

            if (!flickerIdnFound)
            {
                Log.Error("ERROR flicker unit >" + _unitName + "<: Could not find Optical-Flicker-Unit .");
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Abbruch der Messung (setzt die Flag m_AbortMeasurements)
        /// </summary>
        /// <param name="abort">true/false</param>
        public override void _SetAbort(bool abort)
        {
            _abortMeasurement = abort;
        }

        /// <summary>
        ///     ruft die Messung auf
        /// </summary>
        /// <remarks>MeasureParameter ist hier jwls char/Stringz</remarks>
        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            Purge();
            // The "Stabilize" parameter switches the unit to oversampling 2 and rate index 2
            // before measuring. These settings are not restored afterwards.
            if (measureParameter?.ParameterA is string && measureParameter.ParameterA.Equals("Stabilize"))
            {
                Log.Info(string.Format("Flicker unit >{0}<: Preparing unit for stabilization...", _unitName));
                Oversampling = 2;
                SamplingRate = 2;
            }
            if (_serialAdapter == null || !_serialAdapter.IsOpen)
                return null;

            // A non-int ParameterA gives 0 points, and AcquireMeasurement raises that to one chunk
            // of 32768.
            var samplePoints = (measureParameter?.ParameterA as int?) ?? 0;
            int[] data = null;
            var measurement = "";
            var successfulMeasurement = false;
            var counter = 0;
            while (!successfulMeasurement)
            {
                if (counter > 0)
                {
                    Log.Warn(string.Format("Flicker unit >{0}<. Measurement retry = {1}", _unitName, counter));
                }

                // The acquisition runs on a worker task while the calling thread pumps Windows
                // messages, which keeps the UI responsive. Re-entrant UI events can therefore run
                // during a measurement.
                var checkLightTask = new Task<string>(() => AcquireMeasurement(samplePoints));
                checkLightTask.Start();
                while (!checkLightTask.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }

                measurement = checkLightTask.Result;
                // The abort flag is checked before the result, so an aborted run drains the port
                // and returns null even if data arrived.
                if (_abortMeasurement)
                {
                    AbortFlickerMeasurement();
                    return null;
                }

                if (string.IsNullOrEmpty(measurement) || measurement.ToUpperInvariant().StartsWith("ERROR"))
                {
                    // ERROR: USB transfer too slow. Measurement aborted.
                    counter++;
                    Log.Error("Flicker unit >" + _unitName + "<. Measurement failed: " + measurement);
                    // The first attempt plus 3 retries are made, which is 4 attempts at most,
                    // before giving up with null.
                    if (counter > 3)
                    {
                        return null;
                    }
                }
                else
                {
                    successfulMeasurement = true;
                }
            }

            if (_dataBuffer != null)
            {
                // Samples are 16-bit little-endian words, because BitConverter uses the machine
                // byte order on Windows x86/x64. An odd trailing byte is dropped.
                data = new int[_dataBuffer.Length/2];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = BitConverter.ToUInt16(_dataBuffer, i*2);
                }
            }
            // This expects "FLI:DAT min;max;flags..." with at least 4 fields. Field 3 gives
            // oversampling from its first character and range from its last, and a shorter reply
            // throws here.
            var vals = measurement.Split(';');
            float.TryParse(vals[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var minmv);
            float.TryParse(vals[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var maxmv);
            int.TryParse(vals[3].Substring(0, 1), out var oversampling);
            int.TryParse(vals[3].Last().ToString(), out var range);
            var samples = data?.Select(v => (float)v).ToArray();
            var result = new ResultFlicker(_unitName, 0, Tools.Lighting.Flicker.FlickerCalculations.PercentFlicker(samples),
                Tools.Lighting.Flicker.FlickerCalculations.FlickerIndex(samples), Range, data);
            Log.InfoFormat(string.Format("Flicker unit >{0}< stop measure: {1}. Received {2} values ({3} bytes). Min/Max {4}/{5}.",
                    result.DeviceName, measurement, result.Data?.Length ?? 0, _dataBuffer?.Length ?? 0, result.Minimum, result.Maximum));

            RaiseOnMeasurementResult(result);

            return new ResultMultiFlicker(range, new[] {result});
        }

        /// <summary>
        /// Acquire a measurement with given sample points N.
        /// Each chunk has 32768 points. If samplePoints modulo 32768 != 0,
        /// sample point count is incremented.
        /// </summary>
        /// <param name="samplePoints">The sample points to measure (currently on multiple of 32768)</param>
        /// <returns>The command received from unit indicating status.</returns>
        private string AcquireMeasurement(int samplePoints)
        {
            Purge();
            // samplePoints / samplingRatekHz gives milliseconds, e.g. 32768 / 526.3 ≈ 62 ms.
            var samplingRatekHz = GetEffectiveSamplingRate();
            const int SinglemeasurementlatLimit = 32768;
            if (samplePoints < SinglemeasurementlatLimit)
            {
                samplePoints = SinglemeasurementlatLimit;
            }
            // Requests are rounded up to whole chunks, e.g. 70000 points give ceil(70000 / 32768)
            // = 3 chunks = 98304 points.
            var chunks = (int)Math.Ceiling(samplePoints / (double)SinglemeasurementlatLimit);
            //Number of chunks to request. If suffient, 1 chunks is min. 
            Log.Info(string.Format("Flicker unit >{0}< start measure: Sample points = {1} -> {2} x {3} = {4}. T = {5} ms -> {6} ms. f = {7:F2} kHz ({8}x oversampling).",
                _unitName, samplePoints, chunks, SinglemeasurementlatLimit, chunks * SinglemeasurementlatLimit,
                samplePoints / samplingRatekHz, chunks * SinglemeasurementlatLimit / samplingRatekHz, samplingRatekHz, (int)Math.Pow(2, Oversampling)));
            // More than one chunk needs FLI:REA, which is available only with firmware 1.2.7 or
            // later. A single chunk uses FLI:GET.
            var continuous = samplePoints > SinglemeasurementlatLimit;
            _dataBuffer = null;

            if (continuous)
            {
                if (ContinuousMeasurementSupport)
                {
                    SendCommand(string.Format("FLI:REA {0}", chunks));
                    // Mark retrieval of chunks as completed, they are handled by command processing on unit.
                    continuous = false;
                    chunks = 1;
                }
                else
                {
                    Log.Error("Continuous reading requires updating to firmware 1.2.7 or later.");
                    return null;
                }
            }
            else
            {
                SendCommand("FLI:GET");
            }
            // The measurement result (dat; minmv; maxmv; flag)
            var result = "";
            // The chunks received
            var chunkList = new List<byte[]>();
            // The number of points received alltogether
            long chunkedPoints = 0;
            var measurementFinished = false;
            // Measurement consists of none, one or more chunks. 
            while (!measurementFinished)
            {
                // If reading a chunk fails, try to read the measurement result again or abort with flicker unit.
                var retries = 3;
                // A line that is neither an error nor a FLI:DAT header is skipped, up to 3 times.
                // A null line does not use up a retry slot's message, but it still counts as an
                // attempt.
                while (retries-- > 0)
                {
                    result = ReadLineAsync(Timeout);
                    if (result != null)
                    {
                        // Any reply containing ERROR stops the unit and is passed up as-is, and
                        // the caller retries on it.
                        if (result.ToUpperInvariant().Contains("ERROR"))
                        {
                            SendSTP();
                            return result;
                        }

                        if (result.StartsWith("FLI:DAT") || _abortMeasurement)
                            break;

                        if (retries > 0)
                            Log.Warn("Flicker unit >" + _unitName + "<: No valid chunk. Retry.");
                        else
                            Log.Warn("Flicker unit >" + _unitName + "<: No valid chunk. Stop measurement.");
                    }
                }
                if (_abortMeasurement)
                {
                    Log.Info("Flicker unit >" + _unitName + "<: Flicker unit abort measurement.");
                    SendSTP();
                    return null;
                }
                if (result == null || !result.StartsWith("FLI:DAT"))
                {
                    SendSTP();
                    return null;
                }
                if (chunks > 1)
                {
                    Log.Info(string.Format("Flicker unit >{0}< (chunk {1}/{2}): ", _unitName, chunkList.Count + 1, chunks) + result);
                }
                //Read result from flicker, format is FLI:DAT <MinmV>; <Maxmv>; <NW - Number of Words>; <Flags (always 0 o. 1 in this case)>W<N Data Bytes>
                var res = result.Split('W');
                if (res.Length != 2)
                {
                    return "ERROR: No valid result received.";
                }
                if (!int.TryParse(res[1], out var receivedpoints))
                {
                    return "ERROR: No valid result received.";
                }
                // One word is two bytes. The data is read in blocks of at most 8192 bytes, and
                // each block is kept in chunkList.
                var bytes = 2 * receivedpoints;
                var sw = new Stopwatch();
                sw.Start();
                var offset = 0;
                for (var bufferOffset = 0; bufferOffset < bytes;)
                {
                    var bytestors = bytes - bufferOffset;
                    if (bytestors > 8192)
                    {
                        bytestors = 8192;
                    }
                    // A fresh buffer is allocated per block, because chunkList keeps a reference
                    // to each one.
                    _dataBuffer = new byte[bytestors];
                    if (sw.ElapsedMilliseconds > 10000)
                    {
                        // This throughput log is printed at most every 10 s. The
                        // samples-per-second figure divides by elapsed/500 using integer math.
                        Log.Info(string.Format("Read {0}/{1} bytes @ {2:F2} kB/s = {3} samples / s.", bufferOffset, bytes,
                                ((bufferOffset - offset) / (1.024 * sw.ElapsedMilliseconds)),
                                ((bufferOffset - offset) / (sw.ElapsedMilliseconds / 500))));
                        sw.Restart();
                        offset = bufferOffset;
                    }
                    var readbytes = _serialAdapter._Read(ref _dataBuffer, Timeout, bytestors, 0x00);
                    // The binary block is also decoded as ASCII to detect error lines that the
                    // unit sent in place of data.
                    var readerrors = _dataBuffer.Length == 0 ? "" : Encoding.ASCII.GetString(_dataBuffer, 0, _dataBuffer.Length);
                    if (readerrors.Contains("FLI:ERRORBUFFER"))
                    {
                        return "ERROR: USB transfer too slow. Measurement aborted.";
                    }
                    if (readerrors.Contains("FLI:ERROROVER"))
                    {
                        return "ERROR: Overrange! Measurement aborted.";
                    }
                    // A short read is treated as a timeout and reported as an error string, which
                    // makes the caller retry.
                    if (bytestors != readbytes)
                    {
                        return string.Format("ERROR: Request timed out ({0} ms). Read {1}/{2} bytes. Total: {3}/{4} bytes.", Timeout, readbytes, bytestors, bufferOffset, bytes);
                    }
                    chunkList.Add(_dataBuffer);
                    bufferOffset += readbytes;
                    if (_abortMeasurement)
                    {
                        Log.Info(string.Format("Flicker unit >{0}<: Flicker unit abort measurement. Waiting for filled buffer ({1} bytes).", _unitName, _serialAdapter.ReadBufferSize));
                        AbortFlickerMeasurement();
                        return null;
                    }
                }
                chunkedPoints += receivedpoints;

                // If measurement returns just one chunk, chunks remains 1 and loop finishes.
                // If chunks > 1, FLI:REA chunks has been started. Either status for chunks or stop received.
                // Sending FLI:STP is also necessary if there is only 1 meas point left as this returns no "stop" result.
                if (chunks > 1 && chunkList.Count >= chunks - 1)
                {
                    SendSTP();
                }

                measurementFinished = chunkedPoints >= samplePoints;
                if (measurementFinished)
                {
                    break;
                }
            }
            // Copy byte list to a byte array for further processing.
            _dataBuffer = new byte[chunkedPoints * 2];
            var index = 0;
            for (var i = 0; i < chunkList.Count; i++)
            {
                System.Array.Copy(chunkList[i], 0, _dataBuffer, index, chunkList[i].Length);
                index += chunkList[i].Length;
            }

            // Stop flicker unit, if still measuring.
            if (continuous)
            {
                SendCommand("FLI:STP");
                var results = result.Split('W');
                // The header's word count is replaced by the total accumulated over all chunks.
                result = results[0] + string.Format("W{0}", chunkedPoints);
            }
            return result;
        }

        /// <summary>
        ///     Holt den DataFormat
        /// </summary>
        /// <returns>DataFormat</returns>
        private int GetDataformat()
        {
            var getLine = SendAndReadLine("FLI:DAT?", 1);

            if (getLine == null)
                return -1;


            // The reply looks like "FLI:DAT S", and index 8 is the format letter. A reply shorter
            // than 9 characters throws here.
            if (getLine[8].Equals('S'))
            {
                _dataFormat = 0;
            }
            else if (getLine[8].Equals('L'))
            {
                _dataFormat = 1;
            }
            else return -1;

            return _dataFormat;
        }

        /// <summary>
        /// Get the frequency that is actually to be used for sampling, taking timing and oversampling into account.
        /// For correct determination of measurement time precision must be controlled.
        /// </summary>
        /// <returns>Factor to multiply with ADC count to get sampling rate for oversampling factor</returns>
        private float GetEffectiveSamplingRate()
        {
            var sr = SamplingRate;
            var ovr = Oversampling;

            try
            {
                // An index outside the divider table throws, and -1 is returned in that case.
                return MasterClockMhz * 1000 / (_frequencyDivider[sr] * (float)Math.Pow(2, ovr));
            }
            catch (Exception)
            {
                return -1;
            }
        }


        /// <summary>
        ///     Holt das Oversampling
        /// </summary>
        /// <returns>Oversampling, -1 wenn auslesen Fehler</returns>
        private int GetOversampling()
        {
            var getLine = SendAndReadLine("FLI:OVE?", 1);
            if (string.IsNullOrEmpty(getLine))
                return -1;
            var response = getLine.Split(' ');
            if (response.Length != 2)
                return -1;

            if (!int.TryParse(response[1], out var oversampling))
                return -1;
            _oversampling = oversampling;
            return oversampling;
        }

        /// <summary>
        ///     Holt den Range
        /// </summary>
        /// <returns>Range</returns>
        private int GetRange()
        {
            var getLine = SendAndReadLine("FLI:RAN?", 1);
            if (string.IsNullOrEmpty(getLine))
                return -1;
            var response = getLine.Split(' ');
            if (response.Length != 2)
                return -1;
            // Only the first digit of the value is the range number. A trailing 'A' marks auto
            // mode and is encoded as range + 100, e.g. "FLI:RAN 3A" gives 103.
            if (!int.TryParse(response[1].Substring(0, 1), out var range))
                return -1;
            if (getLine.Last().Equals('A'))
            {
                range += 100;
            }
            _range = range;
            return range;
        }

        /// <summary>
        ///     Holt die Frequency
        /// </summary>
        /// <returns>Frequency</returns>
        private int GetSamplingRate()
        {
            var getLine = SendAndReadLine("FLI:FRE?", 1);
            if (string.IsNullOrEmpty(getLine))
                return -1;
            var response = getLine.Split(' ');
            if (response.Length != 2)
                return -1;


            if (!int.TryParse(response[1], out var samplingRate))
                return -1;
            _samplingRate = samplingRate;

            return samplingRate;
        }

        /// <summary>
        ///     Set the range and check result
        /// </summary>
        /// <param name="newRange">The new range.</param>
        /// <returns><c>true</c> if assignment successful; <c>false</c> otherwise.</returns>
        public virtual bool SetRange(int newRange)
        {
            Range = newRange;
            // The pause gives the unit time to apply the range before it is read back.
            Thread.Sleep(100);
            var currentRange = Range;
            // For auto range, any reply of 100 or more counts as success, whatever the underlying
            // fixed range is.
            if ((newRange < 100 && currentRange != newRange) ||
                (newRange >= 100 && currentRange < 100))
            {
                Log.Error(string.Format("Flicker unit >{0}<: Set range to {1} failed. Current range {2}", _unitName, newRange, currentRange));
                return false;
            }
            Log.Info(string.Format("Flicker unit >{0}<: Range set to {1}.", _unitName, newRange));
            return true;
        }

        /// <summary>
        ///     Determines the range by testing total range with no filter
        /// </summary>
        /// <returns><c>true</c> if a range has been determined within range of 10k to 58k counts; <c>false</c> otherwise</returns>
        public virtual bool Ranging()
        {
            Log.Info("Flicker unit >" + _unitName + "<: Start ranging.");
            var found = false;
            var oldSampling = SamplingRate;
            var oldOversampling = Oversampling;
            // Ranging measures at oversampling 2 and rate index 4, then restores the previous
            // settings.
            Oversampling = 2;
            SamplingRate = 4;
            var range = 0;
            var result = ((_GetResult() as ResultMultiFlicker))?.Results?[0];
            // A failed measurement ends ranging at once, and the method then returns false.
            if (result == null)
                found = true;
            else
            {
                range = result.DeviceRange;
                if (range >= 100)
                    range = range - 100;
                if (range < MinRange)
                    range = MinRange;
            }
            while (!found && !_abortMeasurement)
            {
                Log.Info(string.Format("Range {0}: {1} .. {2} counts", range, result.Minimum, result.Maximum));
                // The range is stepped up while the maximum is above 58000 counts and down while
                // it is below 10000 counts. Leaving 0..7 stops the search.
                if (result.Maximum > 58000)
                    range++;
                else if (result.Maximum < 10000)
                    range--;
                else
                    found = true;
                if (range > Maxrange || range < MinRange)
                    found = true;
                if (!found)
                {
                    Range = range;
                    result = ((_GetResult() as ResultMultiFlicker))?.Results?[0];
                }
                if (result == null)
                    found = true;
                else
                    range = result.DeviceRange;
            }

            Oversampling = oldOversampling;
            SamplingRate = oldSampling;

            Log.Info("Flicker unit >" + _unitName + "<: Stop ranging.");

            if (result == null)
                return false;
            return true;
        }

        /// <summary>
        /// Purge I/O adapter of Flicker unit. No single adapter, so we need to target the parent adapter.
        /// </summary>
        public virtual void Purge()
        {
            if (_serialAdapter?.IsOpen == true)
            {
                // The purge repeats until the port stays empty for a 250 ms pause, which catches
                // bytes still arriving.
                while (_serialAdapter.BytesToRead > 0)
                {
                    Log.Info($"Purge approx. {_serialAdapter.BytesToRead} bytes");
                    _serialAdapter._Purge();
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Aborts the measurement safely, i.e. it purges all bytes that need to be purged as soon as the flicker
        /// unit finishes its measurement.
        /// </summary>
        private void AbortFlickerMeasurement()
        {
            if (_serialAdapter == null) return;

            var prevbytes = 0;
            // Wait till all bytes are thrown into the buffer.
            while (_serialAdapter.BytesToRead > prevbytes)
            {
                prevbytes = _serialAdapter.BytesToRead;
                Thread.Sleep(2000);
            }
            // Wait for safety
            Thread.Sleep(6000);
            // Purge to safe state
            Purge();
        }

        /// <summary>
        /// Reads the next line from buffer if the prefix is as expected or until timeout.
        /// The prefix is usually the cmd previously sent.
        /// </summary>
        /// <param name="timeout_msec">The timeout msec.</param>
        /// <returns>The usb data if any or error message if timeout.</returns>
        private string ReadLine(int timeout_msec)
        {
            if (_serialAdapter == null)
            {
                Log.Error("Cannot read from device. No SerialAdapter!");
                return null;
            }

            var sw = new Stopwatch();
            sw.Start();
            // The loop keeps trying until the time is up, and an empty read does not end it early.
            // On timeout an "ERROR: ..." string is returned, not null.
            while (sw.ElapsedMilliseconds < timeout_msec)
            {
                var usbReadBuffer = _serialAdapter._ReadLine(timeout_msec);
                if (usbReadBuffer != null && usbReadBuffer.Length > 0)
                {
                    return Encoding.ASCII.GetString(usbReadBuffer, 0, usbReadBuffer.Length);
                }
            }
            return "ERROR: " + sw.ElapsedMilliseconds + " ms. Request timed out.";
        }

        /// <summary>
        /// Read async.
        /// </summary>
        /// <param name="timeout_msec">The timeout msec.</param>
        /// <returns>The results</returns>
        private string ReadLineAsync(int timeout_msec)
        {
            var readLineTask = new Task<string>(() => ReadLine(timeout_msec));
            readLineTask.Start();
            while (!readLineTask.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return readLineTask.Result;
        }

        /// <summary>
        ///     Sends the and read line.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <returns>The result</returns>
        private string SendAndReadLine(string command, int retryCount)
        {
            if (_serialAdapter == null)
                return null;
            if (!_serialAdapter.IsOpen)
                return null;
            if (string.IsNullOrEmpty(command))
                return null;
            // The first 7 characters of the command, e.g. "FLI:OVE", are the prefix expected in
            // the reply. A shorter command throws here.
            var prefix = command.ToUpperInvariant().Substring(0, 7);
            if (retryCount < 1)
                return null;

            var retries = 0;

            string getLine;
            var validResult = false;
            Purge();
            do
            {
                retries++;
                SendCommand(command);
                getLine = ReadLineAsync(Timeout);
                if (!string.IsNullOrEmpty(getLine) && getLine.ToUpperInvariant().Contains(prefix))
                {
                    var index = getLine.IndexOf(prefix, StringComparison.Ordinal);
                    // potential echo of command and response
                    getLine = getLine.Substring(index);
                    validResult = true;
                }
                else
                {
                    Thread.Sleep(100);
                    Purge();
                }
            } while (retries < retryCount && !validResult);

            return getLine;
        }

        /// <summary>
        ///     Versendet das Commando als Ascii
        /// </summary>
        /// <param name="command">das Commando</param>
        private void SendCommand(string command)
        {
            if (_serialAdapter == null)
                return;
            if (!_serialAdapter.IsOpen)
                return;

            if (string.IsNullOrWhiteSpace(command))
                return;
            Log.Debug($"{DateTime.Now:T} {_unitName}: Sending Flicker command {command}");
            // Commands end with a carriage return.
            _serialAdapter._WriteAsciiString(command + "\r");
        }

        /// <summary>
        ///     Sendet ein IDN command und gibt das Ergebnis als string zurück
        /// </summary>
        private string SendIDN()
        {
            Purge();
            SendCommand("FLI:IDN?");
            var idn = ReadLineAsync(Timeout);

            // The reply from ReadLine is never null, because a timeout yields an error string,
            // which simply fails the FLI:IDN match here.
            var index = idn.IndexOf("FLI:IDN", StringComparison.Ordinal);
            if (index < 0)
            {
                Log.Warn("Flicker unit >" + _unitName + "<: ??? Status unknown!");
                Log.Debug($"{DateTime.Now:T} {_unitName}: {idn}");
            }
            else
                Log.Info("Flicker unit >" + _unitName + "<: " + idn.Substring(index));
            return idn;
        }

        /// <summary>
        ///     Sendet ein RST command
        /// </summary>
        private void SendRST()
        {
            SendCommand("FLI:RST");
        }

        /// <summary>
        ///     Sendet ein STA command
        /// </summary>
        private void SendSTA()
        {
            SendCommand("FLI:STA");
        }

        /// <summary>
        ///     Sendet ein STP command
        /// </summary>
        private void SendSTP()
        {
            SendCommand("FLI:STP");
        }
    }
}
