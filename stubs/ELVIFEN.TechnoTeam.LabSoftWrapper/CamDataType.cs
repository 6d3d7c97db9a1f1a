// Stand-in for the LabSoft image buffer types of the TechnoTeam LabSoft wrapper.
namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public enum CamDataType
    {
        /// <summary>The luminance image of the last capture.</summary>
        CAM_DT_LID = 3
    }
}
