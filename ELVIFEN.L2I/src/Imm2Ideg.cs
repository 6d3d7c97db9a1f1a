using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Raytracing;
using ELVIFEN.L2I.Calibrations;
using ELVIFEN.Mathnet.Numerics;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.Tools.Data;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ELVIFEN.L2I
{
	/// <summary>
	/// Holds only static members; the state it keeps is the CoordinateSystem instance and the
	/// single-entry map cache declared below.
	/// </summary>
	public static class Imm2Ideg
	{
		/// <summary>
		/// Logger named after the declaring type; every catch in this class logs through it instead
		/// of rethrowing, so callers see failures only as null, default or partly filled results.
		/// </summary>
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Backing field for CoordinateSystem; it stays null until the property is first read.
		/// </summary>
		private static ISystemOfPlanes _coordinatesystem;
		/// <summary>
		/// Default angle system for the overloads that take no ISystemOfPlanes: an AAlphaSystem
		/// created on first read and then kept, since nothing in this class replaces it.
		/// </summary>
		public static ISystemOfPlanes CoordinateSystem
		{
			get
			{
				if (_coordinatesystem == null)
				{
					_coordinatesystem = new AAlphaSystem();
				}
				return _coordinatesystem;
			}
		}

		/// <summary>
		/// Single-slot cache of the last inputs and the remap maps they produced, shared by the
		/// Convert overloads. A call whose inputs equal the stored ones reuses lastmap_x and
		/// lastmap_y; a successful call stores its own inputs and maps, replacing the previous
		/// entry.
		/// </summary>
		private static Size lastimagesize = default;
		private static Rect2d lastwallrect = default;
		private static double lastdistance = default;
		private static float lastangularresolution = default;
		/// <summary>
		/// Remap maps stored with the inputs above; lastmap_x holds source column positions and
		/// lastmap_y source row positions, both CV_32FC1 when filled by the ray-tracing overload.
		/// </summary>
		private static Mat lastmap_x = null;
		private static Mat lastmap_y = null;
		private static ELVIFEN.GeneralPhotometry.Raytracing.Surface lastsurface = null;
		private static ELVIFEN.GeneralPhotometry.Raytracing.Vector lastheadlampposition = null;
		private static ELVIFEN.GeneralPhotometry.Raytracing.Vector lastheadlamporientation = null;

		/// <summary>
		/// Builds an angle-grid image from a wall photo by ray tracing: each output pixel stands
		/// for a pair of angles, which become a ray from the headlamp position that is intersected
		/// with the wall surface, and the hit point's UV coordinates are scaled to a source pixel.
		/// The resulting maps go to Cv2.Remap. scheinwerferorientierung_in_m takes part only in the
		/// cache comparison and the cache entry.
		/// </summary>
		public static Mat Convert(Mat wallimage, ELVIFEN.GeneralPhotometry.Raytracing.Surface wall_in_m, ELVIFEN.GeneralPhotometry.Raytracing.Vector scheinwerferposition_in_m, ELVIFEN.GeneralPhotometry.Raytracing.Vector scheinwerferorientierung_in_m, float angularresolution = 0.01f)
		{
			Log.Info("Starting Imm2Ideg.Convert");

			var sourceresolution = wallimage.Size();

			// The four UV corners of the wall surface, (0,0), (0,1), (1,1) and (1,0), are
			// converted to angles in CoordinateSystem; their bounding box becomes the angle range
			// that the output image covers.
			var imageborderpoints = new[]
			{
				new Point2d(0, 0),
				new Point2d(0, 1),
				new Point2d(1, 1),
				new Point2d(1, 0),
			}.Cast<Point2d>().Select(
				uvpoint => RelativeUVToCoordinateSystemAngle(wall_in_m, uvpoint, CoordinateSystem)
			).ToArray();

			// The Rect2d is built as (min X, min Y, span X, span Y), so the variables named right
			// and top hold spans, not edges. Example: corner X angles -4, -3.5, 3 and 2.5 give
			// left -4 and right 3 - (-4) = 7.
			var left = imageborderpoints.Select(p => p.X).Min();
			var right_end = imageborderpoints.Select(p => p.X).Max();
			var right = right_end - left;

			var bottom = imageborderpoints.Select(p => p.Y).Min();
			var top_end = imageborderpoints.Select(p => p.Y).Max();
			var top = top_end - bottom;

			var angleRect = new Rect2d(left, bottom, right, top);
			// Pixel counts are the span divided by the resolution, rounded up, plus one. Example:
			// a span of 2.5 at resolution 0.5 gives ceil(5) + 1 = 6 columns.
			var widthpixelcount = (int)(Math.Ceiling((double)right / angularresolution) + 1);
			var heightpixelcount = (int)(Math.Ceiling((double)top / angularresolution) + 1);
			var anglesize = new Size(widthpixelcount, heightpixelcount);

			// Progress bookkeeping repeated in every loop of this class: pixelsteps is one
			// hundredth of the pixel count, at least 1, and a report goes out each time counter
			// passes the next multiple. Example: 250000 pixels give pixelsteps 2500; at counter
			// 2501 the reported fraction is Tools.Math.Rounding.Round(2502 / 250000, 2), about
			// 0.01, logged as 1%.
			int counter = 0;
			double totalpixels = (anglesize.Width * anglesize.Height);
			double percentage = 0;
			int percentageprecision = 2;
			var d = 1 / Math.Pow(10, percentageprecision);
			int pixelsteps = Math.Max(1, (int)(d * totalpixels));
			int nextnotificationstep = pixelsteps;

			Mat map_x = null;
			Mat map_y = null;

			// Cache hit test: image size, surface, headlamp position, headlamp orientation and
			// resolution must all equal the stored values, the surface and vectors compared with
			// ==. On a hit the stored maps are reused and the ray tracing is skipped; the angle
			// range and counts above are still computed.
			if (wallimage.Size() == lastimagesize && wall_in_m == lastsurface && scheinwerferposition_in_m == lastheadlampposition && scheinwerferorientierung_in_m == lastheadlamporientation && angularresolution == lastangularresolution)
			{
				if (lastmap_x != null)
				{
					map_x = lastmap_x;
				}
				if (lastmap_y != null)
				{
					map_y = lastmap_y;
				}
			}
			else
			{
				// Fresh CV_32FC1 maps of the angle-grid size; the row index is the vertical angle
				// pixel v and the column the horizontal pixel h.
				map_x = new Mat(anglesize, MatType.CV_32FC1);
				map_y = new Mat(anglesize, MatType.CV_32FC1);
				// Both branches do the same per-pixel work; the parallel one runs columns and rows
				// through nested Parallel.For loops capped at L2I.Cores, each iteration writing
				// only its own map cell.
				if (L2I.Multithreading)
				{
					Parallel.For(0, widthpixelcount, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (h) =>
					{
						Parallel.For(0, heightpixelcount, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (v) =>
						{
							// Output pixel (h, v) to angles over the angle box: X grows with h
							// from RectExtensions.Left, while for Y pixel 0 gives
							// RectExtensions.Top(rect) plus the full height and larger v moves
							// toward RectExtensions.Top(rect).
							var anglePoint = new Point2d(MapPixelOnRectX(angleRect, h, widthpixelcount), MapPixelOnRectY(angleRect, v, heightpixelcount));

							float anglePointX = (float)anglePoint.X;
							float anglePointY = (float)anglePoint.Y;

							// The Y angle is passed first and X second, the reverse of the Point2d
							// order; AnglesToWallPosition makes the same swap when it calls
							// GetVector.
							var a = new double[] { anglePointY, anglePointX };

							// The direction comes out in the luminaire frame and is moved into the
							// world frame, the frame of the headlamp position and of wall_in_m,
							// before a ray is built from them.
							var polar2Vector_in_lum = CoordinateSystem.GetVector(a[0], a[1]);
							var polar2Vector_in_m = CoordinateTransformation.Transform(polar2Vector_in_lum, Luminaire.LuminaireToWorldCoordinateSystem);
							var raytracing_strahl = new ELVIFEN.GeneralPhotometry.Raytracing.Ray((ELVIFEN.GeneralPhotometry.Raytracing.Point)scheinwerferposition_in_m, new ELVIFEN.GeneralPhotometry.Raytracing.Vector(polar2Vector_in_m.ToArray()));

							var t = 0d;
							// Intersection of that ray with the wall surface; the ray parameter t
							// is not read afterwards.
							var hitpoint = raytracing_strahl.IntersectWith(wall_in_m, out t, true);

							// UV of the hit point on the wall face, scaled by the photo's width
							// and height into source pixel coordinates. Example: uv (0.25, 0.5) on
							// a 2000×1000 photo gives source position (500, 500).
							var uv = wall_in_m.GetUVfromPointInFace(hitpoint);

							var posx = (float)(uv[0] * sourceresolution.Width);
							var posy = (float)(uv[1] * sourceresolution.Height);

							// Mat.Set takes (row, column), so the value for angle pixel (h, v)
							// lands at row v, column h, the layout Cv2.Remap expects.
							map_x.Set(v, h, posx);
							map_y.Set(v, h, posy);

							{
								// Same progress step as described at the top of the method, here
								// inside the per-pixel body.
								counter++;
								if (counter > nextnotificationstep)
								{
									while (counter > nextnotificationstep)
									{
										nextnotificationstep += pixelsteps;
									}
									percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
									Log.Debug("percentage(Imm2Ideg.Convert)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
									GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(Imm2Ideg.Convert)={(percentage * 100)}%", percentage));
								}
							}
						});
					});
				}
				else
				{
					// Sequential branch; identical to the parallel body above, pixel for pixel.
					for (int h = 0; h < widthpixelcount; h++)
					{
						for (int v = 0; v < heightpixelcount; v++)
						{
							var anglePoint = new Point2d(MapPixelOnRectX(angleRect, h, widthpixelcount), MapPixelOnRectY(angleRect, v, heightpixelcount));

							float anglePointX = (float)anglePoint.X;
							float anglePointY = (float)anglePoint.Y;

							var a = new double[] { anglePointY, anglePointX };

							var polar2Vector_in_lum = CoordinateSystem.GetVector(a[0], a[1]);
							var polar2Vector_in_m = CoordinateTransformation.Transform(polar2Vector_in_lum, Luminaire.LuminaireToWorldCoordinateSystem);
							var raytracing_strahl = new ELVIFEN.GeneralPhotometry.Raytracing.Ray((ELVIFEN.GeneralPhotometry.Raytracing.Point)scheinwerferposition_in_m, new ELVIFEN.GeneralPhotometry.Raytracing.Vector(polar2Vector_in_m.ToArray()));

							var t = 0d;
							var hitpoint = raytracing_strahl.IntersectWith(wall_in_m, out t, true);

							var uv = wall_in_m.GetUVfromPointInFace(hitpoint);

							var posx = (float)(uv[0] * sourceresolution.Width);
							var posy = (float)(uv[1] * sourceresolution.Height);

							map_x.Set(v, h, posx);
							map_y.Set(v, h, posy);

							{
								counter++;
								if (counter > nextnotificationstep)
								{
									while (counter > nextnotificationstep)
									{
										nextnotificationstep += pixelsteps;
									}
									percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
									Log.Debug("percentage(Imm2Ideg.Convert)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
									GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(Imm2Ideg.Convert)={(percentage * 100)}%", percentage));
								}
							}
						}
					}
				}
			}

			// Remap output: each angle pixel takes the linearly interpolated wall-photo value at
			// (map_x, map_y), and positions outside the photo get the constant border value.
			// OpenCV gives the output the maps' size and wallimage's type, whatever type the
			// preallocated Mat had.
			Mat imagenew = null;
			try
			{
				imagenew = new Mat(anglesize, MatType.CV_64FC1);
				Cv2.Remap(wallimage, imagenew, map_x, map_y, InterpolationFlags.Linear, BorderTypes.Constant);
				var max = imagenew.Max();

				// Inputs and maps are stored only after the remap succeeded, so a throwing call
				// leaves the previous cache entry in place.
				lastimagesize = wallimage.Size();
				lastsurface = wall_in_m;
				lastheadlampposition = scheinwerferposition_in_m;
				lastheadlamporientation = scheinwerferorientierung_in_m;
				lastangularresolution = angularresolution;
				lastmap_x = map_x;
				lastmap_y = map_y;
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"Imm2Ideg.Convert finished", 1));
				Log.Info("Imm2Ideg.Convert finished");
			}
			catch (Exception ex)
			{
				// On failure the error is logged and whatever imagenew holds is returned: null if
				// allocation failed, otherwise a Mat not filled by the remap.
				Log.Error(ex.Message, ex);
			}
			return imagenew;
		}

		/// <summary>
		/// Forward conversion with a finished headlamp calibration: remaps the wall photo with the
		/// calibration's MapX and MapY and, when calibration.Crop is set, cuts out CropRect.
		/// Returns null when the calibration is not valid; other failures are only logged.
		/// </summary>
		public static Mat Convert(Mat wallimage, HeadlampCalibrationResult calibration, bool setoutsidetozero = true)
		{
			Mat converted = null;
			if (calibration.ValidCalibration)
			{
				var map0 = calibration.MapX;
				if (map0 != null)
				{
					var map1 = calibration.MapY;
				}

				try
				{
					{
						var targetsize_error = wallimage.Size() != calibration.WallGeometryCalibration.WallImageSize;
						// Delegates to the map overload; the photo is expected to have the
						// calibration's WallImageSize, though a different size is not rejected.
						converted = Convert(wallimage, calibration.TargetSize, calibration.WallGeometryCalibration.WallImageSize, (Mat)calibration.MapX, (Mat)calibration.MapY);
					}

					if (calibration.Crop)
					{
						// SubMat returns a view sharing memory with the full remapped image rather
						// than a copy, and it throws if CropRect lies outside that image.
						converted = converted.SubMat(calibration.CropRect);
					}
					else
					{
						setoutsidetozero = false;
						if (setoutsidetozero)
						{
							var mask = new Mat(calibration.TargetSize.Height, calibration.TargetSize.Width, MatType.CV_64FC1, new Scalar(0));
							var anglerect_coordinates = calibration.UsefulAngleRect;
							if (anglerect_coordinates.Width + anglerect_coordinates.Height > 0)
							{
								var anglerect_pixel_points = anglerect_coordinates.GetCornerPoints(true).PerspectiveTransform(calibration.HeadlampAnglesToHeadlampPixel, false).ToArray();

								int startx = (int)Math.Floor(anglerect_pixel_points.Select(p => p.X).Min());
								int finishx = (int)Math.Floor(anglerect_pixel_points.Select(p => p.X).Max());
								int starty = (int)Math.Floor(anglerect_pixel_points.Select(p => p.Y).Min());
								int finishy = (int)Math.Floor(anglerect_pixel_points.Select(p => p.Y).Max());

								var innerrect = new Rect(startx, starty, finishx - startx, finishy - starty);

								mask.Rectangle(innerrect, new Scalar(1), -1);
								if (L2I.SaveImages)
								{
									mask.ToColorByteImage(1, true).SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "mask.png"));
								}

								var canvas = new Rect(0, 0, calibration.TargetSize.Width, calibration.TargetSize.Height);
								var outerrects = new Rect[]
								{
									new Rect(0, 0, startx, canvas.Height),
									new Rect(finishx, 0, canvas.Width, canvas.Height),
									new Rect(0, 0, canvas.Width, starty),
									new Rect(0, finishy, canvas.Width, canvas.Height)
								};
								for (int i = 0; i < outerrects.Length; i++)
								{
									converted.Rectangle(outerrects[i], new Scalar(0), -1);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message, ex);
				}
			}
			else
			{
				Log.Warn("No valid headlamp calibration");
			}
			return converted;
		}

		/// <summary>
		/// Applies precomputed maps: output pixel (x, y) takes the linearly interpolated wall-photo
		/// value at (mapX(y, x), mapY(y, x)). Positions outside the photo are filled by mirrored
		/// reflection of the border (Reflect101) instead of zeros. OpenCV sizes the result after
		/// the maps and types it after the photo; targetSize only sizes the preallocated Mat.
		/// </summary>
		public static Mat Convert(Mat wallimage, Size targetSize, Size wallImageSize, Mat mapX, Mat mapY)
		{
			Mat imagenew = null;
			try
			{
				var targetsize_error = wallimage.Size() != wallImageSize;
				imagenew = new Mat(targetSize, MatType.CV_64FC1);
				Cv2.Remap(wallimage, imagenew, mapX, mapY, InterpolationFlags.Linear, BorderTypes.Reflect101);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return imagenew;
		}

		/// <summary>
		/// Treats wallpoint as a fractional (column, row) index into map_x and map_y and
		/// interpolates both maps bilinearly there. The maps come only from the shared cache, so a
		/// result needs the cache fields to match these inputs and to hold maps.
		/// </summary>
		public static Point2f Convert(Point2f wallpoint, Size wallimagesize, Rect2d wallrect, double distance, float angularresolution = 0.01f, double wallpixelspermeter = 1000)
		{
			// A default wall rectangle is centred on the origin with size pixels /
			// wallpixelspermeter. Example: a 2000×1000 image at 1000 pixels per metre gives
			// Rect2d(-1, -0.5, 2, 1).
			if (wallrect == default)
			{
				var wallSize = wallimagesize.ToSize2d();
				wallrect = new Rect2d(-wallSize.Width / (wallpixelspermeter * 2), -wallSize.Height / (wallpixelspermeter * 2), wallSize.Width / wallpixelspermeter, wallSize.Height / wallpixelspermeter);
			}
			var targetsize = wallimagesize;
			// Wall rectangle to angle rectangle at the given distance, snapped by Round to the
			// angular resolution; the counts below truncate rather than round up. Example: an
			// angle width of 2.5 at resolution 0.5 gives (int)5 + 1 = 6 columns.
			var anglerects = WallPositionToAngles(CoordinateSystem, wallrect, distance).Round(angularresolution);
			var anglerect = anglerects;
			int widthpixelcount = (int)(anglerect.Width / angularresolution) + 1;
			int heightpixelcount = (int)(anglerect.Height / angularresolution) + 1;
			var anglesize = new Size(widthpixelcount, heightpixelcount);

			{
				var ps = new Tuple<int, int>[]
				{
					new Tuple<int, int>(0, 0),
					new Tuple<int, int>(widthpixelcount - 1, 0),
					new Tuple<int, int>(widthpixelcount - 1, heightpixelcount - 1),
					new Tuple<int, int>(0, heightpixelcount - 1),
					new Tuple<int, int>(widthpixelcount / 2, heightpixelcount / 2),
				};
				var testpoints = new Tuple<float, float>[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					float anglePointX = MapPixelOnRectX(anglerect, ps[i].Item1, widthpixelcount);
					float anglePointY = MapPixelOnRectY(anglerect, ps[i].Item2, heightpixelcount);

					var aa = new Point2f(anglePointX, anglePointY);

					var bb = AnglesToWallPosition(CoordinateSystem, aa, distance);

					var testpoint_x = (float)MapRectOnPixelX(wallrect, bb.X, targetsize.Width);
					var testpoint_y = (float)MapRectOnPixelY(wallrect, bb.Y, targetsize.Height);

					testpoints[i] = new Tuple<float, float>(testpoint_x, testpoint_y);
				}
			}

			Mat map_x = null;
			Mat map_y = null;
			Point2f retval = default;
			// Only a cache hit supplies maps here; without one map_x stays null, the SubMat call
			// below throws into the catch and default(Point2f) is returned.
			if (wallimagesize == lastimagesize && wallrect == lastwallrect && distance == lastdistance && angularresolution == lastangularresolution)
			{
				if (lastmap_x != null)
				{
					map_x = lastmap_x;
				}
				if (lastmap_y != null)
				{
					map_y = lastmap_y;
				}
			}
			try
			{
				// Integer neighbours around the point; when a coordinate is already whole, Floor
				// and Ceiling coincide and the upper one is raised by one so the interpolation
				// cell always spans one pixel. Example: X = 3.0 and X = 3.4 both give columns 3
				// and 4.
				int xm1 = (int)Math.Floor(wallpoint.X);
				int xm2 = (int)Math.Ceiling(wallpoint.X);
				if (xm2 == xm1)
				{
					xm2++;
				}
				int ym1 = (int)Math.Floor(wallpoint.Y);
				int ym2 = (int)Math.Ceiling(wallpoint.Y);
				if (ym2 == ym1)
				{
					ym2++;
				}

				var interpol_x = new double[] { xm1, xm2 };
				var interpol_y = new double[] { ym1, ym2 };

				var interpol_values_x = new float[2, 2];
				var interpol_values_y = new float[2, 2];

				// SubMat(rowStart, rowEnd, colStart, colEnd) has exclusive ends, so this is the
				// 2×2 block of rows ym1..ym2 and columns xm1..xm2; a point on the last row or
				// column makes the block reach past the map and throw.
				var submat_x = map_x.SubMat(ym1, ym2 + 1, xm1, xm2 + 1);
				var submat_y = map_y.SubMat(ym1, ym2 + 1, xm1, xm2 + 1);

				// GetRectangularArray copies the block into [row, column] arrays, so index [0, 1]
				// is row ym1, column xm2.
				submat_x.GetRectangularArray(out interpol_values_x);
				submat_y.GetRectangularArray(out interpol_values_y);

				// Each map is interpolated separately over the grid xs = (xm1, xm2), ys = (ym1,
				// ym2) at the fractional point, giving the two coordinates of the result.
				var result_x = Tools.Math.Interpolations.BilinearInterpolation.Interpolate(interpol_x, interpol_y, interpol_values_x.ToDouble2D(), wallpoint.X, wallpoint.Y);
				var result_y = Tools.Math.Interpolations.BilinearInterpolation.Interpolate(interpol_x, interpol_y, interpol_values_y.ToDouble2D(), wallpoint.X, wallpoint.Y);
				retval = new Point2f((float)result_x, (float)result_y);

				// On success the maps that were read are written back and this call's inputs
				// become the cache key.
				lastimagesize = wallimagesize;
				lastwallrect = wallrect;
				lastdistance = distance;
				lastangularresolution = angularresolution;
				lastmap_x = map_x;
				lastmap_y = map_y;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return retval;
		}

		/// <summary>
		/// Wall photo to angle grid using the cached maps; this overload never builds maps, so it
		/// remaps only when the cache matches this size, wall rectangle, distance and resolution.
		/// On a miss Remap receives null maps, the error is logged and the unfilled output Mat is
		/// returned. The grid size is derived as in the point overload.
		/// </summary>
		public static Mat Convert(Mat wallimage, Rect2d wallrect, double distance, float angularresolution = 0.01f, double wallpixelspermeter = 1000)
		{
			if (wallrect == default)
			{
				var wallSize = wallimage.Size().ToSize2d();
				wallrect = new Rect2d(-wallSize.Width / (wallpixelspermeter * 2), -wallSize.Height / (wallpixelspermeter * 2), wallSize.Width / wallpixelspermeter, wallSize.Height / wallpixelspermeter);
			}
			var sourceresolution = wallimage.Size();
			var anglerects = WallPositionToAngles(CoordinateSystem, wallrect, distance).Round(angularresolution);
			var anglerect = anglerects;

			// Truncating counts plus one, as in the point overload: width 2.5 at resolution 0.5
			// gives 6 columns.
			int widthpixelcount = (int)(anglerect.Width / angularresolution) + 1;
			int heightpixelcount = (int)(anglerect.Height / angularresolution) + 1;
			var anglesize = new Size(widthpixelcount, heightpixelcount);

			{
				var ps = new Tuple<int, int>[]
				{
				new Tuple<int, int>(0, 0),
				new Tuple<int, int>(widthpixelcount - 1, 0),
				new Tuple<int, int>(widthpixelcount - 1, heightpixelcount - 1),
				new Tuple<int, int>(0, heightpixelcount - 1),
				new Tuple<int, int>(widthpixelcount / 2, heightpixelcount / 2),
				};
				var testpoints = new Tuple<float, float>[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					float anglePointX = MapPixelOnRectX(anglerect, ps[i].Item1, widthpixelcount);
					float anglePointY = MapPixelOnRectY(anglerect, ps[i].Item2, heightpixelcount);

					var aa = new Point2f(anglePointX, anglePointY);

					var bb = AnglesToWallPosition(CoordinateSystem, aa, distance);

					var testpoint_x = (float)MapRectOnPixelX(wallrect, bb.X, sourceresolution.Width);
					var testpoint_y = (float)MapRectOnPixelY(wallrect, bb.Y, sourceresolution.Height);

					testpoints[i] = new Tuple<float, float>(testpoint_x, testpoint_y);
				}
			}

			Mat map_x = null;
			Mat map_y = null;
			Mat imagenew = null;
			if (wallimage.Size() == lastimagesize && wallrect == lastwallrect && distance == lastdistance && angularresolution == lastangularresolution)
			{
				if (lastmap_x != null)
				{
					map_x = lastmap_x;
				}
				if (lastmap_y != null)
				{
					map_y = lastmap_y;
				}
			}

			try
			{
				imagenew = new Mat(anglesize, MatType.CV_64FC1);
				// Reflect101 mirrors the photo at its border for map positions outside it, unlike
				// the constant border of the ray-tracing overload.
				Cv2.Remap(wallimage, imagenew, map_x, map_y, InterpolationFlags.Linear, BorderTypes.Reflect101);
				var max = imagenew.Max();

				// Cache key and maps are saved only after the remap succeeded.
				lastimagesize = wallimage.Size();
				lastwallrect = wallrect;
				lastdistance = distance;
				lastangularresolution = angularresolution;
				lastmap_x = map_x;
				lastmap_y = map_y;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return imagenew;
		}

		/// <summary>
		/// Builds four float images over a wall grid of targetSize pixels: angle, its cosine,
		/// distance and squared distance. Pixel (x, y) sits at a wall point stepped
		/// 1/wallpixelspermeter per pixel from RectExtensions.Right and RectExtensions.Bottom of
		/// wallRect, shifted by the negative offsets, at depth walldistance. The angle is 180 minus
		/// the angle between that point vector and wallSurfaceNormal.
		/// </summary>
		public static Mat<float>[] BuildWallAngleCosDistanceSquareMaps(Size targetSize, double[] wallSurfaceNormal, Rect2f wallRect, double walldistance, double walloffsetX, double walloffsetY, double wallpixelspermeter)
		{
			// Wall units per pixel; 1000 pixels per metre gives steps of 0.001.
			var wallresolution = 1 / wallpixelspermeter;
			Log.Debug("Starting BuildWallAngleCosDistanceSquareMaps");
			var anglemap_image = new Mat<float>(targetSize, Scalar.Black);
			var anglemap_imageCos = new Mat<float>(targetSize, Scalar.Black);
			var distancemap_image = new Mat<float>(targetSize, Scalar.Black);
			var distancemap_imageSq = new Mat<float>(targetSize, Scalar.Black);
			var angles = new float[targetSize.Width, targetSize.Height];
			var cosangles = new float[targetSize.Width, targetSize.Height];
			var distances = new float[targetSize.Width, targetSize.Height];
			var distances_sq = new float[targetSize.Width, targetSize.Height];

			var wallposition = new Vec3d(walloffsetX, walloffsetY, 0);
			var wallnormal = new Vec3d(wallSurfaceNormal[0], wallSurfaceNormal[1], wallSurfaceNormal[2]);
			var wallUpOrigin = new Vec3d(0, 0, wallnormal.Length(2));
			// Start edges for the stepping below; x and y subtract steps, so the grid runs from
			// width_start and height_start toward smaller values.
			var width_start = RectExtensions.Right(wallRect);
			var width_end = RectExtensions.Left(wallRect);
			var height_start = RectExtensions.Bottom(wallRect);
			var height_end = RectExtensions.Top(wallRect);

			int counter = 0;
			double totalpixels = targetSize.Width * targetSize.Height;
			double percentage = 0;
			int percentageprecision = 2;
			var d = 1 / Math.Pow(10, percentageprecision);
			int pixelsteps = Math.Max(1, (int)(d * totalpixels));
			int nextnotificationstep = pixelsteps;

			try
			{
				var sw = Stopwatch.StartNew();
				if (L2I.Multithreading)
				{
					Log.Debug("Starting multithreaded BuildAngleDistanceMaps");
					lock (angles)
					{
						lock (distances)
						{
							Parallel.For(0, targetSize.Width, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
							{
								Parallel.For(0, targetSize.Height, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
								{
									// Example: width_start 1.0, resolution 0.001, x = 250 and
									// walloffsetX 0.1 give X = 1.0 - 0.25 - 0.1 = 0.65.
									var destPositionX = width_start - x * wallresolution;
									destPositionX -= walloffsetX;
									var destPositionY = height_start - y * wallresolution;
									destPositionY -= walloffsetY;
									var destPositionZ = walldistance;
									var destPosition = new Vec3d
									{
										Item0 = destPositionX,
										Item1 = destPositionY,
										Item2 = destPositionZ,
									};

									// The AngleBetween result is used as degrees, since the cosine
									// below converts with π/180. Example: AngleBetween 150 gives
									// an angle of 30 and a cosine of about 0.866.
									var angle_hv_help = 180 - destPosition.AngleBetween(wallnormal);
									var distance_help = destPosition.Length(2);

									// Arrays are indexed [x, y], so every loop iteration writes
									// its own cells.
									angles[x, y] = (float)angle_hv_help;
									distances[x, y] = (float)distance_help;
									cosangles[x, y] = (float)Math.Cos(angle_hv_help * (Math.PI / 180));
									distances_sq[x, y] = (float)(distance_help * distance_help);

									counter++;
									if (counter > nextnotificationstep)
									{
										while (counter > nextnotificationstep)
										{
											nextnotificationstep += pixelsteps;
										}
										percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
										Log.Debug("percentage(BuildWallAngleCosDistanceSquareMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
										GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildWallAngleCosDistanceSquareMaps)={(percentage * 100)}%", percentage));
									}
								});
							});
						}
					}
				}
				else
				{
					Log.Debug("Starting singlethreaded BuildAngleDistanceMaps");
					for (int x = 0; x < targetSize.Width; x++)
					{
						for (int y = 0; y < targetSize.Height; y++)
						{
							var destPositionX = width_start - x * wallresolution;
							destPositionX -= walloffsetX;
							var destPositionY = height_start - y * wallresolution;
							destPositionY -= walloffsetY;
							var destPositionZ = walldistance;
							var destPosition = new Vec3d
							{
								Item0 = destPositionX,
								Item1 = destPositionY,
								Item2 = destPositionZ,
							};

							var angle_hv_help = 180 - destPosition.AngleBetween(wallnormal);
							var distance_help = destPosition.Length(2);

							angles[x, y] = (float)angle_hv_help;
							distances[x, y] = (float)distance_help;
							cosangles[x, y] = (float)Math.Cos(angle_hv_help * (Math.PI / 180));
							distances_sq[x, y] = (float)(distance_help * distance_help);

							counter++;
							if (counter > nextnotificationstep)
							{
								while (counter > nextnotificationstep)
								{
									nextnotificationstep += pixelsteps;
								}
								percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
								Log.Debug("percentage(BuildWallAngleCosDistanceSquareMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildWallAngleCosDistanceSquareMaps)={(percentage * 100)}%", percentage));
							}
						}
					}
				}
				// The [x, y] arrays pass through Transpose before FromArray so that image rows
				// follow y and columns follow x.
				anglemap_image = Mat<float>.FromArray(angles.Transpose());
				anglemap_imageCos = Mat<float>.FromArray(cosangles.Transpose());
				distancemap_image = Mat<float>.FromArray(distances.Transpose());
				distancemap_imageSq = Mat<float>.FromArray(distances_sq.Transpose());
				sw.Stop();
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"BuildWallAngleCosDistanceSquareMaps finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
				Log.Debug($"BuildWallAngleCosDistanceSquareMaps computed in " + sw.ElapsedMilliseconds.ToString("f1") + "ms");
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			// Result order is fixed: angle, cosine of angle, distance, squared distance. After an
			// exception the entries not yet replaced are the black images made at the start.
			return new Mat<float>[] { anglemap_image, anglemap_imageCos, distancemap_image, distancemap_imageSq };
		}

		/// <summary>
		/// Builds an angle image and a distance image over an angle grid: each pixel (x, y) becomes
		/// a polar/azimuth pair stepped by the rounded resolution from a corner of
		/// anglesRectRounded, and that direction's ray from orig is intersected with the wall
		/// plane. With L2I.SaveImages the images are also written as PNG and PF files, with cropped
		/// copies when croprect is given.
		/// </summary>
		public static Mat<float>[] BuildAngleDistanceMaps(ISystemOfPlanes coordinateSystem, Size targetSize, float angularResolution, double[] wallSurfaceNormal, Rect2f anglesRect, Rect2f anglesRectRounded, double walloffsetX, double walloffsetY, Rect croprect = default)
		{
			Log.Debug("Starting BuildAngleDistanceMaps");
			var anglemap_image = new Mat<float>(targetSize, Scalar.Black);
			var distancemap_image = new Mat<float>(targetSize, Scalar.Black);
			var angles = new float[targetSize.Width, targetSize.Height];
			var distances = new float[targetSize.Width, targetSize.Height];

			// The ray origin is the wall offset in the plane z = 0; the wall plane passes through
			// (0, 0, wallnormal.Length(2)) with wallSurfaceNormal as its normal.
			var orig = new Vec3d(walloffsetX, walloffsetY, 0);
			var wallnormal = new Vec3d(wallSurfaceNormal[0], wallSurfaceNormal[1], wallSurfaceNormal[2]);
			var wallposition = new Vec3d(0, 0, wallnormal.Length(2));

			// Columns step from the rectangle's Left in the positive direction; rows start from
			// its Top.
			var widthangle_start = anglesRectRounded.Left;
			var heightangle_start = anglesRectRounded.Top;
			bool positivexdirection = true;
			bool positiveydirection = true;
			// A negative Top is replaced by Top + Height and rows then count downward. Example:
			// Top -5 and Height 10 give a start of 5 and angles 5, 4.99, 4.98 and so on at
			// resolution 0.01.
			if (heightangle_start < 0)
			{
				heightangle_start += anglesRectRounded.Height;
				positiveydirection = false;
			}

			// Rounding to four decimals strips float noise: 0.01f widened to double is about
			// 0.0099999998 and becomes 0.01, so the steps add up to clean angles.
			double resolution = Math.Round(angularResolution, 4);

			var deltaAzimuth = Math.Round(widthangle_start, 4);
			var deltaPolar = Math.Round(heightangle_start, 4);
			var minpolar = double.MaxValue;
			var maxpolar = double.MinValue;
			var minazimuth = double.MaxValue;
			var maxazimuth = double.MinValue;
			int counter = 0;
			double totalpixels = targetSize.Width * targetSize.Height;
			double percentage = 0;
			int percentageprecision = 2;
			var d = 1 / Math.Pow(10, percentageprecision);
			int pixelsteps = Math.Max(1, (int)(d * totalpixels));
			int nextnotificationstep = pixelsteps;

			try
			{
				var sw = Stopwatch.StartNew();
				if (L2I.Multithreading)
				{
					lock (angles)
					{
						lock (distances)
						{
							Parallel.For(0, targetSize.Width, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
							{
								Parallel.For(0, targetSize.Height, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
								{
									// Every pixel is independent: ComputeAzimuthPolar yields its
									// two angles and ComputeAngleDistance its angle and distance,
									// written to the [x, y] cell.
									ComputeAzimuthPolar(x, y, widthangle_start, heightangle_start, resolution, positivexdirection, positiveydirection, minazimuth, maxazimuth, minpolar, maxpolar, out var azimuth, out var polar);

									ComputeAngleDistance(azimuth, polar, coordinateSystem, orig, wallposition, wallnormal, out var angle, out var distance);

									angles[x, y] = (float)angle;
									distances[x, y] = (float)distance;
								});
								// In the parallel branch progress is counted per finished column,
								// adding a whole column height at once.
								counter += targetSize.Height;
								if (counter > nextnotificationstep)
								{
									while (counter > nextnotificationstep)
									{
										nextnotificationstep += pixelsteps;
									}
									percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
									Log.Debug("percentage(BuildAngleDistanceMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
									GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildAngleDistanceMaps)={(percentage * 100)}%", percentage));
								}
							});
						}
					}
				}
				else
				{
					for (int x = 0; x < targetSize.Width; x++)
					{
						for (int y = 0; y < targetSize.Height; y++)
						{
							ComputeAzimuthPolar(x, y, widthangle_start, heightangle_start, resolution, positivexdirection, positiveydirection, minazimuth, maxazimuth, minpolar, maxpolar, out var azimuth, out var polar);

							ComputeAngleDistance(azimuth, polar, coordinateSystem, orig, wallposition, wallnormal, out var angle, out var distance);

							angles[x, y] = (float)angle;
							distances[x, y] = (float)distance;
							// Sequential branch counts per pixel but reports once per column,
							// after the inner loop.
							counter++;
						}
						if (counter > nextnotificationstep)
						{
							while (counter > nextnotificationstep)
							{
								nextnotificationstep += pixelsteps;
							}
							percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
							Log.Debug("percentage(BuildAngleDistanceMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
							GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildAngleDistanceMaps)={(percentage * 100)}%", percentage));
						}
					}
				}
				// Transposed so that rows follow y, as in BuildWallAngleCosDistanceSquareMaps.
				anglemap_image = Mat<float>.FromArray(angles.Transpose());
				distancemap_image = Mat<float>.FromArray(distances.Transpose());
				sw.Stop();
				// Debug output only: with L2I.SaveImages set, cropped and full images are written
				// as grey PNG and PF files to a fixed folder under the temp path; nothing here
				// changes the returned images.
				if (croprect != default)
				{
					if (L2I.SaveImages)
					{
						var a = anglemap_image.Crop(croprect).ToGreyByteImage(1, 0);
						a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"HeadlampCalibrationResult.BuildAngleDistanceMaps.AngleMap.cropped.png"));
					}
					if (L2I.SaveImages)
					{
						var a = distancemap_image.Crop(croprect).ToGreyByteImage(1, 0);
						a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"HeadlampCalibrationResult.BuildAngleDistanceMaps.DistanceMap.cropped.png"));
					}
					if (L2I.SaveImages)
					{
						anglemap_image.Crop(croprect).SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"AngleMap.cropped.pf"));
					}
					if (L2I.SaveImages)
					{
						distancemap_image.Crop(croprect).SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"DistanceMap.cropped.pf"));
					}
				}
				if (L2I.SaveImages)
				{
					var a = anglemap_image.ToGreyByteImage(1, 0);
					a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"HeadlampCalibrationResult.BuildAngleDistanceMaps.AngleMap.png"));
				}
				if (L2I.SaveImages)
				{
					var a = distancemap_image.ToGreyByteImage(1, 0);
					a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"HeadlampCalibrationResult.BuildAngleDistanceMaps.DistanceMap.png"));
				}
				if (L2I.SaveImages)
				{
					anglemap_image.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "AngleMap.pf"));
				}
				if (L2I.SaveImages)
				{
					distancemap_image.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "DistanceMap.pf"));
				}
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"BuildAngleDistanceMaps finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
				Log.Debug($"AngleMap and DistanceMap computed in " + sw.ElapsedMilliseconds.ToString("f1") + "ms");
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			// Returned in the order angle image, distance image; after an exception they are the
			// black images created at the start.
			return new Mat<float>[] { anglemap_image, distancemap_image };
		}

		/// <summary>
		/// Per-direction geometry: the coordinate system's vector for (azimuth, polar) is followed
		/// from origin to the plane through wallposition with normal wallnormal. angle is the angle
		/// between origin minus the hit point and the normal, and distance is the Length(2) of that
		/// difference, both as returned by the Vec3d helpers.
		/// </summary>
		public static void ComputeAngleDistance(double azimuth, double polar, ISystemOfPlanes coordinateSystem, Vec3d origin, Vec3d wallposition, Vec3d wallnormal, out double angle, out double distance)
		{
			var vec = coordinateSystem.GetVector(azimuth, polar).GetVector();
			var intersection = origin.IntersectPoint(vec, wallposition, wallnormal);
			var dest_wall_vec = origin.Subtract(intersection);
			angle = dest_wall_vec.AngleBetween(wallnormal);
			distance = dest_wall_vec.Length(2);
		}

		/// <summary>
		/// Angles of grid pixel (x, y): x steps the value returned as polar from widthangle_start,
		/// y steps azimuth from heightangle_start, each rounded to four decimals. Example: start 2,
		/// resolution 0.01 and x = 3 in the positive direction give polar 2.03.
		/// </summary>
		public static void ComputeAzimuthPolar(int x, int y, double widthangle_start, double heightangle_start, double resolution, bool positivexdirection, bool positiveydirection, double minazimuth, double maxazimuth, double minpolar, double maxpolar, out double azimuth, out double polar)
		{
			if (positivexdirection)
			{
				polar = Math.Round(widthangle_start + x * resolution, 4);
			}
			else
			{
				polar = Math.Round(widthangle_start - x * resolution, 4);
			}
			if (positiveydirection)
			{
				azimuth = Math.Round(heightangle_start + y * resolution, 4);
			}
			else
			{
				azimuth = Math.Round(heightangle_start - y * resolution, 4);
			}

			if (azimuth < minazimuth)
			{
				minazimuth = azimuth;
			}
			if (azimuth > maxazimuth)
			{
				maxazimuth = azimuth;
			}
			if (polar < minpolar)
			{
				minpolar = polar;
			}
			if (polar > maxpolar)
			{
				maxpolar = polar;
			}
		}

		/// <summary>
		/// Builds remap maps for an angle grid of widthpixelcount × heightpixelcount without
		/// calibration homographies: each angle pixel is projected onto a flat wall at distance,
		/// and the wall point is converted to a pixel of a source image covering wallrect. The Y
		/// angle is negated before projection and the wall Y again before pixel mapping. On failure
		/// both outputs stay null.
		/// </summary>
		public static void SimpleBuildMaps(ISystemOfPlanes coordinateSystem, Rect2f anglesrect_rounded, Size sourceresolution, double distance, Rect2d wallrect, int widthpixelcount, int heightpixelcount, out Mat map_x, out Mat map_y)
		{
			Log.Debug("Start computing maps (SimpleBuildMaps)");
			var sw = Stopwatch.StartNew();
			var anglesize = new Size(widthpixelcount, heightpixelcount);

			map_x = null;
			map_y = null;

			try
			{
				var map_x1 = new Mat<float>(anglesize);
				var map_y1 = new Mat<float>(anglesize);

				var map_x_indexer = map_x1.GetIndexer();
				var map_y_indexer = map_y1.GetIndexer();

				int counter = 0;
				double totalpixels = (anglesize.Width * anglesize.Height);
				double percentage = 0;
				int percentageprecision = 2;
				var d = 1 / Math.Pow(10, percentageprecision);
				int pixelsteps = Math.Max(1, (int)(d * totalpixels));
				int nextnotificationstep = pixelsteps;

				for (int i = 0; i < widthpixelcount; i++)
				{
					// Per-column fraction for the debug log, separate from the counter-based
					// progress messages. Example: i = 49 of 200 logs 25.00.
					double p2 = (double)(i + 1) / widthpixelcount;
					Log.Debug($"percentage(Imm2Ideg.SimpleBuildMaps)=" + (p2 * 100).ToString("f2"));
					for (int j = 0; j < heightpixelcount; j++)
					{
						// The Rect2f overload of MapPixelOnRectY returns Top + j / height ×
						// Height, negated only for a negative height, and the minus here flips
						// that sign.
						var anglePointX = MapPixelOnRectX(anglesrect_rounded, i, widthpixelcount);
						var anglePointY = -MapPixelOnRectY(anglesrect_rounded, j, heightpixelcount);

						var anglepoint = new Point2f(anglePointX, anglePointY);

						// The flat-wall projection scales the direction to depth distance; no
						// offset is applied here.
						var position_wall_in_mm = AnglesToWallPosition(coordinateSystem, anglepoint, distance);

						// Wall coordinates to source pixels over wallrect; the Rect2d
						// MapRectOnPixelY also mirrors when wallrect's Top is not below its
						// Bottom.
						var map_x_value = (float)MapRectOnPixelX(wallrect, position_wall_in_mm.X, sourceresolution.Width);
						var map_y_value = (float)MapRectOnPixelY(wallrect, -position_wall_in_mm.Y, sourceresolution.Height);

						// The indexer is [row, column], so angle pixel (i, j) writes row j, column
						// i.
						map_x_indexer[j, i] = map_x_value;
						map_y_indexer[j, i] = map_y_value;

						counter++;
					}
					if (counter > nextnotificationstep)
					{
						while (counter > nextnotificationstep)
						{
							nextnotificationstep += pixelsteps;
						}
						percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
						Log.Debug("percentage(SimpleBuildMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
						GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(SimpleBuildMaps)={(percentage * 100)}%", percentage));
					}
				}

				// Outputs are assigned only after the loops complete, so a failure mid-loop leaves
				// both null.
				map_x = map_x1;
				map_y = map_y1;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			sw.Stop();
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"BuildWallAngleCosDistanceSquareMaps finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
			Log.Debug("Finished computing maps");
		}

		/// <summary>
		/// Builds forward remap maps for a headlamp image of targetSize: each headlamp pixel goes
		/// through headlampPixelToHeadlampAngles to angles, through
		/// HeadlampCalibrationResult.CorrectPointBBetaAAlpha, onto the wall at distance with the
		/// wall offsets, and through wallPhysical2DToWallPixel to a wall-photo pixel. The maps thus
		/// say, per headlamp pixel, where to sample the wall photo, the form the map overload of
		/// Convert hands to Cv2.Remap.
		/// </summary>
		public static void BuildMaps(ISystemOfPlanes coordinateSystem, double[,] headlampPixelToHeadlampAngles, double[,] wallPhysical2DToWallPixel, double distance, double walloffsetX, double walloffsetY, Size targetSize, Rect croprect, out Mat<float> map_x, out Mat<float> map_y)
		{
			var sw = Stopwatch.StartNew();
			map_x = null;
			map_y = null;
			try
			{
				var map_x1 = new Mat<float>(targetSize);
				var map_y1 = new Mat<float>(targetSize);

				var map_x_indexer = map_x1.GetIndexer();
				var map_y_indexer = map_y1.GetIndexer();

				int counter = 0;
				double totalpixels = targetSize.Width * targetSize.Height;
				double percentage = 0;
				int percentageprecision = 2;
				var d = 1 / Math.Pow(10, percentageprecision);
				int pixelsteps = Math.Max(1, (int)(d * totalpixels));
				int nextnotificationstep = pixelsteps;

				if (L2I.Multithreading)
				{
					lock (map_x_indexer)
					{
						lock (map_y_indexer)
						{
							Parallel.For(0, targetSize.Width, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
							{
								Parallel.For(0, targetSize.Height, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
								{
									// Integer pixel indices are used directly as coordinates for
									// the first perspective transform.
									var pixelpoint_in_p = new Point2f(x, y);

									var anglepoint_in_I = HeadlampCalibrationResult.CorrectPointBBetaAAlpha(pixelpoint_in_p.PerspectiveTransform(headlampPixelToHeadlampAngles, false));

									// ToPoint2f narrows the double wall position to float before
									// the last transform.
									var position_wall_in_mm = AnglesToWallPosition(coordinateSystem, anglepoint_in_I, distance, walloffsetX, walloffsetY).ToPoint2f();

									var position_wall_in_p = position_wall_in_mm.PerspectiveTransform(wallPhysical2DToWallPixel, false);

									// Stored at [row y, column x], matching Remap's rule that
									// output pixel (x, y) reads its source position from row y,
									// column x.
									map_x_indexer[y, x] = position_wall_in_p.X;
									map_y_indexer[y, x] = position_wall_in_p.Y;
									counter++;
									if (counter > nextnotificationstep)
									{
										while (counter > nextnotificationstep)
										{
											nextnotificationstep += pixelsteps;
										}
										percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
										Log.Debug("percentage(BuildMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
										GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildMaps)={(percentage * 100)}%", percentage));
									}
								});
							});
						}
					}
				}
				else
				{
					for (int x = 0; x < targetSize.Width; x++)
					{
						for (int y = 0; y < targetSize.Height; y++)
						{
							var pixelpoint_in_p = new Point2f(x, y);

							var anglepoint_in_I = HeadlampCalibrationResult.CorrectPointBBetaAAlpha(pixelpoint_in_p.PerspectiveTransform(headlampPixelToHeadlampAngles, false));

							var position_wall_in_mm = AnglesToWallPosition(coordinateSystem, anglepoint_in_I, distance, walloffsetX, walloffsetY).ToPoint2f();

							var position_wall_in_p = position_wall_in_mm.PerspectiveTransform(wallPhysical2DToWallPixel, false);

							map_x_indexer[y, x] = position_wall_in_p.X;
							map_y_indexer[y, x] = position_wall_in_p.Y;
							counter++;
							if (counter > nextnotificationstep)
							{
								while (counter > nextnotificationstep)
								{
									nextnotificationstep += pixelsteps;
								}
								percentage = Tools.Math.Rounding.Round((counter + 1) / totalpixels, percentageprecision);
								Log.Debug("percentage(BuildMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildMaps)={(percentage * 100)}%", percentage));
							}
						}
					}
				}

				// Outputs are set only after every pixel has been computed; an exception leaves
				// them null.
				map_x = map_x1;
				map_y = map_y1;

				// Debug copies are written only with L2I.SaveImages; croprect, when set, adds
				// cropped versions and does not affect the returned maps.
				if (croprect != default)
				{
					if (L2I.SaveImages)
					{
						var a = map_x.Crop(croprect).ToGreyByteImage(1, 0);
						a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_x.cropped.png"));
					}
					if (L2I.SaveImages)
					{
						var a = map_y.Crop(croprect).ToGreyByteImage(1, 0);
						a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_y.cropped.png"));
					}
					if (L2I.SaveImages)
					{
						map_x.Crop(croprect).SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_x.cropped.pf"));
					}
					if (L2I.SaveImages)
					{
						map_y.Crop(croprect).SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_y.cropped.pf"));
					}
				}
				if (L2I.SaveImages)
				{
					var a = map_x.ToGreyByteImage(1, 0);
					a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_x.png"));
				}
				if (L2I.SaveImages)
				{
					var a = map_y.ToGreyByteImage(1, 0);
					a.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_y.png"));
				}
				if (L2I.SaveImages)
				{
					map_x.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_x.pf"));
				}
				if (L2I.SaveImages)
				{
					map_y.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", $"BuildMaps3.map_y.pf"));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"BuildWallAngleCosDistanceSquareMaps finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
			Log.Debug("Finished computing maps");
		}

		/// <summary>
		/// Builds inverse maps sized like the wall photo: each wall pixel goes through
		/// WallPixelToWallPhysical2D to a wall point, through WallPositionToAngles in the
		/// calibration's coordinate system at WallDistance to angles, and through
		/// HeadlampAnglesToHeadlampPixel to a headlamp-image pixel. Remap with such maps samples an
		/// angle image at those pixels and so yields a wall-sized image.
		/// </summary>
		public static void BuildInverseMaps(HeadlampCalibrationResult headlampcalibration, out Mat<float> map_x, out Mat<float> map_y)
		{
			Log.Info("Start computing inverse maps");
			map_x = null;
			map_y = null;
			var sw = Stopwatch.StartNew();
			try
			{
				var wallpixelsize = headlampcalibration.WallImageSize;
				// Without a known wall image size nothing is computed, both maps stay null and the
				// finishing message is not sent.
				if (!wallpixelsize.HasValue)
				{
					return;
				}
				var targetSize = wallpixelsize.Value;
				var map_x1 = new Mat<float>(targetSize);
				var map_y1 = new Mat<float>(targetSize);

				var map_x_indexer = map_x1.GetIndexer();
				var map_y_indexer = map_y1.GetIndexer();

				int counter = 0;
				var totalpixels = targetSize.Area();
				double percentage = 0;
				int percentageprecision = 2;
				var d = 1 / Math.Pow(10, percentageprecision);
				int pixelsteps = Math.Max(1, (int)(d * totalpixels));
				int nextnotificationstep = pixelsteps;

				var bbeta = new BBetaSystem();

				if (L2I.Multithreading)
				{
					{
						Parallel.For(0, targetSize.Width, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
						{
							Parallel.For(0, targetSize.Height, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
							{
								var pixelpoint_in_p = new Point2f(x, y);

								var wallpoint_in_mm = pixelpoint_in_p.PerspectiveTransform(headlampcalibration.WallPixelToWallPhysical2D, false);
								// Angles in the calibration's own coordinate system, with the X/Y
								// order WallPositionToAngles assigns to that system's type.
								var anglepoint_in_I = WallPositionToAngles(headlampcalibration.CoordinateSystem, wallpoint_in_mm, headlampcalibration.WallDistance);

								var bbeta_angle = BaseSystem.AAlphaToBBeta(Tuple.Create((double)anglepoint_in_I.Y, (double)anglepoint_in_I.X));
								var bbeta_angle_compare = new Point2f((float)bbeta_angle.Item1, (float)bbeta_angle.Item2);

								var anglepoint_bbetancomp = WallPositionToAngles(bbeta, wallpoint_in_mm, headlampcalibration.WallDistance);

								var delta = Math.Abs((bbeta_angle_compare.X - anglepoint_bbetancomp.X) / bbeta_angle_compare.X);

								// Angles to headlamp-image pixel via the calibration's perspective
								// transform; the result can fall outside the headlamp image, where
								// Remap's border mode decides the value.
								var position_head_in_p = anglepoint_in_I.PerspectiveTransform(headlampcalibration.HeadlampAnglesToHeadlampPixel, false);

								// [row y, column x], the same layout as in BuildMaps.
								map_x_indexer[y, x] = position_head_in_p.X;
								map_y_indexer[y, x] = position_head_in_p.Y;
							});
							// Parallel progress advances by one column height when a column's
							// inner loop returns.
							counter += targetSize.Height;
							if (counter > nextnotificationstep)
							{
								while (counter > nextnotificationstep)
								{
									nextnotificationstep += pixelsteps;
								}
								percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
								Log.Debug("percentage(BuildInverseMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
								GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildInverseMaps)={(percentage * 100)}%", percentage));
							}
						});
					}
				}
				else
				{
					for (int x = 0; x < targetSize.Width; x++)
					{
						for (int y = 0; y < targetSize.Height; y++)
						{
							var pixelpoint_in_p = new Point2f(x, y);

							var wallpoint_in_mm = pixelpoint_in_p.PerspectiveTransform(headlampcalibration.WallPixelToWallPhysical2D, false);
							var anglepoint_in_I = WallPositionToAngles(headlampcalibration.CoordinateSystem, wallpoint_in_mm, headlampcalibration.WallDistance);

							var bbeta_angle = BaseSystem.AAlphaToBBeta(Tuple.Create((double)anglepoint_in_I.Y, (double)anglepoint_in_I.X));
							var bbeta_angle_compare = new Point2f((float)bbeta_angle.Item1, (float)bbeta_angle.Item2);

							var anglepoint_bbetancomp = WallPositionToAngles(bbeta, wallpoint_in_mm, headlampcalibration.WallDistance);

							var delta = Math.Abs((bbeta_angle_compare.X - anglepoint_bbetancomp.X) / bbeta_angle_compare.X);

							var position_head_in_p = anglepoint_in_I.PerspectiveTransform(headlampcalibration.HeadlampAnglesToHeadlampPixel, false);

							map_x_indexer[y, x] = position_head_in_p.X;
							map_y_indexer[y, x] = position_head_in_p.Y;
							counter++;
						}
						if (counter > nextnotificationstep)
						{
							while (counter > nextnotificationstep)
							{
								nextnotificationstep += pixelsteps;
							}
							percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
							Log.Debug("percentage(BuildInverseMaps)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
							GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(BuildInverseMaps)={(percentage * 100)}%", percentage));
						}
					}
				}
				percentage = (counter + 1) / (double)totalpixels;
				sw.Stop();
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"computing inverse maps finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));

				Log.Info("Finished computing inverse maps");

				// Outputs are set only after every pixel is done; an exception leaves them null.
				map_x = map_x1;
				map_y = map_y1;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Creates a calibration result holding the wall geometry, the target and the wall distance
		/// and runs its own Calibrate on them; the same object is returned in whatever state
		/// Calibrate leaves it.
		/// </summary>
		public static HeadlampCalibrationResult Calibrate(IWallCalibrationTarget calibrationtarget, WallGeometryCalibrationResult wallGeometryCalibration, float walldistance)
		{
			var calibration_vorher = new HeadlampCalibrationResult
			{
				WallGeometryCalibration = wallGeometryCalibration,
				CalibrationTarget = calibrationtarget,
				WallDistance = walldistance
			};
			calibration_vorher.Calibrate();
			return calibration_vorher;
		}

		/// <summary>
		/// Axis-aligned bounding box of the outline's X and Y, with Z ignored. Example: X values -1
		/// and 2 and Y values 0 and 3 give Rect2d(-1, 0, 3, 3). An empty outline makes Min throw.
		/// </summary>
		public static Rect2d GetWallRect(Point3f[] walloutline)
		{
			var left = walloutline.Select(p => p.X).Min();
			var right_end = walloutline.Select(p => p.X).Max();
			var right = right_end - left;

			var bottom = walloutline.Select(p => p.Y).Min();
			var top_end = walloutline.Select(p => p.Y).Max();
			var top = top_end - bottom;

			var wallRect = new Rect2d(left, bottom, right, top);
			return wallRect;
		}

		/// <summary>
		/// Pixel index to rectangle coordinate as the fraction pixelpos / maxpixel of the width
		/// from RectExtensions.Left. Example: width 2, left -1, maxpixel 6: pixel 3 gives 0 and
		/// pixel 5 about 0.667; the right edge is reached only at pixelpos = maxpixel.
		/// </summary>
		public static double MapPixelOnRectX(Rect2d rect, int pixelpos, int maxpixel)
		{
			var relpos = (double)pixelpos / maxpixel;
			return RectExtensions.Left(rect) + relpos * rect.Width;
		}

		/// <summary>
		/// Vertical counterpart counting from the other side: pixel 0 maps to
		/// RectExtensions.Top(rect) plus the full height and pixel maxpixel to
		/// RectExtensions.Top(rect) itself.
		/// </summary>
		public static double MapPixelOnRectY(Rect2d rect, int pixelpos, int maxpixel)
		{
			var relpos = 1 - (double)pixelpos / maxpixel;
			return RectExtensions.Top(rect) + relpos * rect.Height;
		}

		/// <summary>
		/// Float version for Rect2f reading Left directly; same mapping as the Rect2d overload.
		/// </summary>
		public static float MapPixelOnRectX(Rect2f rect, int pixelpos, int maxpixel)
		{
			var relpos = (float)pixelpos / maxpixel;
			return (float)rect.Left + relpos * rect.Width;
		}

		/// <summary>
		/// Unlike the Rect2d overload this counts from Top: pixel 0 gives Top and pixel maxpixel
		/// gives Top + Height. The sign flips when Top lies above Bottom, which with OpenCvSharp's
		/// Bottom = Top + Height means a negative height.
		/// </summary>
		public static float MapPixelOnRectY(Rect2f rect, int pixelpos, int maxpixel)
		{
			var relpos = (float)pixelpos / maxpixel;
			var value = relpos * rect.Height + rect.Top;
			if (rect.Top > rect.Bottom)
			{
				return -value;
			}
			return value;
		}

		/// <summary>
		/// Inverse of MapPixelOnRectX: the fraction of the width scaled to maxpixel. Example:
		/// Rect2d(-1, -0.5, 2, 1), rectpos 0 and maxpixel 2000 give 1000. A zero width yields an
		/// infinite or NaN position rather than an exception, as double division does.
		/// </summary>
		public static double MapRectOnPixelX(Rect2d rect, double rectpos, int maxpixel)
		{
			var relpos = (rectpos - rect.Left) / rect.Width;
			var pixelpos = relpos * maxpixel;
			return pixelpos;
		}

		/// <summary>
		/// The fraction measured from Top is used as is when Top &lt; Bottom and mirrored as 1
		/// minus the fraction otherwise. Example: Y = 0, height 1, rectpos 0.25 and maxpixel 1000
		/// give 250.
		/// </summary>
		public static double MapRectOnPixelY(Rect2d rect, double rectpos, int maxpixel)
		{
			var relpos = (rectpos - rect.Top) / rect.Height;
			var pixelpos = relpos * maxpixel;
			if (rect.Top < rect.Bottom)
			{
				pixelpos = relpos * maxpixel;
			}
			else
			{
				pixelpos = (1 - relpos) * maxpixel;
			}
			return pixelpos;
		}

		/// <summary>
		/// Float version with the same arithmetic as the Rect2d overload.
		/// </summary>
		public static float MapRectOnPixelX(Rect2f rect, float rectpos, int maxpixel)
		{
			var relpos = (rectpos - rect.Left) / rect.Width;
			var pixelpos = relpos * maxpixel;
			return pixelpos;
		}

		/// <summary>
		/// Float version without the Top/Bottom mirroring of the Rect2d overload: always (rectpos -
		/// Top) / Height × maxpixel.
		/// </summary>
		public static float MapRectOnPixelY(Rect2f rect, float rectpos, int maxpixel)
		{
			var relpos = (rectpos - rect.Top) / rect.Height;
			var pixelpos = relpos * maxpixel;
			return pixelpos;
		}

		/// <summary>
		/// Fits a 3×3 homography from the unit UV square of the wall surface to the angles of its
		/// four corners, each corner first moved from world to luminaire coordinates. UV (0,0),
		/// (0,1), (1,1) and (1,0) are paired with bottom-left, top-left, top-right and
		/// bottom-right. The RANSAC homography is returned as a double[3,3].
		/// </summary>
		public static double[,] WallPositionToAnglesHomography(ISystemOfPlanes coordinatesystem, ELVIFEN.GeneralPhotometry.Raytracing.Surface wall_in_m, ELVIFEN.GeneralPhotometry.Raytracing.Vector scheinwerferposition_in_m, ELVIFEN.GeneralPhotometry.Raytracing.Vector scheinwerferorientierung_in_m)
		{
			// Pauses an attached debugger on every call; without a debugger the check skips it.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			var topleft = CoordinateTransformation.Transform(wall_in_m.TopLeft(), Luminaire.WorldToLuminaireCoordinateSystem).DenseVector;
			var topright = CoordinateTransformation.Transform(wall_in_m.TopRight(), Luminaire.WorldToLuminaireCoordinateSystem).DenseVector;
			var bottomleft = CoordinateTransformation.Transform(wall_in_m.BottomLeft(), Luminaire.WorldToLuminaireCoordinateSystem).DenseVector;
			var bottomright = CoordinateTransformation.Transform(wall_in_m.BottomRight(), Luminaire.WorldToLuminaireCoordinateSystem).DenseVector;

			var topleftpolar = WallPositionToAngles(coordinatesystem, topleft);
			var toprightpolar = WallPositionToAngles(coordinatesystem, topright);
			var bottomleftpolar = WallPositionToAngles(coordinatesystem, bottomleft);
			var bottomrightpolar = WallPositionToAngles(coordinatesystem, bottomright);

			// The same correspondences exist twice because FindHomography takes Point2d and
			// GetPerspectiveTransform takes Point2f.
			var srcPoints = new[]
			{
				new Point2d(0, 0),
				new Point2d(0, 1),
				new Point2d(1, 1),
				new Point2d(1, 0),
			};
			var srcPoints2f = new[]
			{
				new Point2f(0, 0),
				new Point2f(0, 1),
				new Point2f(1, 1),
				new Point2f(1, 0),
			};
			var destPoints = new[]
			{
				bottomleftpolar.ToPoint2d(),
				topleftpolar.ToPoint2d(),
				toprightpolar.ToPoint2d(),
				bottomrightpolar.ToPoint2d(),
			};
			var destPoints2f = new[]
			{
				bottomleftpolar,
				topleftpolar,
				toprightpolar,
				bottomrightpolar,
			};
			var homography = Cv2.FindHomography(srcPoints, destPoints, HomographyMethods.Ransac).To2dDoubleArray();

			var perspective = Cv2.GetPerspectiveTransform(srcPoints2f, destPoints2f);
			double[,] rarr;
			perspective.GetRectangularArray(out rarr);

			return homography;
		}

		/// <summary>
		/// UV point on the wall surface to angles: the surface point for (u, v) is moved from world
		/// to luminaire coordinates and converted by WallPositionToAngles. The ray-tracing Convert
		/// uses it on the four corners to size its angle grid.
		/// </summary>
		public static Point2f RelativeUVToCoordinateSystemAngle(ELVIFEN.GeneralPhotometry.Raytracing.Surface wall_in_m, Point2d point2d, ISystemOfPlanes coordinatesystem)
		{
			var wall3d = CoordinateTransformation.Transform(wall_in_m.GetVector(point2d.X, point2d.Y, true), Luminaire.WorldToLuminaireCoordinateSystem).DenseVector;
			return WallPositionToAngles(coordinatesystem, wall3d);
		}

		/// <summary>
		/// The tuple from GetAngles is swapped into the point, Item2 to X and Item1 to Y, with no
		/// distinction by coordinate system type.
		/// </summary>
		public static Point2f WallPositionToAngles(ISystemOfPlanes coordinatesystem, Vector<double> scheinwerfervektor_in_m)
		{
			var tup = coordinatesystem.GetAngles(scheinwerfervektor_in_m);
			return new Point2f((float)tup.Item2, (float)tup.Item1);
		}

		/// <summary>
		/// Angle rectangle of a wall rectangle at the given distance: the four corners are
		/// converted, the width is taken from the lower edge, or from the upper edge when the lower
		/// edge has zero angular width, and the height from the left edge. The anchor is the left
		/// corner with the smaller Y angle.
		/// </summary>
		public static Rect2f WallPositionToAngles(ISystemOfPlanes coordinatesystem, Rect2d wallrect, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			var anglerect_topleft = PointExtensions.TopLeft(wallrect);
			var anglerect_topright = PointExtensions.TopRight(wallrect);
			var anglerect_bottomleft = PointExtensions.BottomLeft(wallrect);
			var anglerect_bottomright = PointExtensions.BottomRight(wallrect);

			var angleTopLeft = WallPositionToAngles(coordinatesystem, anglerect_topleft, distance, walloffsetX, walloffsetY);
			var angleTopRight = WallPositionToAngles(coordinatesystem, anglerect_topright, distance, walloffsetX, walloffsetY);
			var angleBottomLeft = WallPositionToAngles(coordinatesystem, anglerect_bottomleft, distance, walloffsetX, walloffsetY);
			var angleBottomRight = WallPositionToAngles(coordinatesystem, anglerect_bottomright, distance, walloffsetX, walloffsetY);

			// Example: bottom corners at X angles -10 and 10 give width 20; if both were equal,
			// the top corners' spread would be used instead.
			var width_upper = Math.Abs(angleTopLeft.X - angleTopRight.X);
			var width_lower = Math.Abs(angleBottomLeft.X - angleBottomRight.X);
			if (width_lower <= 0)
			{
				width_lower = width_upper;
			}
			var height_left = Math.Abs(angleBottomLeft.Y - angleTopLeft.Y);
			var height_right = Math.Abs(angleBottomRight.Y - angleTopRight.Y);

			var anglerecteanchor = new Size2f(Math.Abs(width_lower), Math.Abs(height_left));

			var width = anglerecteanchor.Width;
			var height = anglerecteanchor.Height;

			var retval = default(Rect2f);
			// Whichever left corner has the lower Y angle becomes the origin, and the size comes
			// from absolute values, so the rectangle's width and height are never negative.
			if (angleTopLeft.Y > angleBottomLeft.Y)
			{
				retval = new Rect2f(angleBottomLeft, anglerecteanchor);
			}
			else
			{
				retval = new Rect2f(angleTopLeft, anglerecteanchor);
			}
			return retval;
		}

		public static Rect2f WallPositionToAngles(ISystemOfPlanes coordinatesystem, Rect2f wallrect, double distance)
		{
			return WallPositionToAngles(coordinatesystem, wallrect.ToRect2d(), distance);
		}

		/// <summary>
		/// Wall point to angles: the vector (x + walloffsetX, y + walloffsetY, distance) goes to
		/// GetAngles, and the tuple is placed into X and Y according to the coordinate system's
		/// type.
		/// </summary>
		public static Point2f WallPositionToAngles(ISystemOfPlanes coordinatesystem, Point2d wallpoint, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			Vector<double> vekt = new DenseVector(new double[] { wallpoint.X, wallpoint.Y, distance });
			// With both offsets zero this gives the same vector as the line above; otherwise it
			// adds them.
			if (walloffsetX != 0 || walloffsetY != 0)
			{
				vekt = new DenseVector(new double[] { wallpoint.X + walloffsetX, wallpoint.Y + walloffsetY, distance });
			}
			var scheinwerferorientierung = coordinatesystem.GetAngles(vekt);

			Point2f angleslocal = default;
			// AAlphaSystem and CGammaSystem put Item2 in X and Item1 in Y, BBetaSystem keeps the
			// tuple order. The tests use exact type equality, so a subclass of these systems takes
			// the error branch.
			if (coordinatesystem.GetType() == typeof(AAlphaSystem))
			{
				angleslocal = new Point2f((float)scheinwerferorientierung.Item2, (float)scheinwerferorientierung.Item1);
			}
			else if (coordinatesystem.GetType() == typeof(BBetaSystem))
			{
				angleslocal = new Point2f((float)scheinwerferorientierung.Item1, (float)scheinwerferorientierung.Item2);
			}
			else if (coordinatesystem.GetType() == typeof(CGammaSystem))
			{
				angleslocal = new Point2f((float)scheinwerferorientierung.Item2, (float)scheinwerferorientierung.Item1);
			}
			else
			{
				// Unknown systems are logged and yield the default point (0, 0).
				Log.Error($"Type {coordinatesystem.GetType()} not defined");
			}

			return angleslocal;
		}

		public static Point2f WallPositionToAngles(ISystemOfPlanes coordinatesystem, Point2f wallpoint, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			return WallPositionToAngles(coordinatesystem, wallpoint.ToPoint2d(), distance, walloffsetX, walloffsetY);
		}

		/// <summary>
		/// Converts each point with the single-point overload into a new array; Count and ElementAt
		/// walk the sequence again on each pass, so a lazily computed sequence is evaluated once
		/// per element.
		/// </summary>
		public static IEnumerable<Point2f> WallPositionToAngles(ISystemOfPlanes coordinatesystem, IEnumerable<Point2f> wallpoints, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			var retval = new Point2f[wallpoints.Count()];
			for (int i = 0; i < wallpoints.Count(); i++)
			{
				retval[i] = WallPositionToAngles(coordinatesystem, wallpoints.ElementAt(i), distance, walloffsetX, walloffsetY);
			}
			return retval;
		}

		/// <summary>
		/// Wall rectangle of an angle rectangle: the four angle corners are projected to the wall,
		/// the width comes from the bottom edge and the height from the left edge, and the origin
		/// is the bottom-left projection, with absolute values for the size.
		/// </summary>
		public static Rect2d AnglesToWallPosition(ISystemOfPlanes coordinatesystem, Rect2f anglerect, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			var rectbl = PointExtensions.BottomLeft(anglerect);
			var rectbr = PointExtensions.BottomRight(anglerect);
			var recttl = PointExtensions.TopLeft(anglerect);
			var rectur = PointExtensions.TopRight(anglerect);

			var r_bottomLeft = AnglesToWallPosition(coordinatesystem, rectbl, distance, walloffsetX, walloffsetY);
			var r_bottomright = AnglesToWallPosition(coordinatesystem, rectbr, distance, walloffsetX, walloffsetY);
			var r_topleft = AnglesToWallPosition(coordinatesystem, recttl, distance, walloffsetX, walloffsetY);
			var r_topright = AnglesToWallPosition(coordinatesystem, rectur, distance, walloffsetX, walloffsetY);

			var width = r_bottomLeft.X - r_bottomright.X;
			var height = r_topleft.Y - r_bottomLeft.Y;

			var narrowestmeasurements = new Rect2d(r_bottomLeft.X, r_bottomLeft.Y, Math.Abs(width), Math.Abs(height));
			return narrowestmeasurements;
		}

		/// <summary>
		/// Converts angles to a position on the wall
		/// </summary>
		/// <returns></returns>
		public static Point2d AnglesToWallPosition(ISystemOfPlanes coordinatesystem, Point2f angles, double distance, double walloffsetX = 0, double walloffsetY = 0)
		{
			// GetVector receives the Y angle first and X second, as in the ray-tracing Convert.
			var aa_projectedto_surface = coordinatesystem.GetVector(angles.Y, angles.X);
			// Dividing by the Z component and multiplying by distance scales the direction so it
			// ends on the plane at depth distance. Example: direction (0.1, 0.05, 0.5) and
			// distance 10 scale by 20 to (2, 1, 10), giving wall point (2, 1) before the offsets.
			var aa_vektor_photometric_bscs = aa_projectedto_surface / aa_projectedto_surface.GetZ() * distance;

			var x = aa_vektor_photometric_bscs.GetX() + walloffsetX;
			var y = aa_vektor_photometric_bscs.GetY() + walloffsetY;

			return new Point2d(x, y);
		}

		/// <summary>
		/// Samples an intensity distribution on a regular wall grid: each pixel's wall point at
		/// depth distance is converted to angles in the distribution's own coordinate system and
		/// interpolated. The result holds interpolated intensities per wall pixel, with no distance
		/// or incidence term, as a double image of the given resolution.
		/// </summary>
		[Obsolete("Old and slow version")]
		public static Mat ConvertBack(GeneralPhotometry.IntensityDistribution distribution, Rect2d wallrect, double distance, Size resolution)
		{
			var sw = Stopwatch.StartNew();
			Log.Info("Start ConvertBack");
			Mat retval = null;
			try
			{
				var sourceimage = distribution.GetMat();

				var intensities = new double[resolution.Width, resolution.Height];

				// Grid step per pixel. Example: a rectangle 4 wide at 400 pixels steps 0.01, so ix
				// = 100 lies at Left + 1.0.
				var deltax = wallrect.Width / resolution.Width;
				var deltay = wallrect.Height / resolution.Height;

				var v_ist_im_kart = Mathnet.Numerics.VectorExtensions.FromXYZ(0, 0, 1);

				var xmax = 0.0;
				var ymax = 0.0;
				int counter = 0;
				int totalpixels = resolution.Area();
				double percentage = 0;
				int percentageprecision = 2;
				var d = 1 / Math.Pow(10, percentageprecision);
				int pixelsteps = Math.Max(1, (int)(d * totalpixels));
				int nextnotificationstep = pixelsteps;
				for (int ix = 0; ix < resolution.Width; ix++)
				{
					percentage = 100.0 * ix / resolution.Width;
					// Only rows run in parallel here, with no L2I.Multithreading switch or core
					// limit; every iteration writes its own intensities cell.
					Parallel.For(0, resolution.Height, (iy) =>
					{
						var xpos = wallrect.Left + ix * deltax;
						var ypos = wallrect.Top + iy * deltay;
						xmax = Math.Max(xpos, xmax);
						ymax = Math.Max(ypos, ymax);
						var v_ist_im_soll = Mathnet.Numerics.VectorExtensions.FromXYZ(xpos, ypos, distance);
						var tup = distribution.CoordinateSystem.GetAngles(v_ist_im_soll);

						var intensity = distribution.Interpolate(tup, false);
						intensities[ix, iy] = intensity;
					});
					counter += resolution.Height;
					if (counter > nextnotificationstep)
					{
						while (counter > nextnotificationstep)
						{
							nextnotificationstep += pixelsteps;
						}
						percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
						Log.Debug("percentage(Imm2Ideg.ConvertBack)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
						GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(Imm2Ideg.ConvertBack)={(percentage * 100)}%", percentage));
					}
				}
				// Transposed so that image rows follow iy and columns follow ix.
				retval = Mat<double>.FromArray(intensities.Transpose());
				sw.Stop();
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"Imm2Ideg.ConvertBack finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			Log.Info("ConvertBack finished");
			return retval;
		}

		/// <summary>
		/// Computes a wall image directly from the distribution: for each wall pixel the physical
		/// point from calibration.WallRect is shifted by the wall offsets and placed at
		/// WallDistance, and its angles in the calibration's coordinate system are looked up in the
		/// distribution. Inside the distribution, intensity, distance and the incidence angle
		/// against the inverted wall normal go to BasicComputations.EfromI; outside it the pixel is
		/// 0. The result is mirrored left to right.
		/// </summary>
		public static Mat ConvertBackIlluminanceComputation(IntensityDistribution distribution, HeadlampCalibrationResult calibration)
		{
			Log.Info("Start ConvertBackIlluminanceComputation");
			var sw = Stopwatch.StartNew();
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalMessage($"Start ConvertBackIlluminanceComputation", false));

			var sourceimage = distribution.GetMat();
			if (L2I.SaveImages)
			{
				sourceimage.ToColorByteImage(1, true).SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "ConvertBackIlluminanceComputation.sourceimage.png"));
			}
			var sourcesize = sourceimage.Size();

			// The output size comes from the wall geometry calibration, so the result has the wall
			// photo's size; calibration.WallRect must have a value, or the first pixel throws into
			// the catch.
			var wallimagesize = calibration.WallGeometryCalibration.WallImageSize;

			var anglerect = GetDistributionRect(distribution);

			var retval = default(Mat);
			try
			{
				retval = new Mat<double>(wallimagesize);
				var angle_ret = new Mat<double>(wallimagesize);
				var distance_ret = new Mat<double>(wallimagesize);
				var indexer = ((Mat<double>)retval).GetIndexer();
				var angle_indexer = angle_ret.GetIndexer();
				var distance_indexer = distance_ret.GetIndexer();

				var wallnormalvector = calibration.WallSurfaceNormal;
				var turnedignwallinvnormalvector = new[] { -calibration.WallSurfaceNormal[0], -calibration.WallSurfaceNormal[1], -calibration.WallSurfaceNormal[2] };
				var wallinvnormalvector = new DenseVector(turnedignwallinvnormalvector);
				// Only a log entry: the distance and angle formulas still run with whatever normal
				// is given.
				if (wallinvnormalvector.GetX() != 0 || wallinvnormalvector.GetY() != 0)
				{
					Log.Error("Wall normal is not along Z axis!");
				}

				var totalpixelcount = wallimagesize.Area();

				var hmin = double.MaxValue;
				var hmax = double.MinValue;
				var vmin = double.MaxValue;
				var vmax = double.MinValue;
				var xmin = double.MaxValue;
				var xmax = double.MinValue;
				var ymin = double.MaxValue;
				var ymax = double.MinValue;
				var MaxPosH = 0.0;
				var MaxPosV = 0.0;
				var maxilluminance = 0.0;
				var maxXindex = 0;
				var maxYindex = 0;
				int counter = 0;
				var totalpixels = wallimagesize.Area();
				int widthcounter = 0;
				double percentage = 0;
				int percentageprecision = 2;
				var d = 1 / Math.Pow(10, percentageprecision);
				int pixelsteps = Math.Max(1, (int)(d * totalpixels));
				int nextnotificationstep = pixelsteps;
				if (L2I.Multithreading)
				{
					lock (indexer)
					{
						Parallel.For(0, wallimagesize.Width, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
						{
							Parallel.For(0, wallimagesize.Height, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
							{
								// Wall pixel to physical coordinates over WallRect, using the
								// Rect2d overloads, so row 0 maps to the Top-plus-height side.
								var valuex = MapPixelOnRectX(calibration.WallRect.Value, x, wallimagesize.Width);
								var valuey = MapPixelOnRectY(calibration.WallRect.Value, y, wallimagesize.Height);
								// Vector from the headlamp to the wall point: offsets subtracted,
								// Z fixed at WallDistance. Example: wall point (0.5, 0.2), offsets
								// (0.1, 0) and distance 10 give (0.4, 0.2, 10) with a length of
								// about 10.01.
								var v_ist_im_soll = new DenseVector(new[] { valuex - calibration.WallOffsetX, valuey - calibration.WallOffsetY, calibration.WallDistance });
								var wall2illumassurfacedistance = v_ist_im_soll.L2Norm();

								distance_indexer[y, x] = wall2illumassurfacedistance;

								var tup = calibration.CoordinateSystem.GetAngles(v_ist_im_soll);
								// Directions outside the distribution's angle range give 0 instead
								// of an extrapolated value.
								if (!distribution.ContainsValue(tup))
								{
									// Column Width - 1 - x mirrors the image horizontally.
									// Example: with a width of 1000, x = 0 is written to column
									// 999.
									indexer[y, wallimagesize.Width - 1 - x] = 0;
								}
								else
								{
									hmin = Math.Min(hmin, tup.Item2);
									hmax = Math.Max(hmax, tup.Item2);
									vmin = Math.Min(vmin, tup.Item1);
									vmax = Math.Max(vmax, tup.Item1);
									xmin = Math.Min(xmin, v_ist_im_soll.GetX());
									xmax = Math.Max(xmax, v_ist_im_soll.GetX());
									ymin = Math.Min(ymin, v_ist_im_soll.GetY());
									ymax = Math.Max(ymax, v_ist_im_soll.GetY());
									var intensity = distribution.Interpolate(tup, false);

									// Incidence angle between the ray and the inverted normal,
									// converted to degrees; a ray along that normal gives 0.
									var procesnormal = Mathnet.Numerics.VectorExtensions.IntersectionAngleRad(v_ist_im_soll, wallinvnormalvector);
									var procesnormaldeg = procesnormal * (180 / Math.PI);

									angle_indexer[y, x] = procesnormaldeg;
									// EfromI receives intensity, distance and incidence angle in
									// degrees, and its value is what the mirrored output pixel
									// holds.
									var evalhv = BasicComputations.EfromI(intensity, wall2illumassurfacedistance, procesnormaldeg);
									if (evalhv > maxilluminance)
									{
										maxilluminance = evalhv;
										MaxPosH = tup.Item2;
										MaxPosV = tup.Item1;
										maxXindex = wallimagesize.Width - 1 - x;
										maxYindex = y;
									}
									indexer[y, wallimagesize.Width - 1 - x] = evalhv;
								}
								{
									counter++;
									if (counter > nextnotificationstep)
									{
										while (counter > nextnotificationstep)
										{
											nextnotificationstep += pixelsteps;
										}
										percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
										Log.Debug("percentage(ConvertBackIlluminanceComputation)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
										GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(ConvertBackIlluminanceComputation)={(percentage * 100)}%", percentage));
									}
								}
							});
							{
								int count = widthcounter++;
							}
						});
					}
				}
				else
				{
					// Sequential branch with the same per-pixel steps as the parallel one.
					for (int x = 0; x < wallimagesize.Width; x++)
					{
						for (int y = 0; y < wallimagesize.Height; y++)
						{
							var valuex = MapPixelOnRectX(calibration.WallRect.Value, x, wallimagesize.Width);
							var valuey = MapPixelOnRectY(calibration.WallRect.Value, y, wallimagesize.Height);
							var v_ist_im_soll = new DenseVector(new[] { valuex - calibration.WallOffsetX, valuey - calibration.WallOffsetY, calibration.WallDistance });
							var wall2illumassurfacedistance = v_ist_im_soll.L2Norm();

							distance_indexer[y, x] = wall2illumassurfacedistance;

							var tup = calibration.CoordinateSystem.GetAngles(v_ist_im_soll);
							if (!distribution.ContainsValue(tup))
							{
								indexer[y, wallimagesize.Width - 1 - x] = 0;
							}
							else
							{
								hmin = Math.Min(hmin, tup.Item2);
								hmax = Math.Max(hmax, tup.Item2);
								vmin = Math.Min(vmin, tup.Item1);
								vmax = Math.Max(vmax, tup.Item1);
								xmin = Math.Min(xmin, v_ist_im_soll.GetX());
								xmax = Math.Max(xmax, v_ist_im_soll.GetX());
								ymin = Math.Min(ymin, v_ist_im_soll.GetY());
								ymax = Math.Max(ymax, v_ist_im_soll.GetY());
								var intensity = distribution.Interpolate(tup, false);

								var procesnormal = Mathnet.Numerics.VectorExtensions.IntersectionAngleRad(v_ist_im_soll, wallinvnormalvector);
								var procesnormaldeg = procesnormal * (180 / Math.PI);

								angle_indexer[y, x] = procesnormaldeg;
								var evalhv = BasicComputations.EfromI(intensity, wall2illumassurfacedistance, procesnormaldeg);
								if (evalhv > maxilluminance)
								{
									maxilluminance = evalhv;
									MaxPosH = tup.Item2;
									MaxPosV = tup.Item1;
									maxXindex = wallimagesize.Width - 1 - x;
									maxYindex = y;
								}
								indexer[y, wallimagesize.Width - 1 - x] = evalhv;
							}
							{
								counter++;
								if (counter > nextnotificationstep)
								{
									while (counter > nextnotificationstep)
									{
										nextnotificationstep += pixelsteps;
									}
									percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
									Log.Debug("percentage(ConvertBackIlluminanceComputation)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
									GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(ConvertBackIlluminanceComputation)={(percentage * 100)}%", percentage));
								}
							}
						}
						{
							int count = widthcounter++;
						}
					}
				}

				// Debug copies with L2I.SaveImages; the PF file carries the labels E, lx, m, x and
				// y and WallRect as its extent.
				if (L2I.SaveImages)
				{
					retval.ToColorByteImage(1.0 / 3, true).SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "ConvertBackIlluminanceComputation.result.png"));
				}
				if (L2I.SaveImages)
				{
					retval.SaveAsPF(Path.Combine(Path.GetTempPath() + "VeLAS", "ConvertBackIlluminanceComputation.result.pf"), "E", "lx", "m", "x", "y", calibration.WallRect.Value.ToRect2f());
				}
				sw.Stop();
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"ConvertBackIlluminanceComputation finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
				Log.Info("ConvertBackIlluminanceComputation finished");
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return retval;
		}

		/// <summary>
		/// Convenience overload that discards the wall rectangle computed by the main ConvertBack.
		/// </summary>
		public static Mat ConvertBack(IntensityDistribution distribution, Point2d lotfußpunkt, double distance, double wallpixelspermeter)
		{
			var wallrect = default(Rect2d);
			return ConvertBack(distribution, lotfußpunkt, distance, out wallrect, wallpixelspermeter);
		}

		/// <summary>
		/// Turns a distribution's angle image into a wall image at pixel density
		/// wallpixelspermeter: the distribution's angle rectangle is projected to a wall rectangle
		/// at distance and snapped to the pixel size, and each wall pixel is mapped back to angles
		/// and then to a source pixel for Cv2.Remap. wallrect returns the snapped wall rectangle.
		/// </summary>
		public static Mat ConvertBack(IntensityDistribution distribution, Point2d lotfußpunkt, double distance, out Rect2d wallrect, double wallpixelspermeter)
		{
			Log.Info("Starting Imm2Ideg.ConvertBack");
			var sw = Stopwatch.StartNew();
			var sourceimage = distribution.GetMat();
			var sourceresolution = sourceimage.Size();

			// Angle rectangle of the distribution: X spans the polar angles and Y the azimuth
			// angles, as built by GetDistributionRect.
			var anglerect = GetDistributionRect(distribution);
			wallrect = AnglesToWallPosition(CoordinateSystem, anglerect, distance);

			// Round snaps the wall rectangle to a grid of 1/wallpixelspermeter, so the pixel
			// counts below come out close to whole. Example: at 100 pixels per metre a width of
			// 3.2 gives 320 columns; the casts truncate any remainder.
			var wallrect_rounded = wallrect.Round(1.0 / wallpixelspermeter);
			wallrect = wallrect_rounded;

			int wallpixelcountwidth = (int)(wallrect_rounded.Width * wallpixelspermeter);
			int wallpixelcountheight = (int)(wallrect_rounded.Height * wallpixelspermeter);

			var wallsize = new Size(wallpixelcountwidth, wallpixelcountheight);

			var map_x_helf = new Mat<float>(wallsize);
			var map_y_helf = new Mat<float>(wallsize);

			var indexer_h = map_x_helf.GetIndexer();
			var indexer_v = map_y_helf.GetIndexer();

			int counter = 0;
			var totalpixels = wallsize.Area();
			double percentage = 0;
			int percentageprecision = 2;
			var d = 1.0 / Math.Pow(10, percentageprecision);
			int pixelsteps = Math.Max(1, (int)(d * totalpixels));
			int nextnotificationstep = pixelsteps;
			Mat mapping = null;
			try
			{
				if (L2I.Multithreading)
				{
					Parallel.For(0, wallpixelcountwidth, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (x) =>
					{
						Parallel.For(0, wallpixelcountheight, new ParallelOptions { MaxDegreeOfParallelism = L2I.Cores }, (y) =>
						{
							// Wall pixel (x, y) to wall coordinates inside the snapped rectangle.
							var wallpoint_in_m = MapPixelOnRectX(wallrect_rounded, x, wallpixelcountwidth);
							var wallpoint_in_m_y = MapPixelOnRectY(wallrect_rounded, y, wallpixelcountheight);
							// X is negated before the angle lookup, mirroring the wall
							// horizontally against the angle grid.
							var wallpoint_in_m2 = new Point2d(-wallpoint_in_m, wallpoint_in_m_y);

							// Angles in the shared CoordinateSystem, in the X/Y order
							// WallPositionToAngles assigns to its type.
							var anglepoint_in_p = WallPositionToAngles(CoordinateSystem, wallpoint_in_m2, distance);

							// Angles to source pixel over the distribution's angle rectangle; the
							// Rect2f overloads apply no vertical mirroring.
							var map_x_value = (float)MapRectOnPixelX(anglerect, anglepoint_in_p.X, sourceresolution.Width);
							var map_y_value = (float)MapRectOnPixelY(anglerect, anglepoint_in_p.Y, sourceresolution.Height);

							// [row y, column x], so Remap reads source position (map_x, map_y) for
							// output pixel (x, y).
							indexer_h[y, x] = map_x_value;
							indexer_v[y, x] = map_y_value;

							counter++;
						});
						if (counter > nextnotificationstep)
						{
							while (counter > nextnotificationstep)
							{
								nextnotificationstep += pixelsteps;
							}
							percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
							Log.Debug("percentage(ConvertBack)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
							GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(ConvertBack)={(percentage * 100)}%", percentage));
						}
					});
				}
				else
				{
					for (int x = 0; x < wallpixelcountwidth; x++)
					{
						for (int y = 0; y < wallpixelcountheight; y++)
						{
							var wallpoint_in_m = MapPixelOnRectX(wallrect_rounded, x, wallpixelcountwidth);
							var wallpoint_in_m_y = MapPixelOnRectY(wallrect_rounded, y, wallpixelcountheight);
							var wallpoint_in_m2 = new Point2d(-wallpoint_in_m, wallpoint_in_m_y);

							var anglepoint_in_p = WallPositionToAngles(CoordinateSystem, wallpoint_in_m2, distance);

							var map_x_temp_value = (float)MapRectOnPixelX(anglerect, anglepoint_in_p.X, sourceresolution.Width);
							var map_y_temp_value = (float)MapRectOnPixelY(anglerect, anglepoint_in_p.Y, sourceresolution.Height);

							indexer_h[y, x] = map_x_temp_value;
							indexer_v[y, x] = map_y_temp_value;
							counter++;
						}
						if (counter > nextnotificationstep)
						{
							while (counter > nextnotificationstep)
							{
								nextnotificationstep += pixelsteps;
							}
							percentage = Tools.Math.Rounding.Round((counter + 1) / (double)totalpixels, percentageprecision);
							Log.Debug("percentage(ConvertBack)=" + ((percentage * 100).ToString($"f{Math.Max(0, percentageprecision - 2)}") + "%"));
							GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"percentage(ConvertBack)={(percentage * 100)}%", percentage));
						}
					}
				}
				mapping = new Mat(wallsize, MatType.CV_64FC1);
				// Debug.Assert is checked only in debug builds; release builds remap other types
				// as they come.
				Debug.Assert(sourceimage.Type() == MatType.CV_64FC1);

				// Replicate repeats the nearest edge value for positions outside the angle image,
				// so wall areas beyond the distribution show edge values rather than zeros.
				Cv2.Remap(sourceimage, mapping, map_x_helf, map_y_helf, InterpolationFlags.Linear, BorderTypes.Replicate);
				if (L2I.SaveImages)
				{
					var mappingimage = mapping.ToColorByteImage(1.0 / 3, true);
					mappingimage.SaveImage(Path.Combine(Path.GetTempPath() + "VeLAS", "ConvertBackRemap.png"));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			// The end messages go out even after a failure, when mapping may be null.
			Log.Info("Imm2Ideg.ConvertBack finished");
			sw.Stop();
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MVVM.Messaging.TemporalPercentageMessage($"Imm2Ideg.ConvertBack finished in " + sw.ElapsedMilliseconds.ToString("f1") + "ms", 1));
			return mapping;
		}

		/// <summary>
		/// Wall image from a distribution through the calibration's inverse maps; returns null with
		/// a logged reason when the calibration is not valid, the inverse maps are missing or the
		/// wall geometry calibration is absent.
		/// </summary>
		public static Mat ConvertBack(IntensityDistribution distribution, HeadlampCalibrationResult calibration)
		{
			var intensitymat = distribution.GetMat();
			Mat converted = null;
			if (calibration.ValidCalibration)
			{
				if (calibration.MapXinverse == null || calibration.MapYinverse == null)
				{
					Log.Error("Maps in HeadlampCalibrationResult not computed");
					return null;
				}
				if (calibration.WallGeometryCalibration == null)
				{
					Log.Error("No WallGeometryCalibration available in HeadlampCalibrationResult calibration");
					return null;
				}
				var targetsize = calibration.WallImageSize;
				// Delegates with TargetSize as the distribution size and the wall photo size as
				// the output size.
				converted = ConvertBack(distribution, calibration.TargetSize, calibration.WallImageSize.Value, (Mat)calibration.MapXinverse, (Mat)calibration.MapYinverse);
			}
			else
			{
				Log.Warn("No valid headlamp calibration");
			}
			return converted;
		}

		/// <summary>
		/// Unwraps the distribution to its Mat and delegates to the Mat overload.
		/// </summary>
		public static Mat ConvertBack(GeneralPhotometry.IntensityDistribution distribution, Size intensityimagesize, Size wallimagesize, Mat mapxinverse, Mat mapyinverse)
		{
			var intensitymat = distribution.GetMat();
			return ConvertBack(intensitymat, intensityimagesize, wallimagesize, mapxinverse, mapyinverse);
		}

		/// <summary>
		/// Remaps an angle-grid image to the wall with inverse maps, linear interpolation and
		/// reflected borders. OpenCV sizes the result after the maps; wallimagesize only sizes the
		/// preallocated Mat.
		/// </summary>
		public static Mat ConvertBack(Mat intensitymat, Size intensityimagesize, Size wallimagesize, Mat mapxinverse, Mat mapyinverse)
		{
			Mat converted = null;
			try
			{
				_ = intensitymat.Size();
				// Only CV_32FC1 and CV_64FC1 inputs get an output Mat; for any other type
				// converted stays null and null is returned.
				if (intensitymat.Type() == MatType.CV_32FC1)
				{
					converted = new Mat<float>(wallimagesize);
				}
				else if (intensitymat.Type() == MatType.CV_64FC1)
				{
					converted = new Mat<double>(wallimagesize);
				}
				Cv2.Remap(intensitymat, converted, mapxinverse, mapyinverse, InterpolationFlags.Linear, BorderTypes.Reflect101);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return converted;
		}

		/// <summary>
		/// Wall image from an angle-grid Mat through the calibration's inverse maps. An input of
		/// TargetSize is remapped directly; an input the size of CropRect, with Crop set, is first
		/// placed into a TargetSize Mat at CropRect. Any other size returns null without a log
		/// entry.
		/// </summary>
		public static Mat ConvertBack(Mat distributionMat, HeadlampCalibrationResult calibration)
		{
			Mat converted = null;
			if (calibration.ValidCalibration)
			{
				if (calibration.MapXinverse == null || calibration.MapYinverse == null)
				{
					Log.Error("Maps in HeadlampCalibrationResult not computed");
					return null;
				}
				if (calibration.WallGeometryCalibration == null)
				{
					Log.Error("No WallGeometryCalibration available in HeadlampCalibrationResult calibration");
					return null;
				}
				var wallsize = calibration.WallImageSize;
				// Without a wall image size there is no output size, so null is returned.
				if (!wallsize.HasValue)
				{
					return null;
				}

				try
				{
					var sourceSize = distributionMat.Size();
					if (sourceSize == calibration.TargetSize)
					{
						converted = ConvertBack(distributionMat, calibration.TargetSize, calibration.WallImageSize.Value, (Mat)calibration.MapXinverse, (Mat)calibration.MapYinverse);
					}
					else if (sourceSize == calibration.CropRect.Size && calibration.Crop)
					{
						// The enlarged Mat is disposed after the remap; converted is a separate
						// Mat created by the Mat overload, so it stays valid.
						using (var extended_distributionMat = new Mat(calibration.TargetSize, distributionMat.Type()))
						{
							// A Mat over a region of another Mat shares its memory, so CopyTo
							// writes the cropped input into CropRect of the enlarged image.
							var roi_extended_distributionMat = new Mat(extended_distributionMat, calibration.CropRect);
							distributionMat.CopyTo(roi_extended_distributionMat);
							converted = ConvertBack(extended_distributionMat, calibration.TargetSize, calibration.WallImageSize.Value, (Mat)calibration.MapXinverse, (Mat)calibration.MapYinverse);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message, ex);
				}
			}
			else
			{
				Log.Warn("No valid headlamp calibration");
			}
			return converted;
		}

		/// <summary>
		/// Angle rectangle of a distribution: X from the polar minimum with the polar span as
		/// width, Y from the azimuth minimum with the azimuth span as height. Example: polar -10 to
		/// 10 and azimuth 0 to 360 give Rect2f(-10, 0, 20, 360).
		/// </summary>
		public static Rect2f GetDistributionRect(GeneralPhotometry.IntensityDistribution distribution)
		{
			float hmin = (float)distribution.AzimuthAngles.Min;
			float hmax = (float)distribution.AzimuthAngles.Max;
			var vmin = (float)distribution.PolarAngles.Min;
			var vmax = (float)distribution.PolarAngles.Max;

			// AAlphaSystem, VHSystem and BBetaSystem give the same layout; the is tests also match
			// subclasses.
			if (distribution.CoordinateSystem is GeneralPhotometry.AAlphaSystem)
			{
				return new Rect2f(vmin, hmin, vmax - vmin, hmax - hmin);
			}
			else if (distribution.CoordinateSystem is GeneralPhotometry.VHSystem)
			{
				return new Rect2f(vmin, hmin, vmax - vmin, hmax - hmin);
			}
			else if (distribution.CoordinateSystem is GeneralPhotometry.BBetaSystem)
			{
				return new Rect2f(vmin, hmin, vmax - vmin, hmax - hmin);
			}
			else
			{
				// Any other system calls Debugger.Break and returns default(Rect2f), an empty
				// rectangle at the origin.
				Debugger.Break();
			}
			return default;
		}
	}
}
