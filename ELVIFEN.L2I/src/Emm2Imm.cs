/*
 * Builds per-pixel correction maps that, when multiplied into a wall illuminance image, weight
 * each pixel by squared distance over cosine of incidence, and applies or inverts them. Two
 * overloads compute the map: one traces a Surface against a source at scheinwerferposition, the
 * other assumes a flat wall at a given perpendicular distance with its foot point at the origin.
 * Both share a one-entry static cache (lastresult plus the last* fields), so repeated calls with
 * equal inputs reuse the previous Mat. The Convert and ConvertBack overloads call these builders,
 * or take precomputed cosine and squared-distance maps, and multiply element-wise.
 */
using System;
using System.Threading.Tasks;
using ELVIFEN.Camera.Calibration;
using ELVIFEN.Tools.Data;
using ELVIFEN.OpenCVSharp;
using ELVIFEN.GeneralPhotometry.Raytracing;
using System.IO;
using log4net;
using System.Reflection;
using OpenCvSharp;
using MathNet.Numerics.Distributions;
using Point = ELVIFEN.GeneralPhotometry.Raytracing.Point;
using Vector = ELVIFEN.GeneralPhotometry.Raytracing.Vector;


namespace ELVIFEN.L2I
{
    public static class Emm2Imm
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool multithreading = false;
        private static bool _saveImages = true;

        public static bool SaveImages
        {
            get => _saveImages;
            set => _saveImages = value;
        }

        /// <summary>
        /// lastresult is shared by both map-building overloads, so whichever ran last owns it; the
        /// other overload's key fields decide whether it may be reused.
        /// </summary>
        private static Mat lastresult = null;
        private static ELVIFEN.GeneralPhotometry.Raytracing.Surface lastsurface = null;

        /// <summary>
        /// Traces every wall pixel back to scheinwerferposition and returns a map of squared
        /// distance divided by the cosine between that direction and the wall normal.
        /// </summary>
        public static Mat GetE2ICorrectionImage(ELVIFEN.GeneralPhotometry.Raytracing.Surface wall_in_m,
                                                Point scheinwerferposition,
                                                Vector scheinwerferorientierung,
                                                OpenCvSharp.Size wallresolution_in_px)  //correction image berechnen
        {
            Mat result = null;
            try
            {
                Log.Info("Starting Emm2Imm.GetE2ICorrectionImage");
                // Cache hit only when a result exists and all four inputs compare equal to the
                // ones stored after the previous successful build.
                if (lastresult != null && lastsurface == wall_in_m && lastscheinwerferposition == scheinwerferposition && lastscheinwerferorientierung == scheinwerferorientierung && lastresolution == wallresolution_in_px)
                {
                    result = lastresult;
                }
                else
                {
                    // Arrays are indexed [column, row], the reverse of image row-major order,
                    // which is why they are transposed before becoming a Mat.
                    double[,] correctionfactors = new double[(int)wallresolution_in_px.Width, (int)wallresolution_in_px.Height];
                    double[,] Cosinemap = new double[(int)wallresolution_in_px.Width, (int)wallresolution_in_px.Height];
                    double[,] Distancemap = new double[(int)wallresolution_in_px.Width, (int)wallresolution_in_px.Height];
                    double[,] DistancesquaredDividedByCos = new double[(int)wallresolution_in_px.Width, (int)wallresolution_in_px.Height];


                    double[] hv = wall_in_m.TryGetWidthLength(); // size of wall [width, heigth]

                    ELVIFEN.GeneralPhotometry.Raytracing.Ray scheinwerfer_strahl = new Ray(scheinwerferposition, scheinwerferorientierung);

                    double kürzestentfernung = 0; //evtl nicht nötig
                    // The ray from scheinwerferposition along scheinwerferorientierung hits the
                    // wall; that point, in uv, becomes the pixel origin, and its squared distance
                    // is the reference for Distancemap.
                    ELVIFEN.GeneralPhotometry.Raytracing.Vector scheinwerferpunkt_von_lotfußpunkt = (ELVIFEN.GeneralPhotometry.Raytracing.Vector)scheinwerfer_strahl.IntersectWith(wall_in_m, out kürzestentfernung, true);
                    double[] lotfusspunkt_uv = wall_in_m.GetUVfromPointInFace((Point)scheinwerferpunkt_von_lotfußpunkt);   //uv-Koordinate im bild basierend auf Scheinwerferorientierung

                    Vector entferungzwischenscheinwerferundlotfusspunkt = scheinwerferpunkt_von_lotfußpunkt - (Vector)scheinwerferposition;

                    double entferungSquared = entferungzwischenscheinwerferundlotfusspunkt.LengthSquared;

                    double percentage = 0;
                    for (int i = 0; i < wallresolution_in_px.Width; i++)
                    {
                        percentage = (i + 1) / (double)wallresolution_in_px.Width;
                        Log.Debug("percentage(GetE2ICorrectionImage)=" + (percentage * 100).ToString("f2"));

                        for (int j = 0; j < wallresolution_in_px.Height; j++)
                        {
                            // Pixel index is scaled to [0,1) and shifted by the hit point's uv;
                            // for a 1000 px wide wall with the hit at u = 0.5, column 500 gives x
                            // = 0.
                            double x = (i / (double)wallresolution_in_px.Width) - lotfusspunkt_uv[0];  //skalierung auf uv-System Koordinate[0,1](width) und [0,1](height)
                            double y = (j / (double)wallresolution_in_px.Height) - lotfusspunkt_uv[1];


                            ELVIFEN.GeneralPhotometry.Raytracing.Point wallpoint = (ELVIFEN.GeneralPhotometry.Raytracing.Point)wall_in_m.GetVector(x, y); //position of  iteration in wall, roational invarient

                            ELVIFEN.GeneralPhotometry.Raytracing.Vector gerade_wandpunkt_scheinwerfer = new Vector(wallpoint, scheinwerferposition); //Iteration to light source

                            // The angle is in degrees, hence the conversion to radians before
                            // Math.Cos.
                            double angle = Vector.AngleTo(gerade_wandpunkt_scheinwerfer, wall_in_m.Normal);

                            Cosinemap[i, j] = angle;  //in degrees

                            double cosfactor = Math.Cos(angle * (Math.PI / 180));


                            correctionfactors[i, j] = 1 / cosfactor;

                            // Equals 1 at the hit point and grows with distance; a pixel whose
                            // squared distance is twice the reference gets 2.
                            double distancefactor = gerade_wandpunkt_scheinwerfer.LengthSquared / entferungSquared; //(Price of quadratic distance Falloff)

                            Distancemap[i, j] = distancefactor;

                            // The returned value uses absolute squared distance, not Distancemap's
                            // ratio; at 60° (cos 0.5) and squared distance 4 the cell is 8.
                            DistancesquaredDividedByCos[i, j] = (gerade_wandpunkt_scheinwerfer.LengthSquared) / (cosfactor);
                        }

                    }

                    // Only this map is returned and cached; the 1/cos and distance-ratio maps are
                    // written out as PNGs only.
                    result = Mat.FromArray(Arrays.Transpose(DistancesquaredDividedByCos));


                    Mat.FromArray(Arrays.Transpose(correctionfactors)).SaveColorImage(Path.Combine(Path.GetTempPath() + "VeLAS", "cos_correction3D.png"), 0.3333333333333333);


                    Mat.FromArray(Arrays.Transpose(Distancemap)).SaveColorImage(Path.Combine(Path.GetTempPath() + "VeLAS", "dist_correction3D.png"), 0.3333333333333333);
                }

                lastsurface = wall_in_m;
                // NaN never compares equal, so the Rect2d overload's cache test cannot match a
                // result built here.
                lastdistance = double.NaN;
                lastscheinwerferposition = scheinwerferposition;
                lastscheinwerferorientierung = scheinwerferorientierung;
                lastresolution = wallresolution_in_px;
                lastresult = result;
                Log.Info("Emm2Imm.GetE2ICorrectionImage finished");
            }

            catch (Exception e)
            {
                // Errors are logged, not rethrown; the caller gets whatever result held, null if
                // the failure happened before the map was built, and the cache keys are then left
                // unchanged.
                Log.Error(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Cache keys for the last computed map; lastresolution is shared by both building
        /// overloads.
        /// </summary>
        private static Rect2d lastwallgeometry;
        private static double lastdistance;
        private static OpenCvSharp.Size lastresolution;
        private static Point lastscheinwerferposition;
        private static Vector lastscheinwerferorientierung;

        /// <summary>
        /// Places the wall so that lotfußpunkt, given in wall coordinates from the top-left corner,
        /// becomes the origin of the flat-wall model.
        /// </summary>
        public static Mat GetE2ICorrectionImage(OpenCvSharp.Size2d wallsize, double distance, OpenCvSharp.Size resolution, Point2d lotfußpunkt)  //correction image berechnen
        {
            Mat result = null;
            try
            {
                // For a 2 × 1 wall with lotfußpunkt (1, 0.5) the rectangle's top-left is (-1,
                // -0.5), putting the foot point at the wall centre.
                result = GetE2ICorrectionImage(new Rect2d(-lotfußpunkt.X, -lotfußpunkt.Y, wallsize.Width, wallsize.Height), distance, resolution);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Flat-wall model: the source sits at perpendicular distance `distance` above the origin
        /// of wallgeometry's coordinate plane.
        /// </summary>
        public static Mat GetE2ICorrectionImage(Rect2d wallgeometry, double distance, OpenCvSharp.Size resolution)  //correction image berechnen
        {
            Mat result = null;
            Log.Info("Starting Emm2Imm.GetE2ICorrectionImage");
            try
            {
                // Any result from the Surface overload leaves lastdistance as NaN, so this test
                // fails and the map is rebuilt.
                if (lastresult != null && lastwallgeometry == wallgeometry && lastdistance == distance && lastresolution == resolution)
                {
                    result = lastresult;
                }
                else
                {
                    double[,] correctionfactors = new double[resolution.Width, resolution.Height];
                    // Size of one pixel in wall units; pixel (i, y) maps to its top-left corner,
                    // not its centre.
                    var pixelwidth = wallgeometry.Width / resolution.Width;
                    var pixelheight = wallgeometry.Height / resolution.Height;
                    var distancesquared = distance * distance;
                    double percentage = 0;

                    for (int i = 0; i < resolution.Width; i++)
                    {
                        percentage = (i + 1) / (double)resolution.Width;
                        Log.Debug("percentage(GetE2ICorrectionImage)=" + (percentage * 100).ToString("f2"));
                        // Each row index writes only its own cell, so the parallel writes do not
                        // overlap, and Parallel.For returns before i advances.
                        Parallel.For(0, resolution.Height, y =>
                        {
                            Point2d punkt = new Point2d(i * pixelwidth, y * pixelheight);
                            punkt = punkt + wallgeometry.TopLeft;
                            // Straight-line distance from the source to the wall point, the
                            // perpendicular distance being the third component.
                            var distpoint = Math.Sqrt(punkt.X * punkt.X + punkt.Y * punkt.Y + distancesquared);

                            // cos(angle) equals distance / distpoint, so fac reduces to distpoint³
                            // / distance; with distance 10 and the point at (10, 0), distpoint ≈
                            // 14.14 and fac ≈ 282.8, while the foot point gives 100.
                            var angle = Math.Acos(distance / distpoint);
                            var fac = distancesquared / Math.Pow(Math.Cos(angle), 2);
                            fac = fac / Math.Cos(angle);
                            correctionfactors[i, y] = fac;
                        });
                    }

                    result = Mat.FromArray(Arrays.Transpose(correctionfactors));

                }

                // Updated even on a cache hit, which is harmless because the values are equal
                // then.
                lastwallgeometry = wallgeometry;
                lastdistance = distance;
                lastresolution = resolution;
                lastresult = result;
                Log.Info("Emm2Imm.GetE2ICorrectionImage finished");
            }

            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// The map's resolution is taken from the image itself so the element-wise Mul has matching
        /// sizes; returns null on any logged failure.
        /// </summary>
        public static Mat Convert(Mat illuminanceimage, Rect2d wallgeometry, double distance)
        {
            Mat result = null;
            try
            {
                Mat correctionfactors = GetE2ICorrectionImage(wallgeometry, distance, illuminanceimage.Size());
                result = (Mat)illuminanceimage.Mul(correctionfactors);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }


        public static Mat Convert(Mat illuminanceimage, ELVIFEN.GeneralPhotometry.Raytracing.Surface wall_in_m,
                                    Point scheinwerferposition,
                                    Vector scheinwerferorientierung,
                                    OpenCvSharp.Size wallresolution_in_px)
        {
            Mat result = null;
            try
            {
                // Unlike the Rect2d variant, resolution is passed in and must match
                // illuminanceimage's size for Mul to succeed.
                Mat correctionfactors = GetE2ICorrectionImage(wall_in_m, scheinwerferposition, scheinwerferorientierung, wallresolution_in_px);
                result = illuminanceimage.Mul(correctionfactors);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }


        /// <summary>
        /// Inverse of Convert: divides out the same factors by multiplying with their reciprocals.
        /// </summary>
        public static Mat ConvertBack(Mat luminousintensityimage, Rect2d wallgeometry, double distance, OpenCvSharp.Size resolution)
        {
            Mat result = null;
            try
            {

                Mat correctionfactors = GetE2ICorrectionImage(wallgeometry, distance, resolution);

                Mat correctionfactorsinverted = 1 / correctionfactors;

                // Halts in an attached debugger if inversion changed the matrix size; execution
                // otherwise continues.
                if (correctionfactors.Size() != correctionfactorsinverted.Size())
                {
                    System.Diagnostics.Debugger.Break();
                }

                result = (Mat)luminousintensityimage.Mul(correctionfactorsinverted);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            return result;
        }


        /// <summary>
        /// Derives pixel resolution from the wall size; a 2.5 m wide wall at the default 1000 px/m
        /// gives 2500 columns.
        /// </summary>
        public static Mat ConvertBack(Mat luminousintensityimage, Rect2d wallgeometry, double distance, double wallpixelspermeter = 1000)
        {
            OpenCvSharp.Size wallresolution_in_px = new OpenCvSharp.Size((int)Math.Round(wallgeometry.Width * wallpixelspermeter, 0), (int)Math.Round(wallgeometry.Height * wallpixelspermeter, 0));
            return ConvertBack(luminousintensityimage, wallgeometry, distance, wallresolution_in_px);
        }

        /// <summary>
        /// Uses precomputed maps from a photometry calibration instead of a geometric model.
        /// </summary>
        public static Mat Convert(Mat wallilluminanceimage, ELVIFEN.L2I.Calibrations.PhotometryCalibrationResult photometriccalibration)
        {
            Mat result = null;
            var wallcosmap = photometriccalibration.WallCosMap;
            var walldsquaredmap = photometriccalibration.WallDistanceSquaredMap;
            result = Convert(wallilluminanceimage, wallcosmap, walldsquaredmap);
            // A zero cosine or other invalid input yields infinite or NaN cells, so the product
            // passes through FilterNaNInf before returning.
            MatExtensions.FilterNaNInf(ref result);
            return result;
        }

        /// <summary>
        /// Result is wallilluminanceimage × walldistancesquaredmap ÷ wallcosinemap element-wise;
        /// e.g. illuminance 50 with squared distance 4 and cosine 0.5 gives 400.
        /// </summary>
        public static Mat Convert(Mat wallilluminanceimage, Mat wallcosinemap, Mat walldistancesquaredmap)
        {
            Mat result = new Mat();

            // Diagnostic dumps are written only when L2I.SaveImages is set; null checks here guard
            // only the saving.
            if (wallilluminanceimage != null && L2I.SaveImages)
            {
                wallilluminanceimage.SaveAsPF(System.IO.Path.Combine(Path.GetTempPath() + "VeLAS", "Emm2Imm.wallilluminanceimage.pf"));
            }
            if (wallcosinemap != null && L2I.SaveImages)
            {
                wallcosinemap.SaveAsPF(System.IO.Path.Combine(Path.GetTempPath() + "VeLAS", "Emm2Imm.wallcosinemap.pf"));
            }
            if (walldistancesquaredmap != null && L2I.SaveImages)
            {
                walldistancesquaredmap.SaveAsPF(System.IO.Path.Combine(Path.GetTempPath() + "VeLAS", "Emm2Imm.walldistancesquaredmap.pf"));
            }

            // The maps are cloned so that type conversion never alters the caller's Mats; a null
            // map throws at Clone and this method has no catch.
            using (var wallcosinemap_compute = wallcosinemap.Clone())
            using (var walldistancesquaredmap_compute = walldistancesquaredmap.Clone())
            {
                if (L2I.SaveImages)
                {
                    wallcosinemap.ToGreyByteImage(1, 0).SaveImage(System.IO.Path.Combine(Path.GetTempPath() + "VeLAS", "Emm2Imm.Convert.wallcosinemap.png"));
                }
                var targettype = wallilluminanceimage.Type();
                // Cv2.Divide and Multiply require equal types, so both maps are converted to the
                // illuminance image's type when it differs.
                if (wallcosinemap.Type() != targettype)
                {
                    wallcosinemap.ConvertTo(wallcosinemap_compute, targettype);
                }
                if (walldistancesquaredmap.Type() != targettype)
                {
                    walldistancesquaredmap.ConvertTo(walldistancesquaredmap_compute, targettype);
                }
                if (L2I.SaveImages)
                {
                    wallcosinemap_compute.ToGreyByteImage(1, 0).SaveImage(System.IO.Path.Combine(Path.GetTempPath() + "VeLAS", "Emm2Imm.Convert.wallcosinemap_compute.png"));
                }
                using (var correctionmat = new Mat(wallilluminanceimage.Size(), wallilluminanceimage.Type(), Scalar.Black))
                {
                    // The quotient lives only inside this using block; the product mat is
                    // returned, so the caller owns and must dispose it.
                    Cv2.Divide(walldistancesquaredmap_compute, wallcosinemap_compute, correctionmat);
                    var emm_at_wall_wo_cosx_part = new Mat(wallilluminanceimage.Size(), wallilluminanceimage.Type(), Scalar.Black);
                    Cv2.Multiply(wallilluminanceimage, correctionmat, emm_at_wall_wo_cosx_part);
                    result = emm_at_wall_wo_cosx_part;
                }
            }
            return result;
        }
    }
}
