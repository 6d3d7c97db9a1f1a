/*
 * Converts screen areas between wall geometry, angle rectangles and headlamp pixel rectangles.
 * ComputeCameraAngleRect turns the calibrated wall corners into angles through one shared
 * AAlphaSystem and rounds the bounding rectangle. The other two methods carry a rectangle through
 * a perspective matrix supplied by the caller, either from angles to pixels or from pixels to
 * angles. Missing inputs give default-constructed rectangles instead of exceptions.
 */
using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.Tools.Math;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.L2I;
using OpenCvSharp;
using System;
using System.Linq;

namespace TORDAVAN.UserClient.Commands
{
	public static class ScreenHelper
	{
		static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public const double L2IDefaultResolution = 0.01; //default angle resolutions of L2I
		public const int L2IDefaultResultAngleRounding = 2; //default rounding after decimal point
		public const float MinHighDynStartRatio = 1.0f;
		public const float MaxHighDynStartRatio = 1e6f;


		/// <summary>
		/// Every ComputeCameraAngleRect call shares this plane system when it turns wall positions
		/// into angles.
		/// </summary>
		static ISystemOfPlanes coordinateSystem = new AAlphaSystem();

		/// <summary>
		/// Any exception is logged and the default Rect2f is returned. The headlamp methods below
		/// treat that default as no rectangle and return an empty result.
		/// </summary>
		public static Rect2f ComputeCameraAngleRect(
			WallGeometryCalibrationResult screenCalibration,
			double screendistance,
			double offsetx,
			double offsety,
			double angularresolution
			)
		{
			var resultAngleRect = new Rect2f();
			try
			{
				Point2f[] corners = screenCalibration.WallGeometry.GetCornerPoints(false);
				Point2f[] anglecorners = Imm2Ideg.WallPositionToAngles(coordinateSystem, corners, screendistance, -offsetx, -offsety).ToArray();
				Rect2f testborder = RectExtensions.FromCornerPoints(anglecorners);
				// The resolution is converted to decimal so the decimal places are counted on the
				// written value rather than on the binary double. A resolution of 0.01 pairs with
				// the default rounding of 2 declared above.
				int rounding = Rounding.GetNumberOfDecimalPlaces((decimal)angularresolution);
				resultAngleRect = testborder.RoundToInner(rounding);
			}
			catch (Exception exc)
			{
				Log.Error(exc.Message, exc);
			}
			return resultAngleRect;
		}

		/// <summary>
		/// Returns an empty Rect when the matrix is null or CropAngleRect is the default Rect2f.
		/// Otherwise the whole angle rectangle is transformed and rounded to integer pixels with
		/// RoundToInner.
		/// </summary>
		public static Rect ComputeHeadlampPixelRect(Rect2f CropAngleRect, double[,] HeadlampAnglesToHeadlampPixel)
		{
			if (HeadlampAnglesToHeadlampPixel != null)
			{
				if (CropAngleRect != new Rect2f())
				{
					Point2f CropPixelTopLeft = PointExtensions.TopLeft(CropAngleRect).PerspectiveTransform(HeadlampAnglesToHeadlampPixel);
					Point2f CropPixelTopRight = PointExtensions.TopRight(CropAngleRect).PerspectiveTransform(HeadlampAnglesToHeadlampPixel);
					Point2f CropPixelBottomRight = PointExtensions.BottomRight(CropAngleRect).PerspectiveTransform(HeadlampAnglesToHeadlampPixel);
					Point2f CropPixelBottomLeft = PointExtensions.BottomLeft(CropAngleRect).PerspectiveTransform(HeadlampAnglesToHeadlampPixel);
					Rect2f PixelTestBorder = CropAngleRect.PerspectiveTransform(HeadlampAnglesToHeadlampPixel);
					Rect PixelTestBorderRound = PixelTestBorder.RoundToInner();
					return PixelTestBorderRound;
				}
			}
			return new Rect();
		}

		/// <summary>
		/// Mirrors ComputeHeadlampPixelRect in the pixel-to-angle direction. The float result is
		/// returned without rounding, and a null matrix or a default pixelRect gives the default
		/// Rect2f.
		/// </summary>
		public static Rect2f ComputeHeadlampAngleRect(Rect2f pixelRect, double[,] HeadlampPixelToHeadlampAngle)
		{
			if (HeadlampPixelToHeadlampAngle != null)
			{
				if (pixelRect != new Rect2f())
				{
					Point2f CropAngleTopLeft = PointExtensions.TopLeft(pixelRect).PerspectiveTransform(HeadlampPixelToHeadlampAngle);
					Point2f CropAngleTopRight = PointExtensions.TopRight(pixelRect).PerspectiveTransform(HeadlampPixelToHeadlampAngle);
					Point2f CropAngleBottomRight = PointExtensions.BottomRight(pixelRect).PerspectiveTransform(HeadlampPixelToHeadlampAngle);
					Point2f CropAngleBottomLeft = PointExtensions.BottomLeft(pixelRect).PerspectiveTransform(HeadlampPixelToHeadlampAngle);
					Rect2f angleRect = pixelRect.PerspectiveTransform(HeadlampPixelToHeadlampAngle);
					return angleRect;
				}
			}
			return new Rect2f();
		}
	}
}
