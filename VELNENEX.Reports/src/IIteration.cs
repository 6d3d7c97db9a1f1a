namespace VELNENEX.Reports
{
    /// <summary>
    /// Marks an object over which a report Iteration repeats its elements.
    /// </summary>
    public interface IIteration
    {
    }
}
