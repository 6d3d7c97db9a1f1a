namespace VELNENEX.Core
{
    /// <summary> objects of this kind are exported completely (view export) </summary>
    public interface IExportComplete
    {
    }
}
