using VELNENEX.Core;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Devices
{
    public interface IProjectCutOffLines
    {
        void DisplayCutOffLine(ObjectID cutoffDisplaytype);
        /// <summary>
        /// offsetx, offsety and scale are all float, so their order must be kept at every call.
        /// </summary>
        void SetOffsetAndScale(float offsetx, float offsety, float scale);
        ObjectID DisplayingObject { get; }
        void ClearDisplay();
    }
}
