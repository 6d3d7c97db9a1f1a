namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Steps of a ScreenImage run, reported as progress (step of Final) to the laboratory.
    /// </summary>
    public enum ScreenImagePhase
    {
        Start = 0,
        SetupCamera = 1,
        PerformMeasurement = 2,
        FinishMeasurement = 3,
        Final = 4,
    }
}
