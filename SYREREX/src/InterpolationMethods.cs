using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// Interpolation methods offered to COM clients; InterpolationMethodMapping maps them to the
    /// methods of each backend.
    /// </summary>
    [ComVisible(true)]
    [Guid("5F0C6A2E-2D7B-4C1E-8E0A-3B9E4F1D7C62")]
    public enum InterpolationMethods
    {
        Linear = 0,
        Lagrange2ndOrder,
        Lagrange3rdOrder,
        Histogram,
        CubicSpline
    }
}
