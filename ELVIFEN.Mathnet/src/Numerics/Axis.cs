/*
 * Selects which fixed-axis rotation matrix the Numerics Rotate method builds.
 */
namespace ELVIFEN.Mathnet.Numerics
{
    public enum Axis
    {
        X, Y, Z
    }
}
