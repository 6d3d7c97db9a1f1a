/*
 * Command that writes the image currently captured by a camera device to a file. Execute resolves
 * the Camera ID through the laboratory and connects the camera if needed. Inside the
 * StartExecuting/StopExecuting bracket it builds a path from Filename or a default template, fills
 * its {name} placeholders and maps the save result onto the execute state. On goniometer
 * laboratories the camera is temporarily set as measuring device and the previous one is restored
 * afterwards. Camera and Filename live in lazily created properties keyed by field GUIDs.
 */
using System;

using TORDAVAN.UserClient.Devices;

using VELNENEX.Core;

using System.Reflection;
using System.IO;
using log4net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TORDAVAN.UserClient.Commands
{
	public class SaveCameraImage : Command
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
		                                                                  .DeclaringType);

		public const string _ClassIDString = "c1fdbbd1-cb51-45ba-883a-47efad2d579d";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		/// <summary>
		/// Matches {name} and captures name; braces cannot nest.
		/// </summary>
		private static readonly Regex re = new Regex(@"\{([^\}]+)\}", RegexOptions.Compiled);

		public SaveCameraImage(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary>
		/// Replaces each {key} in str with placeholder[key], e.g. "Image-{H}.pus" becomes
		/// "Image-17.03.pus", with the number text following the current culture. An unknown key
		/// throws KeyNotFoundException, and a null dictionary returns str unchanged.
		/// </summary>
		public static string FormatPlaceholder(string str, IDictionary<string, string> placeholder)
		{
			if (placeholder != null)
			{
				return re.Replace(str,
					match => placeholder[match.Groups[1].Value]
				);
			}
			return str;
		}


		public override ObjectID Execute(ILaboratory labor)
		{
			// Camera holds an object ID that the laboratory resolves to a device; anything that is
			// not an ICameraDevice counts as missing.
			ICameraDevice cam = labor._PhysicalDevice<VELNENEX.Core.Object>(Camera) as ICameraDevice;

			if(cam == null)
			{ 
				Log.WarnFormat("({0}.Execute) Camera ID : {1}  not found", GetType().Name, Camera);
				// This return comes before StartExecuting, so StopExecuting is not called in this
				// case.
				return Datatypes.CommandState.csError;
			}

			if(StartExecuting(labor))
			{
				// If StartExecuting or the connection fails, control falls through to
				// StopExecuting without m_ExecuteState being set here.
				if(cam.IsConnected || cam.CameraConnect())
				{
					ObjectID oldGonioMeasureCamera = ObjectID.Null;

					// On a goniometer laboratory the previous logical device is remembered before
					// the camera is made the measuring device.
					ILaborGoniometer gonio = labor as ILaborGoniometer;
					if(gonio != null)
					{
						oldGonioMeasureCamera = gonio.LogicalDevice;
						gonio._SetMeasureDevice(Camera, ObjectID.Null);
					}
					try
					{
					// H and V are fixed values here and only feed the {H} and {V} placeholders.
					float H = 17.03f;
                    float V = 4.01f;
                    var placeholder = new Dictionary<string, string>(5) {
                        {"H", H.ToString()},
                        {"V", V.ToString()},
                        {"Desktop", System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory)},
                        {"AppData", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)}
                    };

					string file = Filename;
					if(string.IsNullOrWhiteSpace(file))
					{
						file = @"{Desktop}\SoLiT\CameraImages\Image-{H}-{V}.pus";
					}
					else
					{ 
						// A given name keeps its folder and base name but gets the .pus extension,
						// e.g. img.png becomes img.pus.
						file = System.IO.Path.ChangeExtension(file, ".pus");
					}
					// Substitution runs after the extension change; a name with an unknown {key}
					// throws and ends in csError.
					file = FormatPlaceholder(file, placeholder);

					Console.WriteLine("INFO:  ({0}.Execute) Save Camera Image : {1} to {2}", GetType().Name, cam.Name, file);

					bool result = cam.SaveCapturedLuminanceOrColorImage(file);

					if(result)
					{
						m_ExecuteState = Datatypes.CommandState.csDone;
					}
					else
					{
						m_ExecuteState = Datatypes.CommandState.csAbort;
					}
					}
					catch(Exception ex)
					{
						Log.Error(string.Format("({0}.Execute) Save Camera Image failed", GetType().Name), ex);
						m_ExecuteState = Datatypes.CommandState.csError;
					}
					finally
					{
						if(gonio != null)
						{
							// The previous measuring device is restored even if the save throws.
							gonio._SetMeasureDevice(oldGonioMeasureCamera, ObjectID.Null);
						}
					}

				}
			}

			return StopExecuting(labor);
		}


		#region properties

		//camera
		public static readonly System.Guid _fieldID_Camera = new System.Guid("5d51ab4c-76cf-4adf-90e0-7e6d5fe0cc51");

		/// <summary>
		/// Created from _fieldID_Camera on first access; the Filename property follows the same
		/// pattern.
		/// </summary>
		public virtual IValueProperty<ObjectID> _prop_Camera
		{ get { if(_m_prop_Camera == null) { _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Camera, ref _m_prop_Camera); } return _m_prop_Camera; } set { _m_prop_Camera = value; } }

		public ObjectID Camera
		{ get { return _prop_Camera.Value; } set { _prop_Camera.Value = value; } }

		IValueProperty<ObjectID> _m_prop_Camera;

		#endregion


		#region properties

		//Filename
		public static readonly System.Guid _fieldID_Filename = new System.Guid("c14c0c36-09d2-497f-80ed-ae28814b11e2");

		public virtual IValueProperty<string> _prop_Filename
		{ get { if(_m_prop_Filename == null) { _CreateProperty<IValueProperty<string>>(_fieldID_Filename, ref _m_prop_Filename); } return _m_prop_Filename; } set { _m_prop_Filename = value; } }

		public string Filename
		{ get { return _prop_Filename.Value; } set { _prop_Filename.Value = value; } }

		IValueProperty<string> _m_prop_Filename;

		#endregion
	}
}
