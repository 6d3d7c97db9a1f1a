// Stand-in for the capture kinds of the TechnoTeam LabSoft wrapper.
namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public enum CaptureTypes
    {
        GREY
    }
}
