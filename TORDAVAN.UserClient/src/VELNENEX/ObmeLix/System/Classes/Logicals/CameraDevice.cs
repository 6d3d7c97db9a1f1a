/*
 * An empty class with no state and only a parameterless constructor.
 */
namespace VELNENEX.ObmeLix.System.Classes.Logicals
{
    public class CameraDevice
    {
        public CameraDevice()
        {
        }
    }
}
