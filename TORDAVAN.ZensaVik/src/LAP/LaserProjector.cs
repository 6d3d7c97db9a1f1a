/*
 * Wraps a native projector adapter library called through P/Invoke and turns geometry text into
 * projected lines, arcs, circles and rectangles. Construction hooks managed assembly resolution
 * and points the native DLL search path at the folder matching the process bitness, and Connect
 * must succeed before anything is drawn. ProjectionAddModel and ProjectionAddModelFromString clear
 * the current projection and parse lines into modal NCBlock state. Each shape goes through the
 * shared offset, mirror and scale transform into the native add calls, and the result is then
 * shown; _Close clears and shuts the native side down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Data;
using VELNENEX.Core;

namespace TORDAVAN.ZensaVik.LAP
{
    /// <summary>
    /// Connection state lives in _isconnected, which only Connect sets; ProjectionClear,
    /// ProjectionShow and ProjectionAddModelFromString refuse to act while it is false.
    /// </summary>
    public class LaserProjector : Device
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);      

        /// <summary>
        /// Win32 call that adds a folder to the process DLL search path, so the DllImport targets
        /// in NativeMethods can load from the dll\x64 or dll\x86 folder.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "SetDllDirectory")]
        private static extern bool SetDllDirectory(string lpPathName);

        public VELNENEX.Core.Application Application { get; private set; } = null;

        private bool _isconnected = false;
        private string _lastErrorMsg = null;
        /// <summary>
        /// Transform shared by the ProjectionAdd helpers: x' = x·xmirr·scale + xoff and y' =
        /// y·scale + yoff. For example, xmirr −1, scale 2 and xoff 10 map x = 3 to 4;
        /// ProjectionSetXMirror keeps xmirr at 1 or −1.
        /// </summary>
        public double xoff = 0;
        public double yoff = 0;
        public double xmirr = 1;
        public double scale = 1;

        private string _geometryFileFolder = @"C:\ELVIFEN\LAPProjector\geo";

        /// <summary>
        /// Order matters, because CutoffDisplayGeometryNames picks entries by index; inserting or
        /// moving a name changes which file a label resolves to.
        /// </summary>
        public static readonly List<string> GeometryFiles = new List<string>(new string[]{"CIE-S021_GLARE-REGION.geo",
                                                                    "ECE-R 112 L-COL-25.geo",
                                                                    "ECE-R 112 R-COL-25.geo",
                                                                    "ECE-R 112 R-STREET-25.geo",
                                                                    "ECE-R019_COL_SYM.geo",
                                                                    "ECE-R020_COL_15-ASYM.geo",
                                                                    "ECE-R112_COL_45-ASYM.geo",
                                                                    "ECE-R123_COL_ZONE-IIIA.geo",
                                                                    "ECE-R123_COL_ZONE-IIIB.geo",
                                                                    "HV_WITH_AXES.geo",
                                                                    "ELVIFEN Logo large.geo",
                                                                    "ELVIFEN Logo small.geo",
                                                                    "ELVIFEN Logo.geo",
                                                                    "POINT_MARK.geo",
                                                                    "ROAD-25.geo"});

        /// <summary>
        /// Built on the first read of CutoffDisplayGeometryNames and reused afterwards.
        /// </summary>
        private static Dictionary<string, string> _cutoffDisplayGeometryNames = null;

        /// <summary>
        /// Text for native result codes 0 to −7, looked up by ProjectionShow when the show call
        /// returns a negative code.
        /// </summary>
        private readonly SortedDictionary<int, string> ErrorMsg = new SortedDictionary<int, string>
        {
            { 0,  "Operation succesfully" },
            { -1, "Can't ceate adapter" },
            {-2, "Can't ceate gateway" },
            {-3, "Can't ceate port" },
            {-4, "Can't ceate projector" },
            {-5, "Can't ceate calibration" },
            {-6, "Can't ceate trajectory" },
            { -7, "Can't ceate projection"}
        };

        /// <summary>
        /// The resolve handler is attached before the DLL path is set, and a failed path setup only
        /// logs a warning, so construction completes either way.
        /// </summary>
        public LaserProjector(VELNENEX.Core.Application application)
        {
            this.Application = application;
            // The handler is never detached in this class.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolve);
            if (EnsureDLLPath())
            {
                Log.Info("LAP DLL path is set");
            }
            else
            {
                Log.Warn("Error setting DLL path");
            }
        }

        /// <summary>
        /// Checks that all four adapter DLLs exist in both dll\x64 and dll\x86 under the current
        /// directory, then copies the set matching the process bitness into the current directory.
        /// A failed copy is logged and makes the result false, but the remaining files are still
        /// tried; missing sources return false without copying anything.
        /// </summary>
        private bool EnsureDllCopy()
        {
            bool copy = true;
            //check necessity of copy operation
            string[] FILENAMES = new string[] { @"DeviceProjector.dll", @"GatewayEthernet.dll", @"LAPAdapter.dll", @"SynchroNet.dll" };
            bool dll_srcfiles_ok = true;
            for (int i = 0; i < FILENAMES.Length; i++)
            {
                string assemblyfolderpath64 = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x64"));
                string assemblyfolderpath86 = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x86"));
                string file64src = System.IO.Path.Combine(assemblyfolderpath64, FILENAMES[i]);
                string file86src = System.IO.Path.Combine(assemblyfolderpath86, FILENAMES[i]);               
                // The &= keeps the flag false once any one of the eight files, four names in two
                // folders, is missing.
                dll_srcfiles_ok &= new FileInfo(file64src).Exists;
                dll_srcfiles_ok &= new FileInfo(file86src).Exists;

            }
            if (dll_srcfiles_ok)
            {
                
                string srcfilepath = "";
                if (Environment.Is64BitProcess)
                {
                    srcfilepath = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x64"));
                }
                else
                {
                    srcfilepath = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x86"));
                }
                for (int i = 0; i < FILENAMES.Length; i++)
                {

                    try
                    {
                        // With overwrite set to true, an existing copy in the current directory is
                        // replaced, e.g. one from the other bitness.
                        System.IO.File.Copy(System.IO.Path.Combine(srcfilepath, FILENAMES[i]), System.IO.Path.Combine(Environment.CurrentDirectory, FILENAMES[i]), true);
                    }
                    catch (Exception er)
                    {
                        Log.Error(er.Message, er);
                        copy = false;
                    }
                }
                return copy;
            }
            else
            {
                Log.Error("Missing source DLLs in LaserProjectorUnit");
                return false;
            }
        }

        /// <summary>
        /// Runs the same source check as EnsureDllCopy, but registers the bitness-matching folder
        /// with SetDllDirectory instead of copying. The result starts true and only SetDllDirectory
        /// returning false clears it, so missing sources log a warning and still return true.
        /// </summary>
        private bool EnsureDLLPath()
        {
            bool copy = true;
            string[] FILENAMES = new string[] { @"DeviceProjector.dll", @"GatewayEthernet.dll", @"LAPAdapter.dll", @"SynchroNet.dll" };
            bool dll_srcfiles_ok = true;
            for (int i = 0; i < FILENAMES.Length; i++)
            {
                string assemblyfolderpath64 = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x64"));
                string assemblyfolderpath86 = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x86"));
                string file64src = System.IO.Path.Combine(assemblyfolderpath64, FILENAMES[i]);
                string file86src = System.IO.Path.Combine(assemblyfolderpath86, FILENAMES[i]);
                dll_srcfiles_ok &= new FileInfo(file64src).Exists;
                dll_srcfiles_ok &= new FileInfo(file86src).Exists;

            }
            if (dll_srcfiles_ok)
            {

                string srcfilepath = "";
                if (Environment.Is64BitProcess)
                {
                    srcfilepath = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x64"));
                }
                else
                {
                    srcfilepath = System.IO.Path.Combine(Environment.CurrentDirectory, Path.Combine("dll", "x86"));
                }
                //put unmanaged dll folder into paths
                copy &= SetDllDirectory(srcfilepath);
            }
            else
            { Log.Warn("DLL sources are NOT AVAILABLE"); }
            return copy;
        }

        /// <summary>
        /// Called by the runtime when a managed assembly cannot be found. It keeps the simple name
        /// before the first comma, so "Foo, Culture=neutral" gives Foo.dll, and loads that file
        /// from the x64 or x86 subfolder of the application base. Returning null lets the normal
        /// load failure stand.
        /// </summary>
        private System.Reflection.Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Extract the name of the DLL from the full assembly name.
            string dllName = args.Name.Split(new char[] { ',' }, 2)[0] + ".dll";
            string dllPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86", dllName);

            System.Reflection.Assembly ass = null;
            if (File.Exists(dllPath))
                ass = System.Reflection.Assembly.LoadFile(dllPath);
            return ass;
        }

        public bool IsConnected
        {
            get { return this._isconnected; }
        }

        /// <summary>
        /// Maps display labels to file names in GeometryFiles by fixed index (4 to 9 and 14); for
        /// example "HB" resolves to GeometryFiles[9].
        /// </summary>
        public static Dictionary<string, string> CutoffDisplayGeometryNames
        {
            get
            {
                if (_cutoffDisplayGeometryNames == null)
                {
                    _cutoffDisplayGeometryNames = new Dictionary<string, string>();
                    _cutoffDisplayGeometryNames.Add("Fog", GeometryFiles[4]);
                    _cutoffDisplayGeometryNames.Add("LB 15°", GeometryFiles[5]);
                    _cutoffDisplayGeometryNames.Add("LB 45°", GeometryFiles[6]);
                    _cutoffDisplayGeometryNames.Add("AFS-C", GeometryFiles[7]);
                    _cutoffDisplayGeometryNames.Add("AFS-E", GeometryFiles[8]);
                    _cutoffDisplayGeometryNames.Add("HB", GeometryFiles[9]);
                    // Index 14 is the last entry, so GeometryFiles must hold at least 15 names.
                    _cutoffDisplayGeometryNames.Add("Road projection", GeometryFiles[14]);
                }
                return _cutoffDisplayGeometryNames;
            }
        }

        /// <summary>
        /// Base folder that DisplayGeometryFile combines with a bare file name; ProjectionAddModel
        /// takes full paths and does not use it.
        /// </summary>
        public string GeometryFileFolder
        {
            get { return _geometryFileFolder; }
            set { _geometryFileFolder = value; }
        }

        /// <summary>
        /// Displays the geometry (*.geo) filename in the projector
        /// Filepath is taken from GeometryFileFolder
        /// </summary>
        /// <param name="filename">geometry file</param>
        /// <returns></returns>
        public bool DisplayGeometryFile(string filename)
        {
            // Stays false unless the file exists under GeometryFileFolder and ProjectionAddModel
            // returns 0; any exception is caught and also yields false.
            bool ret = false;
            try
            {
                string filepath = Path.Combine(this.GeometryFileFolder, filename);
                if ((new FileInfo(filepath)).Exists)
                {
                    int apres = ProjectionAddModel(filepath);
                    if (apres == 0)
                    {
                        ret = true;
                    }
                }
                else
                {
                    Log.Warn("Geometry file does not exist");
                }
                
            }
            catch (Exception ei)
            {
                string msg = ei.Message;
            }
            return ret;
        }


        public override bool _Initialize()
        {
            return base._Initialize();
        }

        public override bool _Open()
        {
            var dummy = base._Open();
            return dummy;
        }

        /// <summary>
        /// The projection is cleared only while still connected, because ProjectionClear checks
        /// that, but the native adapter is shut down in every case.
        /// </summary>
        public override void _Close()
        {
            ProjectionClear();
            NativeMethods.LapCleanup();
        }

        public void Dispose()
        {
            this._Close();
        }

        /// <summary>
        /// Asks the native side to write its last error text into a 255-byte buffer and decodes the
        /// returned byte count as ASCII. An empty message therefore means no error, which is how
        /// Connect decides success. The text is also stored as LastErrorMsg; if the call throws,
        /// the exception is logged and the previously stored message is returned.
        /// </summary>
        public string GetLastErrorMsg()
        {
            byte[] buffer = new byte[255];

            try
            {
                int n = NativeMethods.LapLastError(buffer);
                // A count above 255 makes GetString throw, and the catch below logs it.
                _lastErrorMsg = Encoding.ASCII.GetString(buffer, 0, n);
                if (!string.IsNullOrEmpty(_lastErrorMsg))
                {
                    Log.Info("LAPProjector error: " + _lastErrorMsg);
                }
            }
            catch (Exception ei)
            {
                Log.Error(ei.Message, ei);
            }

            return _lastErrorMsg;
        }

        public string LastErrorMsg
        {
            get
            {
                return _lastErrorMsg;
            }
            private set
            {
                _lastErrorMsg = value;
            }
        }

        /// <summary>
        /// Success is judged by GetLastErrorMsg returning empty text after LapStartup, not by
        /// LapStartup's return value. A missing calibration file logs a warning, returns false and
        /// leaves IsConnected unchanged.
        /// </summary>
        public bool Connect(string networkadaptername, int baudrate, string calibrationfilename)
        {
            bool retBool = false;

            try
            {
                if ((new FileInfo(calibrationfilename)).Exists)
                {
                    NativeMethods.LapStartup(networkadaptername, baudrate, calibrationfilename);
                    string lastErrorMsg = GetLastErrorMsg();

                    if (string.IsNullOrEmpty(lastErrorMsg))
                    {
                        retBool = true;
                    }
                    else
                    {
                        retBool = false;
                    }

                    // Set after every startup attempt, so a failed reconnect clears an earlier
                    // connected state.
                    this._isconnected = retBool;
                }
                else
                { Log.Warn("LAPPRojector: Calibrationfile not found");}
            }
            catch (Exception ei)
            {
                string lastErrorMsg = GetLastErrorMsg();
                Log.Error(ei.Message, ei);
                retBool = false;
            }

            return retBool;
        }

        /// <summary>
        /// Connects with temputary created calibration file. Content from ProjectorConfig
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool Connect(LaserProjectorConfig config)
        {
            bool retBool = false;
            bool writeok = false;
            // GetTempFileName creates an empty file on disk, which is why the finally block
            // deletes it even after the early null-config return.
            string calibrationfilename = Path.GetTempFileName();
            try
            {
                if (config == null) 
                {
                    Log.Error("ProjectorConfig is empty");
                    return false;
                }
                // The temporary file is overwritten with the calibration content and closed before
                // the other Connect overload opens it by path.
                using (StreamWriter sw = new StreamWriter(calibrationfilename, false))
                {
                    sw.Write(config.CalibrationFilenameContent);
                    sw.Close();
                    sw.Dispose();
                    writeok = true;
                }
                if (writeok && (new FileInfo(calibrationfilename)).Exists)
                {
                    retBool = this.Connect(config.NetworkInterface, config.BaudRate, calibrationfilename);
                }
                else
                { Log.Warn("LAPPRojector: Calibrationfile not found"); }
            }
            catch (Exception ei)
            {
                string lastErrorMsg = GetLastErrorMsg();
                Log.Error(ei.Message, ei);
                retBool = false;
            }
            finally
            {
                if ((new FileInfo(calibrationfilename)).Exists)
                {
                    File.Delete(calibrationfilename);
                }
            }
            return retBool;
        }

        private void ProjectionSetOffset(double x, double y)
        {
            this.xoff = x;
            this.yoff = y;
        }

        private void ProjectionSetScale(double factor)
        {
            this.scale = factor;
        }

        /// <summary>
        /// Mirroring flips only x: the factor multiplies x coordinates and rectangle widths, never
        /// radii, heights or y.
        /// </summary>
        private void ProjectionSetXMirror(bool on)
        {
            this.xmirr = on ? -1 : 1;
        }

        /// <summary>
        /// Both endpoints go through the shared transform, and the native call's code is returned.
        /// </summary>
        private int ProjectionAddLine(double x0, double y0, double x1, double y1, int color)
        {
            x0 *= (xmirr * scale);
            y0 *= (scale);
            x1 *= (xmirr * scale);
            y1 *= (scale);
            x0 += xoff;
            y0 += yoff;
            x1 += xoff;
            y1 += yoff;
            return NativeMethods.LapProjectionAddLine(x0, y0, x1, y1, color);
        }

        /// <summary>
        /// Draws each consecutive point pair as a separate line and stops at the last point of the
        /// shorter array, so fewer than two points draw nothing and return 1. The returned code is
        /// the bitwise AND of 1 and every line's native code.
        /// </summary>
        private int ProjectionAddPolyline(double[] x, double[] y, int color)
        {
            int apres = 1;
            for (int i = 0; i < x.Length - 1 && i < y.Length - 1; i++)
            {
                double d0 = (xmirr * scale * x[i]) + xoff, d1 = (scale * y[i]) + yoff, d2 = (xmirr * scale * x[i + 1]) + xoff, d3 = (scale * y[i + 1]) + yoff;
                apres &= NativeMethods.LapProjectionAddLine(d0, d1, d2, d3, color);
            }
            return apres;
        }

        /// <summary>
        /// Width is multiplied by xmirr, so in mirrored mode a positive width turns negative and
        /// the rectangle extends to the left of its transformed corner.
        /// </summary>
        private int ProjectionAddRect(double x, double y, double width, double heigth, int color)
        {
            x *= (xmirr * scale);
            y *= (scale);
            width *= (xmirr * scale);
            heigth *= (scale);
            x += xoff;
            y += yoff;
            return NativeMethods.LapProjectionAddRect(x, y, width, heigth, color);
        }

        /// <summary>
        /// The radius is scaled but not mirrored; the angles a0 and a1 pass through unchanged.
        /// </summary>
        private int ProjectionAddCircle(double x, double y, double r, double a0, double a1, int color)
        {
            x *= (xmirr * scale);
            y *= (scale);
            r *= (scale);
            x += xoff;
            y += yoff;
            return NativeMethods.LapProjectionAddCircle(x, y, r, a0, a1, color);
        }

        /// <summary>
        /// Finds a circle of radius r through both transformed endpoints and sends it as a circle
        /// segment. The centre lies on the perpendicular bisector, f·d = √(r² − (d/2)²) from the
        /// midpoint, and clockwise picks the side (dy, −dx). Example: (0,0) to (2,0), r = √2,
        /// clockwise gives d = 2, f = 0.5, centre (1, −1), a0 = 3π/4, a1 = π/4 and a sweep of 3π/2
        /// − 2π = −π/2.
        /// </summary>
        private int ProjectionAddArc(double x0, double y0, double x1, double y1, double r, int color, bool clockwise)
        {
            x0 *= (xmirr * scale);
            y0 *= (scale);
            x1 *= (xmirr * scale);
            y1 *= (scale);
            r *= (scale);
            x0 += xoff;
            y0 += yoff;
            x1 += xoff;
            y1 += yoff;

            double dx = x1 - x0;
            double dy = y1 - y0;

            double d = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));

            // Endpoints farther apart than the diameter have no circle through them, so the method
            // returns 0 without drawing.
            if (d > 2 * r)
            {
                return 0;
            }

            if (r < 1.0E-6)
            {
                return 0;
            }

            // Guards the division by d in f; coincident endpoints draw nothing.
            if (d < 1.0E-6)
            {
                return 0;
            }

            double a = x0 + dx / 2;
            double b = y0 + dy / 2;

            double f = Math.Sqrt(Math.Pow(r / d, 2) - 0.25);

            double xi = f * (clockwise ? dy : -dy);
            double yi = f * (clockwise ? -dx : dx);

            double xc = a + xi;
            double yc = b + yi;

            double a0 = Math.Atan2(y0 - yc, x0 - xc);
            double a1 = Math.Atan2(y1 - yc, x1 - xc);

            // The angle from a0 to a1, normalized into [0, 2π). The clockwise branch shifts it
            // into [−2π, 0), so the value passed is the signed angular difference from a0,
            // negative for clockwise.
            var _A1 = (a1 - a0 + 2 * Math.PI) % (2 * Math.PI);

            if (clockwise)
            {
                _A1 -= 2 * Math.PI;
            }

            return NativeMethods.LapProjectionAddCircle(xc, yc, r, a0, _A1, color);
        }

        /// <summary>
        /// Position and text height go through the transform; the height is scaled but not
        /// mirrored.
        /// </summary>
        private int ProjectionAddString(string str, double x, double y, double heigth, int color)
        {
            x *= (xmirr * scale);
            y *= (scale);
            heigth *= (scale);
            x += xoff;
            y += yoff;
            return NativeMethods.LapProjectionAddString(str, x, y, heigth, color);
        }

        /// <summary>
        /// Draws a circle of radius r plus four axis ticks running from 0.2·r to 1.2·r off the
        /// centre, so each tick starts inside the circle and ends outside it. The native return
        /// codes are dropped and 0 is returned.
        /// </summary>
        private int ProjectionAddReticle(double x, double y, double r, int color)
        {
            x *= (xmirr * scale);
            y *= (scale);
            r *= (scale);
            x += xoff;
            y += yoff;
            NativeMethods.LapProjectionAddCircle(x, y, r, 0.0, 2.0 * Math.PI, color);
            NativeMethods.LapProjectionAddLine(x - 0.2 * r, y, x - 1.2 * r, y, color);
            NativeMethods.LapProjectionAddLine(x, y + 0.2 * r, x, y + 1.2 * r, color);
            NativeMethods.LapProjectionAddLine(x + 0.2 * r, y, x + 1.2 * r, y, color);
            NativeMethods.LapProjectionAddLine(x, y - 0.2 * r, x, y - 1.2 * r, color);
            return 0;
        }

        /// <summary>
        /// Projects a geometry file
        /// </summary>
        /// <param name="filepath">Filepath and filename to geometry file</param>
        /// <returns>0 on ok, 1 when file does not exist</returns>
        public int ProjectionAddModel(string filepath)
        {
            if (!File.Exists(filepath))
            {
                return 1;
            }

            // The projection is cleared before reading, so an empty file leaves it empty;
            // ProjectionShow still runs afterwards.
            this.ProjectionClear();

            CultureInfo cultureInfo = new CultureInfo("en-US");
            string filecontent = "";
            using (StreamReader sr = new StreamReader(filepath))
            {
                filecontent = sr.ReadToEnd();
            }
            int result = -1;
            if (!string.IsNullOrEmpty(filecontent))
            {
                result = ProjectionAddModelFromString(filecontent);
            }
            ProjectionShow();
            // Returns 0 whenever the file exists, whatever ProjectionAddModelFromString returned.
            return 0;
        }

        /// <summary>
        /// Projects the content of a NCCode File (gcode).
        /// </summary>
        /// <param name="filecontent"></param>
        /// <returns>0: OK, -1: not connected</returns>
        public int ProjectionAddModelFromString(string filecontent)
        {
            // When not connected, −1 is returned before anything is cleared.
            if (!this.IsConnected)
            {
                Log.Error("Projector is NOT connected");
                return -1;
            }
            int line = 0;
            this.ProjectionClear();

            // blk holds the previous position and nblk the block being built. NCBlock is a struct,
            // so blk = nblk at the end of a line copies it, and every field, including G, C and
            // rel, carries over to the next line unless that line sets it.
            NCBlock blk = new NCBlock();  NCBlock nblk = new NCBlock();
            // Colour code 1 applies until a C word sets another.
            nblk.C =1;

            CultureInfo cultureInfo = new CultureInfo("en-US");
            var lineArray = filecontent.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            foreach (string l in lineArray)
            {
                line++;
                // Lines starting with # are skipped entirely and leave blk unchanged.
                if (!l.StartsWith("#"))
                {
                    // A keyword at the start of the line replaces the G code after the numeric
                    // words are parsed, so "LINETO G0 X5" still draws a line.
                    string cmd = Regex.Match(l, @"^\s*(?<Cmd>GOTO|LINETO|CIRCLE|ARCCWTO|ARCCCWTO|RECT)", RegexOptions.IgnoreCase).Groups["Cmd"].Value;
                    // Each word is an optional letter directly followed by a signed decimal
                    // number; words with no letter, or with T, are matched but ignored by the
                    // switch.
                    foreach (Match m in Regex.Matches(l, @"((?<Id>[GXYRTIJC]?)(?<Num>[+-]?\d+(\.\d+)?))", RegexOptions.IgnoreCase))
                    {
                        switch (m.Groups["Id"].Value)
                        {
                            case "G":
                                nblk.G = int.Parse(m.Groups["Num"].Value);
                                break;
                            case "X":
                                // In relative mode the value is added to the previous block's
                                // coordinate, e.g. after G91 at X10, X5 gives 15. R and C are
                                // always absolute.
                                nblk.X = (nblk.rel ? blk.X : 0) + double.Parse(m.Groups["Num"].Value, NumberStyles.Float, cultureInfo);
                                break;
                            case "Y":
                                nblk.Y = (nblk.rel ? blk.Y : 0) + double.Parse(m.Groups["Num"].Value, NumberStyles.Float, cultureInfo);
                                break;
                            case "I":
                                nblk.I = (nblk.rel ? blk.I : 0) + double.Parse(m.Groups["Num"].Value, NumberStyles.Float, cultureInfo);
                                break;
                            case "J":
                                nblk.J = (nblk.rel ? blk.J : 0) + double.Parse(m.Groups["Num"].Value, NumberStyles.Float, cultureInfo);
                                break;
                            case "R":
                                nblk.R = double.Parse(m.Groups["Num"].Value, NumberStyles.Float, cultureInfo);
                                break;
                            case "C":
                                nblk.C = int.Parse(m.Groups["Num"].Value);
                                break;
                        }
                    }
                    switch (cmd)
                    {
                        case "GOTO":
                            nblk.G = 0;
                            break;
                        case "LINETO":
                            nblk.G = 1;
                            break;
                        case "ARCCWTO":
                            nblk.G = 2;
                            break;
                        case "ARCCCWTO":
                            nblk.G = 3;
                            break;
                        case "CIRCLE":
                            nblk.G = 100;
                            break;
                        case "RECT":
                            nblk.G = 101;
                            break;
                    }

                    // Dispatch uses the modal G code, so a line with only new coordinates repeats
                    // the last shape type, starting from the previous end point.
                    switch (nblk.G)
                    {
                        case 0: // Linear Interpolation (Rapid Positioning)
                            break;
                        case 1: // Line
                            this.ProjectionAddLine(blk.X, blk.Y, nblk.X, nblk.Y, nblk.C);
                            break;
                        case 2: // Arc CW
                            this.ProjectionAddArc(blk.X, blk.Y, nblk.X, nblk.Y, nblk.R, nblk.C, true);
                            break;
                        case 3: // Arc CCW
                            this.ProjectionAddArc(blk.X, blk.Y, nblk.X, nblk.Y, nblk.R, nblk.C, false);
                            break;
                        // rel changes only after this line's words were parsed, so coordinates on
                        // the same G90 or G91 line still use the earlier mode.
                        case 90: // Absolute data input
                            nblk.rel = false;
                            break;
                        case 91: // Relative data input
                            nblk.rel = true;
                            break;
                        case 100: // Circle
                            this.ProjectionAddCircle(nblk.I, nblk.J, nblk.R, 0, 2 * Math.PI, nblk.C);
                            break;
                        case 101: // Rectangle
                            this.ProjectionAddRect(nblk.X, nblk.Y, nblk.I - nblk.X, nblk.J - nblk.Y, nblk.C);
                            break;
                    }
                    // The copy is also made for G0 and unknown codes, so those lines still move
                    // the start point of the next shape.
                    blk = nblk;
                }
            }          
            // Shapes accumulate in the native projection and appear only after this show call.
            ProjectionShow();
            return 0;
        }

        private int ProjectionSize()
        {
            int size = NativeMethods.LapProjectionSize();

            return size;
        }

        public void ProjectionClear()
        {
            if (!IsConnected)
            {
                Log.Error("Projector is NOT connected");
                return;
            }
            NativeMethods.LapProjectionClear();
        }

        private void CalibrationDialog()
        {
            NativeMethods.LapCalibrationDialog();
        }

        public void ProjectionShow()
        {
            if (!IsConnected)
            {
                Log.Error("Projector is NOT connected");
                return;
            }
            int apres = NativeMethods.LapProjectionShow();
            if (apres < 0)
            {
                Log.Warn("Error during ProjectionShow: " + ErrorMsg[apres]);
            }
        }

        internal struct NCBlock
        {
            public int G; //Preparation function ID
            public double X, Y, R, I, J;
            public int C;
            public bool rel;
        }

        /// <summary>
        /// Cdecl entry points of the adapter DLL, found through the folder registered with
        /// SetDllDirectory; string arguments are marshalled as UTF-16.
        /// </summary>
        static internal class NativeMethods
        {
            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int LapStartup(
                [MarshalAs(UnmanagedType.LPWStr)] string adapterName,
                int baudrate,
                [MarshalAs(UnmanagedType.LPWStr)] string iniFileName);

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void LapCleanup();

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionAddLine(double x0, double y0, double x1, double y1, int color);

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionAddRect(double x, double y, double w, double h, int color);

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionAddCircle(double x, double y, double r, double a0, double a1, int color);

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionAddString([MarshalAs(UnmanagedType.LPWStr)]string str, double x, double y, double h, int color);

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionSize();

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void LapProjectionClear();

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapProjectionShow();

            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapCalibrationDialog();

            /// <summary>
            /// Fills the caller's buffer, and its return value is used by GetLastErrorMsg as the
            /// number of bytes to decode.
            /// </summary>
            [DllImport("LAPAdapter.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int LapLastError(byte[] buf);
        }

    }
}
