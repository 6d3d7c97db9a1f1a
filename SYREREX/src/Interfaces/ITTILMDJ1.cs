/*
 * Dispatch interface of TTILMDJ1, made of settings as properties and camera and stitching calls.
 * Every member except the five Grid methods has a TTILMD_ entry of the same name in the Commands
 * enum. For a property, that entry is followed by Get or Set, as Loop.PropGetSet reads it.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of TTILMDJ1.
    /// </summary>
    [ComVisible(true)]
    [Guid("7EC68FDB-9C85-4EB1-8DDB-326B4E476AE3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITTILMDJ1
    {
        /// <summary>
        /// On the DataProcessor side, Loop answers this command with true.
        /// </summary>
        bool ExtensionAvailable { get; }
        string CalibrationFolder { get; set; }
        string Id { get; set; }
        float StrayLightFactor { get; set; }
        float MarginLeft { get; set; }
        float MarginTop { get; set; }
        float MarginRight { get; set; }
        float MarginBottom { get; set; }
        float MaskedAreaLeft { get; set; }
        float MaskedAreaRight { get; set; }
        bool IsConnected { get; }
        /// <summary>
        /// Loop answers this command with the result of its TTILMD object's GetAvailableIDs.
        /// </summary>
        string[] GetAvailableIDs();
        void SetMargin(float left, float top, float right, float bottom);
        void SetMaskedArea(float left, float right);
        void SetGonioRange(float minH, float maxH, float minV, float maxV);
        void SetOffsets(float camHOffset, float camVOffset, float hOffset, float vOffset);
        /// <summary>
        /// Because positions is a ref array, the call may replace the caller's array, not only fill
        /// it.
        /// </summary>
        bool Initialize(int minExposure, int maxExposure, int averages, float modulationFrequency, bool modulationCorrection, float hFrom,
            float hTo, float hStep, float vFrom, float vTo, float vStep, bool horizontalOnly, ref float[,] positions);
        bool GetPicture();
        /// <summary>
        /// Returns the four range values through out parameters, alongside the bool.
        /// </summary>
        bool Stitching(out float minH, out float minV, out float maxH, out float maxV);
        bool PhotometerCorrection(float minPhotometerValue, float maxPhotometerValue);
        bool GetLID(ref float[,] lid);
        /// <summary>
        /// Only file and startintegrationtime are required; highdynfactor defaults to 3 and
        /// multipiccount to 1.
        /// </summary>
        int CaptureColorHighDyn(string file, double startintegrationtime, double highdynfactor = 3, int multipiccount = 1);
        /// <summary>
        /// Takes exactly the same parameters as Initialize.
        /// </summary>
        bool GridInitialize(int minExposure, int maxExposure, int averages, float modulationFrequency, bool modulationCorrection, float hFrom,
            float hTo, float hStep, float vFrom, float vTo, float vStep, bool horizontalOnly, ref float[,] positions);
        bool GridPicture();
        bool GridFinalize(out float minH, out float minV, out float maxH, out float maxV);
        bool GridPhotometerCorrection(float minPhotometerValue, float maxPhotometerValue);
        bool GridStitching(ref float[,] lid);
    }
}
