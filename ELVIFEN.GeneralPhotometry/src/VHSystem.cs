using System;
using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Automotive H-V system with angles (H, V): H is the horizontal angle about the vertical axis
    /// (positive right), V the elevation (positive up); the geometry of the B-beta system.
    /// </summary>
    public class VHSystem : BBetaSystem
    {
    }
}
