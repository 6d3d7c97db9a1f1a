/*
 * Contract for image operators: one Mat in, a list of Mats out.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ELVIFEN.Camera
{
    public interface IOperator
    {
        List<Mat> Run(Mat image);
    }
}
