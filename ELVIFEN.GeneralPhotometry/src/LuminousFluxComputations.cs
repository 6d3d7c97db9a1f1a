namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// How a system of planes integrates a luminous intensity distribution to a luminous flux.
    /// </summary>
    public enum LuminousFluxComputations
    {
        /// <summary>
        /// In the angles of the system the distribution was measured in (the calibration
        /// system): each value weighted with the solid angle of its cell (DIN 5032).
        /// </summary>
        UseCaliSystem,

        /// <summary>
        /// Each cell between four neighbouring grid points counts with the mean of its four
        /// corner values times its solid angle.
        /// </summary>
        byUsingMeanLuminance
    }
}
