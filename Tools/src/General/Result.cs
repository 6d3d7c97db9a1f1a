namespace Tools.General
{
    /// <summary>
    /// Base of the device and measurement results: a status code that the derived types carry
    /// along with their values.
    /// </summary>
    public class Result
    {
        public int Status;

        public Result(int status)
        {
            Status = status;
        }
    }
}
