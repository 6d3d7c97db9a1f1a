/*
 * Turns a status ID into display text: two IDs defined here get fixed messages, and every other ID
 * goes to ID._ToString.
 */
using VELNENEX.Core;
using VELNENEX.Core.Status;

namespace TORDAVAN.UserClient.Devices
{
  public abstract class LaborStatus : ID
  {
    public static readonly ObjectID WaitForMeasureDevice = new ObjectID("884084e6-6353-4e63-baea-bb439e6daf6a");
    public static readonly ObjectID ErrorSymmetry = new ObjectID("3075592c-83cc-434b-ab13-2e36435a7ee0");

    /// <summary>
    /// The local IDs are checked first, so they take precedence over the base mapping. For example,
    /// ErrorSymmetry returns the symmetry message, and any other ID falls through.
    /// </summary>
    public static string _ToString(ObjectID statusID)
    {
      if (statusID.Equals(WaitForMeasureDevice))
        return "WaitForMeasureDeviceToGetReady";
      if (statusID.Equals(ErrorSymmetry))
        return "Error in calculation of symmetric maximum";
      return ID._ToString(statusID);
    }
  }
}
