namespace TORDAVAN.UserClient.GOCL
{
    /// <summary>
    /// d and u have only getters; a, b, c and r are settable.
    /// </summary>
    public interface IHaveGOCLParameter
    {
        float a { get; set; }
        float b { get; set; }
        float c { get; set; }
        float d { get; }
        float u { get; }
        float r { get; set; }
        void ResetGOCLParameters();
    }
}
