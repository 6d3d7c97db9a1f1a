using MathNet.Numerics.LinearAlgebra;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Placement of the luminaire (headlamp) in the world: homogeneous 4x4 transforms between the
    /// luminaire frame and the world frame. Both are the identity until set.
    /// </summary>
    public static class Luminaire
    {
        private static Matrix<double> _luminaireToWorld = Matrix<double>.Build.DenseIdentity(4);

        public static Matrix<double> LuminaireToWorldCoordinateSystem
        {
            get { return _luminaireToWorld; }
            set { _luminaireToWorld = value; }
        }

        public static Matrix<double> WorldToLuminaireCoordinateSystem
        {
            get { return _luminaireToWorld.Inverse(); }
        }
    }
}
