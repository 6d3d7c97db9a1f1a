namespace SYREREX.DataProcessor
{
    /// <summary>
    /// The commands that TTILMDJ1 (client, this assembly) writes to the pipe of
    /// SYREREX.DataProcessor.exe (server, part 008, TTILMD.cs) and that the server dispatches on:
    /// one name for each command, used by both sides. A property command is followed by Get (the
    /// server answers with the value) or Set and the value (no answer).
    /// </summary>
    public enum Commands
    {
        Get,
        Set,

        TTILMD_ExtensionAvailable,
        TTILMD_CalibrationFolder,
        TTILMD_Id,
        TTILMD_StrayLightFactor,
        TTILMD_MarginLeft,
        TTILMD_MarginTop,
        TTILMD_MarginRight,
        TTILMD_MarginBottom,
        TTILMD_MaskedAreaLeft,
        TTILMD_MaskedAreaRight,
        TTILMD_IsConnected,
        TTILMD_GetAvailableIDs,
        TTILMD_SetMargin,
        TTILMD_SetMaskedArea,
        TTILMD_SetGonioRange,
        TTILMD_SetOffsets,
        TTILMD_Initialize,
        TTILMD_GetPicture,
        TTILMD_Stitching,
        TTILMD_PhotometerCorrection,
        TTILMD_GetLID,
        TTILMD_CaptureColorHighDyn
    }
}
