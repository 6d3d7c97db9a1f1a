/*
 * Acts as a COM-visible proxy: each property and method forwards its request to a separate helper
 * executable over an anonymous pipe and returns the reply. Every exchange writes a command code
 * first, then any arguments, and queries then read one typed reply. Getters turn a failed write or
 * read into false, an empty string or array, or zero. Initialize, GetPicture, Stitching,
 * PhotometerCorrection and GetLID also catch exceptions, log them and return false, and
 * CaptureColorHighDyn reports failure as -99. The Grid-prefixed methods are aliases of these
 * calls.
 */
using System;
using System.Runtime.InteropServices;
using ZALDEDEX;
using ZALDEDEX.WinForms;
using SYREREX.DataProcessor;
using System.Collections.Generic;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAOBase), typeof(ITTILMDJ1))]
    [Guid("A8435716-0657-4B99-9402-7078EDCC2C50")]
    public sealed class TTILMDJ1 : AOBase, ITTILMDJ1
    {
        /// <summary>
        /// Resolved once per process: the helper executable is looked for in the folder of the
        /// assembly that contains this class.
        /// </summary>
        private static readonly string TTHelperEXE = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "SYREREX.DataProcessor.exe");
        private AnonymousPipe _pipe;
        /// <summary>
        /// Created on first use and then reused, so the helper is only started when a member first
        /// needs it; every member below goes through this one pipe.
        /// </summary>
        private AnonymousPipe Pipe  { get { if (_pipe == null) { _pipe = new AnonymousPipe(true, TTHelperEXE, string.Empty); } return _pipe; } }

        /// <summary>
        /// Get pattern used throughout: write the command, then read the typed reply; if either
        /// step fails, the short-circuit yields the default (false here) instead of a value.
        /// </summary>
        public bool ExtensionAvailable  { get { bool s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_ExtensionAvailable) && Pipe.Read(out s) ? s : false; } }

        /// <summary>
        /// Properties that send a Get or Set marker after the command share one command code for
        /// both directions; setters write the command, Set and the value in one call and ignore
        /// whether it succeeded.
        /// </summary>
        public string CalibrationFolder
        {
            get { string s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_CalibrationFolder, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : string.Empty; }
            set { Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_CalibrationFolder, DataProcessor.Commands.Set, value); }
        }
        public string Id
        {
            get { string s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_Id, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : string.Empty; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_Id, DataProcessor.Commands.Set, value); }
        }
        /// <summary>
        /// Numeric getters return 0f on failure, which a caller cannot tell apart from a real zero
        /// reply.
        /// </summary>
        public float StrayLightFactor
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_StrayLightFactor, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_StrayLightFactor, DataProcessor.Commands.Set, value); }
        }
        public float MarginLeft
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginLeft, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginLeft, DataProcessor.Commands.Set, value); }
        }
        public float MarginTop
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginTop, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginTop, DataProcessor.Commands.Set, value); }
        }
        public float MarginRight
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginRight, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginRight, DataProcessor.Commands.Set, value); }
        }
        public float MarginBottom
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginBottom, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MarginBottom, DataProcessor.Commands.Set, value); }
        }
        public float MaskedAreaLeft
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MaskedAreaLeft, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MaskedAreaLeft, DataProcessor.Commands.Set, value); }
        }
        public float MaskedAreaRight
        {
            get { float s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MaskedAreaRight, DataProcessor.Commands.Get) && Pipe.Read(out s) ? s : 0f; }
            set {  Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_MaskedAreaRight, DataProcessor.Commands.Set, value); }
        }

        public bool IsConnected  { get { bool s; return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_IsConnected) && Pipe.Read(out s) ? s : false; } }

        /// <summary>
        /// An empty array, not null, is returned when the request or the reply fails.
        /// </summary>
        public string[] GetAvailableIDs()
        {
            return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_GetAvailableIDs) && Pipe.Read(out string[] s) ? s : new string[] { };
        }
        /// <summary>
        /// The payload is sent only after the command was written, as one float array in the order
        /// left, top, right, bottom; no reply is read and the result of the second write is
        /// dropped.
        /// </summary>
        public void SetMargin(float left, float top, float right, float bottom)
        {
            if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_SetMargin)) { Pipe.Write(new float[] { left, top, right, bottom }); }
        }
        public void SetMaskedArea(float left, float right)
        {
            if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_SetMaskedArea)) { Pipe.Write(new float[] { left, right }); }
        }
        /// <summary>
        /// Same command-then-array pattern; the helper receives minH, maxH, minV, maxV in that
        /// order, which differs from the order of Stitching's reply.
        /// </summary>
        public void SetGonioRange(float minH, float maxH, float minV, float maxV)
        {
            if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_SetGonioRange)) { Pipe.Write(new float[] { minH, maxH, minV, maxV }); }
        }
        public void SetOffsets(float camHOffset, float camVOffset, float hOffset, float vOffset)
        {
            if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_SetOffsets)) { Pipe.Write(new float[] { camHOffset, camVOffset, hOffset, vOffset }); }
        }

        /// <summary>
        /// positions is cleared first so callers see null if the exchange fails before the helper
        /// replies.
        /// </summary>
        public bool Initialize(int minExposure, int maxExposure, int averages, float modulationFrequency, bool modulationCorrection, float hFrom,
    float hTo, float hStep, float vFrom, float vTo, float vStep, bool horizontalOnly, ref float[,] positions)
        {
            positions = null;
            try
            {
                //sent complete Initialize to helper exe
                Logger.Log.Debug("Pipe.Write(DataProcessor.Commands.TTILMD_Initialize)");
                if (!Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_Initialize)) return false;
                Logger.Log.Debug("Create Parameter List");
                // The twelve arguments travel as one untyped list in the order of the signature;
                // that position is all that identifies each value, so any change here must be
                // matched by the helper.
                var __parameters = new System.Collections.Generic.List<object>
                {
                    minExposure, maxExposure, averages, modulationFrequency, modulationCorrection,
                    hFrom, hTo, hStep, vFrom, vTo, vStep, horizontalOnly
                };
                Logger.Log.Debug("Pipe.Write(Parameter List...)");
                if (!Pipe.Write(__parameters)) return false;
                Logger.Log.Debug("Pipe.Read(out positions)");
                return Pipe.Read(out positions);
            }
            catch (Exception ex) { Logger.Log.Error($"GridInitialize {ex.Message}"); log4net.LogManager.Flush(500); }
            // Reached only after an exception, which has been logged and the log flushed with a
            // 500 ms limit.
            return false;
        }
        public bool GetPicture()
        {
            try
            {
                // The helper's string reply is read to complete the exchange but not used; success
                // means both the write and the read worked.
                return Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_GetPicture) && Pipe.Read(out string s);
            }
            catch (Exception ex) { Logger.Log.Error($"GridPicture {ex.GetType().Name}: {ex.Message}"); }
            return false;
        }
        public bool Stitching(out float minH, out float minV, out float maxH, out float maxV)
        {
            // Outputs are zeroed up front, so a failed command write or an exception leaves them
            // all at 0.
            minH = 0f; maxH = 0f; minV = 0f; maxV = 0f;
            try
            {
                if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_Stitching))
                {
                    // The reply holds four values in the order minH, minV, maxH, maxV; for example
                    // { -90, -30, 90, 30 } gives minH -90, minV -30, maxH 90 and maxV 30.
                    Pipe.Read(out float[] __minmax_vertical_horizontal);
                    minH = __minmax_vertical_horizontal[0];
                    minV = __minmax_vertical_horizontal[1];
                    maxH = __minmax_vertical_horizontal[2];
                    maxV = __minmax_vertical_horizontal[3];

                    return true;
                }
            }
            catch (Exception ex) { Logger.Log.Error($"Stitching {ex.Message}"); }
            return false;
        }
        public bool PhotometerCorrection(float minPhotometerValue, float maxPhotometerValue)
        {
            try
            {
                if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_PhotometerCorrection))
                {
                    // No reply is read: the outcome is only whether the two bounds could be
                    // written.
                    return Pipe.Write(new float[] { minPhotometerValue, maxPhotometerValue });
                }
            }
            catch (Exception ex) { Logger.Log.Error($"GridPhotometerCorrection {ex.Message}"); }
            return false;
        }

        public bool GetLID(ref float[,] lid)
        {
            // Unlike Initialize, the output starts as an empty 0 by 0 array rather than null, so
            // callers get an empty array when the command cannot be written.
            lid = new float[0, 0];
            try
            {
                if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_GetLID))
                {
                    return Pipe.Read(out lid);
                }
            }
            catch (Exception ex) { Logger.Log.Error($"GridStitching {ex.Message}, "); }
            return false;
        }
        /// <summary>
        /// Returns the helper's integer result, or -99 when the command or its parameters could not
        /// be written or no result could be read.
        /// </summary>
        public int CaptureColorHighDyn(string file, double startintegrationtime, double highdynfactor = 3, int multipiccount = 1)
        {
            int res;
            // The file name and the three numbers go in one write after the command; with the
            // defaults the helper receives a factor of 3 and one picture.
            if (Pipe.Write(SYREREX.DataProcessor.Commands.TTILMD_CaptureColorHighDyn) && Pipe.Write(file, startintegrationtime, highdynfactor, multipiccount))
            {
                // A failed read also yields -99 but, unlike a failed write, is not logged.
                if (!Pipe.Read(out res)) res = -99;
            }
            else
            {
                Logger.Log.Error($"CaptureColorHighDyn - can't sent command or parameters to DataProcessor");
                res = -99;
            }
            return res;
        }
        /// <summary>
        /// The Grid-prefixed members are aliases that forward to the methods above with unchanged
        /// arguments and results.
        /// </summary>
        public bool GridInitialize(int minExposure, int maxExposure, int averages, float modulationFrequency, bool modulationCorrection, float hFrom,
    float hTo, float hStep, float vFrom, float vTo, float vStep, bool horizontalOnly, ref float[,] positions)
        { return Initialize(minExposure, maxExposure, averages, modulationFrequency, modulationCorrection, hFrom, hTo, hStep, vFrom, vTo, vStep, horizontalOnly, ref positions); }
        public bool GridPicture()
        { return GetPicture(); }
        public bool GridFinalize(out float minH, out float minV, out float maxH, out float maxV) { return Stitching(out minH, out minV, out maxH, out maxV); }
        public bool GridPhotometerCorrection(float minPhotometerValue, float maxPhotometerValue) { return PhotometerCorrection(minPhotometerValue, maxPhotometerValue); }
        public bool GridStitching(ref float[,] lid)
        { return GetLID(ref lid); }
    }
}
