/*
 * Simulates a camera without hardware by running a measurement, on the best source command of the
 * current command match, over that match's target area. _GetGrid must run first: it widens empty
 * target ranges, measures, and caches the result in lastresult. _GetLIDCameraImage and
 * GetAngularSize then read that cached result. The manual capture methods throw
 * NotSupportedException, while the image and save methods log a warning and return an empty blob
 * or false.
 */
using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.GeneralPhotometry.Spatial;
using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.IO.Classes;
using System;
using System.Reflection;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
	public class VirtualCamera : CompositeDevice, ICameraDevice, IObject
	{
		#region variables
		/// <summary>
		/// Drives _GetGrid: its target supplies the measured area and its best source candidate
		/// does the measuring; when it is null, both derived command properties return null.
		/// </summary>
		CommandMatchResult _currentCommandMatchResult;
		float _modulationFrequency;
		float _offsetCH;
		float _maskedAreaLeft;
		float _maskedAreaRight;
		float _marginLeft, _marginRight, _marginTop, _marginBottom;
		float _screenDistance;
		float _testDistance;
		float _strayLightFactor;
		string _name = "";

		/// <summary>
		/// Both position arrays are read at indexes 0 and 1 by RelativePosition, so they need at
		/// least two elements.
		/// </summary>
		float[] _absolutePosition = new float[2];
		float[] _relativeZero = new float[2];

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		#endregion

		#region CameraData

		public CommandMatchResult CurrentCommandMatchResult
		{
			get
			{
				return _currentCommandMatchResult;
			}
			set
			{
				_currentCommandMatchResult = value;
			}
		}

		public MeasureCommand CurrentTargetCommand
		{
			get
			{
				// The as cast gives null when the target is not a MeasureCommand.
				return CurrentCommandMatchResult?.TargetCommand as MeasureCommand;
			}
		}

		public MeasureCommand CurrentBestSourceCommand
		{
			get
			{
				return CurrentCommandMatchResult?.BestSourceCommandCandidate as MeasureCommand;
			}
		}


		/// <summary>
		/// No device exists to lose, so this reports connected regardless of state.
		/// </summary>
		public bool IsConnected
        {
			get { return true; }
        }

		public float ModulationFrequency
        {
			get
            {
				return _modulationFrequency;
            }
			set
            {
				_modulationFrequency = value;
            }

        }
		public float OffsetCH { get => _offsetCH; set => _offsetCH = value; }
		public float MaskedAreaLeft
		{
			get
			{
				return _maskedAreaLeft;
			}
			set
			{
				_maskedAreaLeft = value;
			}
		}
		public float MaskedAreaRight
		{
			get
			{
				return _maskedAreaRight;
			}
			set
			{
				_maskedAreaRight = value;
			}
		}
		public float MarginLeft
		{
			get
			{
				return _marginLeft;
			}
			set
			{
				_marginLeft = value;
			}
		}
		public float MarginRight
		{
			get
			{
				return _marginRight;
			}
			set
			{
				_marginRight = value;
			}
		}
		public float MarginTop
		{
			get
			{
				return _marginTop;
			}
			set
			{
				_marginTop = value;
			}
		}
		public float MarginBottom
		{
			get
			{
				return _marginBottom;
			}
			set
			{
				_marginBottom = value;
			}
		}

		public float ScreenDistance
		{
			get
			{
				return _screenDistance;
			}
			set
			{
				_screenDistance = value;
			}
		}
		public float TestDistance
		{
			get
			{
				return _testDistance;
			}
			set
			{
				_testDistance = value;
			}
		}
		public float StrayLightFactor
		{
			get
			{
				return _strayLightFactor;
			}
			set
			{
				_strayLightFactor = value;
			}
		}

		#endregion
		#region Device-Data
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public float[] AbsolutePosition
		{
			get
			{
				return _absolutePosition;
			}
			private set
			{
				_absolutePosition = value;
			}
		}
		/// <summary>
		/// Computed fresh on each read as absolute minus zero, e.g. absolute (5, 2) with zero (1,
		/// 1) gives (4, 1); the private setter adds the zero back before storing.
		/// </summary>
		public float[] RelativePosition
		{
			get
			{
				return new float[2] { AbsolutePosition[0] - RelativeZero[0], AbsolutePosition[1] - RelativeZero[1] };
			}
			private set
			{
				float[] pos = new float[2] { value[0] + RelativeZero[0], value[1] + RelativeZero[1] };
				AbsolutePosition = pos;
			}
		}
		/// <summary>
		/// Replacing the zero leaves AbsolutePosition unchanged, so RelativePosition shifts;
		/// _GetGrid also passes this array to Measure.
		/// </summary>
		public float[] RelativeZero
		{
			get
			{
				return _relativeZero;
			}
			set
			{
				_relativeZero = value;
			}
		}

		#endregion
		#region Constructor
		/// <summary>
		/// Chains to the parent constructor with no parent property.
		/// </summary>
		public VirtualCamera() : this(null)
		{

		}

		public VirtualCamera(IComplexProperty parent) : base(parent)
		{
			Name = "virtual camera";
		}
		#endregion

        /// <summary>
        /// Set only when a measurement returned non-null data and never cleared, so readers see the
        /// last grid that succeeded.
        /// </summary>
        Result lastresult;
        public GridData _GetGrid(float maxintegrationtime, float timeRatio, int averages)
		{
			GridData result = null;
			try
			{
				//Measuring must be done on the best source candidate with regard to the source commands.
				Area target = CurrentTargetCommand as Area ;
				// A zero H range is widened to -20..20, e.g. FromH = ToH = 0 becomes -20..20,
				// while 0..10 is kept; the write changes the target command itself, so later calls
				// see the widened range.
				if((target.FromH == 0 && target.ToH == 0))
                {
					target.FromH = -20f;
					target.ToH = 20f;
                }
				// A zero V range is widened the same way, to -8..8.
				if (target.FromV == 0 && target.ToV == 0)
				{
					target.FromV = -8f;
					target.ToV = 8f;
				}
				// The best source must implement IConvertCommands; it measures over the target
				// area relative to RelativeZero.
				Result r = (CurrentBestSourceCommand as IConvertCommands).Measure(
				   CurrentTargetCommand as Area,
					 RelativeZero);

				// After measuring, a CameraGrid target has PhotometerCorrection switched off.
				if (CurrentTargetCommand is CameraGrid)
				{
					(CurrentTargetCommand as CameraGrid).PhotometerCorrection = false;
				}
				object obj = (r as ResultData).Data;
				if (obj != null)
				{
					// A direct cast, so data of another type throws and is handled by the catch
					// below.
					result = (GridData)obj;
					lastresult = r;
				}
			}
			catch (Exception e)
			{
				// Any exception, including a null target or source, is logged and the method
				// returns null.
				Log.Error(e.Message, e);
			}
			return result;
		}


		/// <summary>
		/// Does not measure: it copies the grid cached by _GetGrid into a float array, and returns
		/// null when the best source is not an Area, has no IntensityDistribution, or no grid is
		/// cached yet.
		/// </summary>
		public float[,] _GetLIDCameraImage(float maxintegrationtime, float timeRatio, int averages)
		{
			float[,] result = null;
			if(CurrentBestSourceCommand != null && CurrentBestSourceCommand is Area)
            {
				Area area = (Area)CurrentBestSourceCommand;
                if (area.IntensityDistribution != null)
                {
					if (lastresult != null)
					{
						GridData gridData = (GridData)(lastresult as ResultData).Data;
						if (gridData != null)
						{
							double[,] griddata = gridData.GetDoubleData();

							// The output array has the same dimensions as the grid; each value is
							// narrowed from double to float.
							result = new float[griddata.GetLength(0), griddata.GetLength(1)];
							for (int i = 0; i < result.GetLength (0); i++)
							{
								for (int j = 0; j < result.GetLength(1); j++)
								{
									result[i, j] = (float)griddata[i, j];
								}
							}
						}
					}
                }
            }
			return result;
        }

		#region ICameraDevice members

		/// <summary>
		/// Both capture methods throw regardless of their arguments.
		/// </summary>
		public LuminanceImage CaptureLuminanceImage(float integrationtime = 0.1f, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
		{
			throw new NotSupportedException("The virtual camera does not support manual image capturing");
			
		}

		public LuminanceImage CaptureHDRLuminanceImage(float maxintegrationtime = 5, float timeRatio = 3, int averagecount = 1, int smearimagecount = 0, float modulationfrequency = 0)
		{
			throw new NotSupportedException("The virtual camera does not support manual image capturing");
			
		}


		/// <summary>
		/// Returns BlobData.Empty, so callers get a value rather than null.
		/// </summary>
		public BlobData _GetImage()
		{
			Log.Warn("VirtualCamera does not support camera images");
			return BlobData.Empty;
		}

		public bool _SaveLuminance(string filename, float maxintegrationtime = 4, float timeRatio = 3)
		{
			Log.Warn("VirtualCamera does not support saving files");
			return false;
		}

		public bool _SaveImage(string filename)
		{
			Log.Warn("VirtualCamera does not support saving files");
			return false;
		}

		/// <summary>
		/// There is no device to open, so the virtual camera is always connected.
		/// </summary>
		public bool CameraConnect()
		{
			return true;
		}

		/// <summary>
		/// The extent of the last grid: H from, to, step, V from, to, step (as TTCameraSimulator);
		/// null before a grid was taken.
		/// </summary>
		public double[] GetAngularSize()
		{
			// The null-conditional access and as cast make a missing or non-grid result return
			// null instead of throwing.
			GridData gridData = (lastresult as ResultData)?.Data as GridData;
			if (gridData == null)
				return null;
			return new double[] { gridData.XMin, gridData.XMax, gridData.XStep, gridData.YMin, gridData.YMax, gridData.YStep };
		}

		/// <summary>
		/// Always returns false after logging the warning.
		/// </summary>
		public bool SaveCapturedLuminanceOrColorImage(string filename)
		{
			bool result = false;
			Log.Warn("VirtualCamera does not support saving files");
			return result;
		}
		#endregion
	}

}
