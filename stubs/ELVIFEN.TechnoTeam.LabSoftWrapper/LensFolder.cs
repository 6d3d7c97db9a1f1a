// Stand-in for a lens calibration folder of the TechnoTeam LabSoft wrapper.
namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public class LensFolder
    {
        public string CameraName { get; set; }

        public string LensName { get; set; }

        public string Path { get; set; }
    }
}
