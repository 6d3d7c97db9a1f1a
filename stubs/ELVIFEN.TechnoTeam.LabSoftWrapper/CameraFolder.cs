// Stand-in for the camera calibration folder listing of the TechnoTeam LabSoft wrapper: one
// folder per camera, holding one folder per lens.
using System.Collections.Generic;

namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public class CameraFolder
    {
        public string CameraName { get; set; }

        public List<LensFolder> LensFolders { get; } = new List<LensFolder>();
    }
}
