/*
 * Bundles a float shift value, two flags and an integer speed as public fields, all set together
 * by the single constructor.
 */
namespace TORDAVAN.General
{
  public class ScanShiftParameter
  {
    public float LastScanShift;
    public bool Vertical;
    public bool LowestRange;
    public int Speed;

    public ScanShiftParameter(float lastshift, bool lastvertical, bool lastlowestrange, int speed)
    {
      LastScanShift = lastshift;
      Vertical = lastvertical;
      LowestRange = lastlowestrange;
      Speed = speed;
    }
  }
}
