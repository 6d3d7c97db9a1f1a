/*
 * Names the camera software choices: none, or one of two named packages.
 */
namespace TORDAVAN.ZensaVik.TechnoTeam
{
    public enum CameraSoftwareInterface
    {
        None,
        LIDChecker,
        LABSoft
    }
}
