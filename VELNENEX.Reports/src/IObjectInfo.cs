using System.Drawing;

namespace VELNENEX.Reports
{
    /// <summary>
    /// An object that describes itself for a region of a chart (tooltip text); null when it has
    /// nothing to say for the region.
    /// </summary>
    public interface IObjectInfo
    {
        string GetInfo(RectangleF worldRect);
    }
}
