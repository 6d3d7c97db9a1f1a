/*
 * Turns the illuminance samples of a flicker measurement into packed curve data: the raw signal,
 * its amplitude spectrum, a detected base frequency and a slice of ten periods. The stored values
 * are virtual protected properties, so subclasses decide where they live; RecalculateAll is empty
 * here. The steps depend on each other, so they must run in this order. StoreRawData needs
 * EffectiveSamplingRateProperty already set. ReAnalyzeFFT unpacks RawDataProperty and fills the
 * two spectrum fields. RecalculateFlickerFrequency reads those fields. Recalculate10Periods uses
 * FrequencyProperty.
 */
namespace TORDAVAN.UserClient.Data
{
    using System;
    using System.Linq;

    using log4net;

    using VELNENEX.Core;
    using VELNENEX.Core.Types;
    using static VELNENEX.Core.Types.Blob;

    using Tools.Lighting.Flicker;
    using Tools.Lighting.SignalProcessing;
    using Tools.Math.Ranges;

    using TORDAVAN.General;
    using static TORDAVAN.General.Result;
    using TORDAVAN.UserClient.Data.Blocks;

    public class FlickerResult : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "722e919a-e514-409d-80ce-24efba27e0cb";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        /// <summary>
        /// Spectrum from the last ReAnalyzeFFT, read by RecalculateFlickerFrequency; null
        /// amplitudes mean no raw samples were available.
        /// </summary>
        double[] _fftAmplitudes;
        FloatRange _fftFrequencies;

        #region Constructors

        public FlickerResult(IComplexProperty parent)
            : base(parent)
        {
        }

        #endregion Constructors

        public virtual void RecalculateAll(ResultFlicker result)
        {
        }

        protected virtual BlobData RawDataProperty { get; set; }

        protected virtual BlobData DataProperty { get; set; }

        protected virtual BlobData FlickerAcceptabilityProperty { get; set; }

        protected virtual BlobData FFTDataProperty { get; set; }

        protected virtual float MeasurementPeriodProperty { get; set; }

        protected virtual float EffectiveSamplingRateProperty { get; set; }

        protected virtual float FrequencyProperty { get; set; }

        protected void StoreRawData(ResultFlicker result)
        {
            // Null or empty input clears the raw curve to BlobData.Empty and leaves the
            // measurement period unchanged.
            if (result == null || result.Data == null || result.Data.Length == 0)
            {
                RawDataProperty = BlobData.Empty;
                return;
            }

            // The period counts sample intervals, one fewer than samples: 2001 samples at a rate
            // of 10 give 200.
            MeasurementPeriodProperty = ((float?)(result?.Data?.Length - 1) / EffectiveSamplingRateProperty) ?? 0f;

            Function1D function = new Function1D();
            function.XUnit = ResultUnit.Time;
            // One X point per sample, starting at 0 and stepping by 0.001 /
            // EffectiveSamplingRateProperty.
            function.X = new FloatRange(0, float.NaN, 0.001f / EffectiveSamplingRateProperty, result.Data.Length);
            function.YUnit = ResultUnit.Illuminance;
            function.Y = new float[result.Data.Length];
            function.XLabel = "Time";
            function.YLabel = "Illuminance";
            for (int i = 0; i < result.Data.Length; i++)
            {
                function.Y[i] = result.Data[i];
            }
            RawDataProperty = function.Pack();
        }

        private void StoreFFTData(double[] fftAmplitudes)
        {
            if (fftAmplitudes == null || fftAmplitudes.Length == 0)
            {
                FFTDataProperty = BlobData.Empty;
                return;
            }

            // Bin spacing: with 1000 amplitudes and a rate of 10, 1000 / 2000 × 10 gives 5, so the
            // curve starts at 5 and steps by 5.
            float freqPerMeas = (float)(1000 / (2.0 * fftAmplitudes.Length) * EffectiveSamplingRateProperty);

            Function1D function = new Function1D();
            function.XUnit = ResultUnit.Frequency;
            function.X = new FloatRange(freqPerMeas, float.NaN, freqPerMeas, fftAmplitudes.Length - 1);
            function.YUnit = ResultUnit.Illuminance;
            function.Y = new float[fftAmplitudes.Length - 1];
            function.XScaleLogarithmic = true;
            function.YScaleLogarithmic = true;
            function.XlabelPositions = new[] { 3f, 10f, 30f, 100f, 300f, 1000f, 3000f };
            function.XLabel = "Frequency";
            function.YLabel = "Amplitude";
            // Bin 0 is dropped, so the curve has one point fewer than the amplitudes and starts at
            // the first bin above zero frequency.
            for (int i = 1; i < fftAmplitudes.Length; i++)
            {
                function.Y[i - 1] = (float)fftAmplitudes[i];
            }
            // Scales so the largest amplitude becomes 100; a peak of 0.5 multiplies every value by
            // 200. If no value is positive, the curve is left unscaled.
            if (function.Y.Max() > 0)
            {
                function.Multiply((float)(100 / function.Y.Max()));
            }
            if (function.YScaleLogarithmic)
            {
                for (int i = 0; i < function.Y.Length; i++)
                {
                    // Both axes are logarithmic, so values below 0.001, zeros included, are raised
                    // to 0.001.
                    if (function.Y[i] < 0.001)
                    {
                        function.Y[i] = 0.001f;
                    }
                }
            }
            FFTDataProperty = function.Pack();
        }

        protected void ReAnalyzeFFT()
        {
            Function1D function = BlockData.TryUnpack(RawDataProperty) as Function1D;
            // Without raw samples the spectrum fields are reset, and StoreFFTData then stores an
            // empty FFT curve.
            if (function?.Y != null && function.Y.Length > 0)
            {
                FrequencyAnalysis.FFT(function.Y, 1000 * (double)EffectiveSamplingRateProperty, false, out _fftFrequencies, out _fftAmplitudes);
            }
            else
            {
                _fftAmplitudes = null;
                _fftFrequencies = new FloatRange(0, 0, 0);
            }
            StoreFFTData(_fftAmplitudes);
        }

        /// <summary>
        /// Сondition MeasurementPeriod >= 200ms must be fulfilled
        /// </summary>
        protected void RecalculateFlickerFrequency()
        {
            // Uses the spectrum from the last ReAnalyzeFFT; without one, the frequency is set to
            // 0.
            if (_fftAmplitudes != null)
            {
                FrequencyProperty = (float)FrequencyAnalysis.FindBaseFrequency(_fftAmplitudes, _fftFrequencies, 0);
            }
            else
            {
                FrequencyProperty = 0;
            }
        }

        protected void Recalculate10Periods()
        {
            Function1D function = BlockData.TryUnpack(RawDataProperty) as Function1D;
            // Without raw samples DataProperty keeps its previous value rather than being cleared.
            if (function?.Y != null && function.Y.Length > 0)
            {
                float[] dataPeriods;
                FlickerCalculations.Get10Periods(function.Y, EffectiveSamplingRateProperty, FrequencyProperty, out dataPeriods);
                StoreData(dataPeriods);
            }
        }

        private void StoreData(float[] dataPeriods)
        {
            if (dataPeriods == null || dataPeriods.Length == 0)
            {
                DataProperty = BlobData.Empty;
                return;
            }

            Function1D function = new Function1D();
            function.XUnit = ResultUnit.Quantity;
            function.X = new FloatRange(0, float.NaN, 1 / EffectiveSamplingRateProperty, dataPeriods.Length);
            function.YUnit = ResultUnit.Illuminance;
            function.Y = dataPeriods;
            function.YlabelPositions = new[] { 0f, 0.2f, 0.4f, 0.6f, 0.8f, 1.0f }; // Range [0;1]
            function.XLabel = "Time";
            function.YLabel = "Normalized light output";
            // With FrequencyProperty zero this is infinity and no tick positions are set.
            double timeAxisSeconds = 8000 / FrequencyProperty;
            // Tick spacing is based on the power of ten at or below the axis length. For
            // FrequencyProperty 100, the length 8000 / 100 = 80 gives a unit of 10 and a scaled
            // length of 8, above every threshold, so divisor stays 2. For 50, a length of 160
            // scales to 1.6 and divisor becomes 0.4.
            double unitLogTen_ms = Math.Pow(10, Math.Floor(Math.Log10(timeAxisSeconds)));

            double divisor = 2;
            timeAxisSeconds = timeAxisSeconds / unitLogTen_ms;
            if (timeAxisSeconds <= 1.2) { divisor = 0.2; }
            else if (timeAxisSeconds <= 1.5) { divisor = 0.25; }
            else if (timeAxisSeconds <= 2) { divisor = 0.4; }
            else if (timeAxisSeconds <= 3.5) { divisor = 0.5; }
            else if (timeAxisSeconds <= 6.5) { divisor = 1.0; }

            // Ticks cover the scaled length plus the origin: length 8 with divisor 2 gives ceil(4)
            // + 1 = 5 ticks, at 0, 20, 40, 60 and 80.
            int countPosition = double.IsNaN(timeAxisSeconds) ? 0 : ((int)Math.Ceiling(timeAxisSeconds / divisor) + 1);
            function.XlabelPositions = new float[countPosition];
            for (int i = 0; i < countPosition; i++)
            {
                function.XlabelPositions[i] = (float)(unitLogTen_ms * i * divisor);
            }
            DataProperty = function.Pack();
        }
    }
}
