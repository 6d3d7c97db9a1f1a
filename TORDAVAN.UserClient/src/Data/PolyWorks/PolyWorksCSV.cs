/*
 * Loads a comma-separated measurement export into typed objects and writes the wheel and beam
 * points it finds into a Vehicle. FromFile reads the whole file. ReadContent turns every line
 * after the first into a PolyWorksContentEntry, and ExtractObjectsFromFileEntries groups those
 * entries by object name and builds one object per group by matching control names to properties
 * through reflection. SetPolyWorksContent then looks objects up by name with FindPolyWorksObject
 * and copies scaled coordinates into Point3D objects. From the four wheels it derives the car's
 * angular offset and displacement. FileEntries and PolyWorksObjects are filled only by
 * ReadContent, so SetPolyWorksContent needs an instance made by FromFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ELVIFEN.Tools.Data;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Data.PolyWorks
{
	/// <summary>
	/// use PolyWorksCSV.FromFile to create an object of this class
	/// </summary>
	public class PolyWorksCSV
	{
		#region Static Members

		/// <summary>
		/// Logger named after the declaring type, obtained through reflection and shared by all
		/// instances.
		/// </summary>
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion Static Members

		#region Properties

		private string _filename;
		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		/// <summary>
		/// File name without directory or extension, e.g. dir/run1.csv gives run1; an empty string
		/// when Filename is null or empty, which makes ToString fall back to the type name.
		/// </summary>
		public string ShortFilename
		{
			get
			{
				if (!string.IsNullOrEmpty(Filename))
				{
					var retval = Path.GetFileNameWithoutExtension(Filename);
					return retval;
				}
				return "";
			}
		}

		#endregion Properties

		#region Member Variables

		/// <summary>
		/// Parsed rows in file order, excluding the first line and any row that failed to parse.
		/// </summary>
		private List<PolyWorksContentEntry> _fileEntries = new List<PolyWorksContentEntry>();
		public List<PolyWorksContentEntry> FileEntries
		{
			get { return _fileEntries; }
		}

		/// <summary>
		/// Lets one bad row be logged and yield null instead of aborting the file; ReadContent
		/// skips null results.
		/// </summary>
		private PolyWorksContentEntry ReadSingleLine(string line)
		{
			PolyWorksContentEntry retval = null;
			try
			{
				retval = PolyWorksContentEntry.FromLine(line);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			return retval;
		}

		/// <summary>
		/// Filled by ExtractObjectsFromFileEntries, one object per object name; FindPolyWorksObject
		/// searches only this list.
		/// </summary>
		private List<IPolyWorksObject> _polyWorksObjects = new List<IPolyWorksObject>();
		public List<IPolyWorksObject> PolyWorksObjects
		{
			get { return _polyWorksObjects; }
			private set { _polyWorksObjects = value; }
		}
		#endregion

		#region construction and inspection

		public override string ToString()
		{
			return string.IsNullOrEmpty(ShortFilename) == false ? ShortFilename : base.ToString();
		}

		/// <summary>
		/// returns a PolyWorksFile
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static PolyWorksCSV FromFile(string filename)
		{
			Log.Info("loading polyworksfile " + filename);

			// A missing file returns null before any instance is made, so callers must check the
			// result for null.
			if (File.Exists(filename) == false)
			{
				Log.Error("file " + filename + " does not exist");
				return null;
			}

			var retval = new PolyWorksCSV();
			retval.Filename = filename;
			bool readContentSuccess = false;
			try
			{
				Log.Debug("reading content");
				// Only the underlying stream is used; ReadContent rewinds it and reads it through
				// its own StreamReader.
				using (var stream = new StreamReader(filename))
				{
					readContentSuccess = retval.ReadContent(stream.BaseStream);
					stream.Close();
					stream.Dispose();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}

			// An exception or a false from ReadContent gives null, so a half-read object never
			// reaches the caller.
			return readContentSuccess ? retval : null;
		}
		/// <summary>
		/// Reads the whole stream, splits it into lines and fills FileEntries and then
		/// PolyWorksObjects. The result is true whenever no exception occurs, even if no entries
		/// were found. An empty file leaves no lines, so lines[0] throws; the catch turns this into
		/// false.
		/// </summary>
		private bool ReadContent(Stream stream)
		{
			bool retval = false;
			try
			{
				stream.Position = 0;
				var linebuffer = "";
				using (var sr = new StreamReader(stream))
				{
					linebuffer = sr.ReadToEnd();
				}

				// Windows, old Mac and Unix line ends are all accepted, and RemoveEmptyEntries
				// drops blank lines, so indexes count only lines with text.
				string[] lines = linebuffer.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				Log.Debug(string.Format("read {0} lines from file", lines.Length));
				var firstline = lines[0];
				Log.Debug("firstline=" + firstline);
				// The first line is split on the plain separator, without the quote handling
				// FromLine uses. Content is read only when this gives at least
				// ExpectedElementCount fields. A first line of header text with no comma gives one
				// field, so the whole file is skipped with a warning.
				var firstelements = firstline.Split(new string[] { PolyWorksContentEntry.ElementSplitter }, StringSplitOptions.None);

				//Begin Header
				//*** Point Set Register Report
				//*** Project File D:\Scheinwerfer\0grad\0_4grad-(4-8).pwrk
				//*** Export Date 13.09.2019 14:08:38
				//End Header

				if (firstelements.Count() >= PolyWorksContentEntry.ExpectedElementCount)
				{
					//Begin File Content
					for (int i = 1; i < lines.Length; i++)
					{
						// Parsing starts at index 1, so the first line only serves the field-count
						// check and never becomes an entry.
						var pwrkEntry = ReadSingleLine(lines[i]);
						if (pwrkEntry != null)
						{
							FileEntries.Add(pwrkEntry);
						}
					}
					Log.Debug(string.Format("found {0} file entries", FileEntries.Count));
					//End Filecontent
				}
				else
				{
					Log.Warn(string.Format("firstelements with length {0} does not match the expected lenght of PolyWorksContentEntry.ExpectedElementCount", firstelements.Length));
				}
				// Objects are rebuilt only when entries exist; with none, PolyWorksObjects keeps
				// whatever it already held.
				if (this.FileEntries.Count > 0)
				{
					Log.Debug("Clearing PolyWorksObjects");
					this.PolyWorksObjects.Clear();
					ExtractObjectsFromFileEntries(FileEntries);
				}
				retval = true;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
				retval = false;
			}
			return retval;
		}
		#endregion RETREIVE DATA

		#region Member Access

		#region Methods
		/// <summary>
		/// setzt die Punkte aus dem PolyWorksCSV in das Vehicle Objekt
		/// </summary>
		/// <param name="vehicle"></param>
		public void SetPolyWorksContent(Vehicle vehicle)
		{
			// Every step runs inside one try, so the first exception ends the method and the later
			// steps are skipped, such as setting the beam positions.
			try
			{
				Log.Debug($"SetPolyWorksContent {Filename}: vehicle={vehicle} with ID:{vehicle.ObjectID}");
				vehicle.PolyWorksFilename = Filename;

				var pdfFilename = GeneratePDFFilename(Filename);

				var fi = new FileInfo(pdfFilename);

				// Piece Name is expected as a PolyWorksStringObject, i.e. a single-row group that
				// no numeric type matched; its Control text becomes the vehicle name.
				var pc1 = this.FindPolyWorksObject<PolyWorksStringObject>("Piece Name");
				if (pc1 != null)
				{
					vehicle.Name = pc1.Control;
				}

				Log.Debug($"Set FrontLeft with ID {vehicle.WheelFrontLeftPosition} to vehicle");
				// Each call returns the vehicle's existing Point3D for the stored ID, or a newly
				// created one, filled with the scaled coordinates of the named object.
				var wheelFrontLeftPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Wheel Front Left", vehicle.WheelFrontLeftPosition);
				var wheelfrontrightPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Wheel Front Right", vehicle.WheelFrontRightPosition);
				var wheelrearleftPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Wheel Rear Left", vehicle.WheelRearLeftPosition);
				var wheelrearrightPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Wheel Rear Right", vehicle.WheelRearRightPosition);
				// A newly created point's ID exists only on the returned object, because the
				// helper changes just its own copy of positionID. It is stored on the vehicle here
				// when the vehicle had no ID yet.
				if (vehicle.WheelFrontLeftPosition.IsNull() && wheelFrontLeftPosition != null) vehicle.WheelFrontLeftPosition = wheelFrontLeftPosition.ObjectID;
				if (vehicle.WheelFrontRightPosition.IsNull() && wheelfrontrightPosition != null) vehicle.WheelFrontRightPosition = wheelfrontrightPosition.ObjectID;
				if (vehicle.WheelRearLeftPosition.IsNull() && wheelrearleftPosition != null) vehicle.WheelRearLeftPosition = wheelrearleftPosition.ObjectID;
				if (vehicle.WheelRearRightPosition.IsNull() && wheelrearrightPosition != null) vehicle.WheelRearRightPosition = wheelrearrightPosition.ObjectID;

				// A null wheel point makes the angle 0. The Rotate call below then throws on that
				// point, and the catch ends the method.
				vehicle.CarAngularOffset = PolyWorksCSV.AnalyseAngle(wheelFrontLeftPosition, wheelfrontrightPosition, wheelrearleftPosition, wheelrearrightPosition);
				// Each wheel is rotated about Z by the negative offset to undo the car's angle.
				// These corrected points get ObjectID.Null and the local temporary repository as
				// target, unlike the beam points further down.
				var frontwheelleftCorrected = wheelFrontLeftPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
				var frontwheelrightCorrected = wheelfrontrightPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
				var rearwheelleftCorrected = wheelrearleftPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
				var rearwheelrightCorrected = wheelrearrightPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, ObjectID.Null, vehicle._Repository.LocalTempRepository);
				var frontwheelcenter = Point3D.Mean(frontwheelleftCorrected, frontwheelrightCorrected);
				var rearwheelcenter = Point3D.Mean(rearwheelleftCorrected, rearwheelrightCorrected);
				// Mean of the Y values of both axle midpoints after rotation, e.g. a front
				// midpoint Y of 0.02 and a rear midpoint Y of 0.04 give 0.03.
				vehicle.CarDisplacement = (frontwheelcenter.Y + rearwheelcenter.Y) / 2.0;

				//VELNENEX
				Point3D lowBeamLeftPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Low Beam Left", vehicle.LeftLowBeamRAWPosition);//loading Left Low Beam as original (as vehicle.LeftLowBeam have rotation changed thorough z rotation
				Point3D lowBeamRightPosition = SetFilePoint3DToVELNENEXObject(vehicle, "Low Beam Right", vehicle.RightLowBeamRAWPosition);

				//L2I
				Point3D highBeamLeftPosition = SetFilePoint3DToVELNENEXObject(vehicle, "High Beam Left", vehicle.LeftHighBeamRAWPosition);
				Point3D highBeamRightPosition = SetFilePoint3DToVELNENEXObject(vehicle, "High Beam Right", vehicle.RightHighBeamRAWPosition);
				// Same ID write-back rule as for the wheels: only IDs that were null are filled.
				if (vehicle.LeftLowBeamRAWPosition.IsNull() && lowBeamLeftPosition != null) vehicle.LeftLowBeamRAWPosition = lowBeamLeftPosition.ObjectID;
				if (vehicle.RightLowBeamRAWPosition.IsNull() && lowBeamRightPosition != null) vehicle.RightLowBeamRAWPosition = lowBeamRightPosition.ObjectID;
				if (vehicle.LeftHighBeamRAWPosition.IsNull() && highBeamLeftPosition != null) vehicle.LeftHighBeamRAWPosition = highBeamLeftPosition.ObjectID;
				if (vehicle.RightHighBeamRAWPosition.IsNull() && highBeamRightPosition != null) vehicle.RightHighBeamRAWPosition = highBeamRightPosition.ObjectID;

				// Beam points are rotated by the same offset as the wheels, with the vehicle's
				// corrected beam position IDs and its main repository as target.
				Point3D lowBeamLeftCorrected = lowBeamLeftPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.LeftLowBeamPosition, vehicle._Repository);
				Point3D lowBeamRightCorrected = lowBeamRightPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.RightLowBeamPosition, vehicle._Repository);
				Point3D highBeamLeftCorrected = highBeamLeftPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.LeftHighBeamPosition, vehicle._Repository);
				Point3D highBeamRightCorrected = highBeamRightPosition.Rotate(Axis.Z, -vehicle.CarAngularOffset, vehicle.RightHighBeamPosition, vehicle._Repository);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// this returns the angle between the 2 further apart wheels
		/// </summary>
		/// <param name="leftfrontwheel_original"></param>
		/// <param name="rightfrontwheel_original"></param>
		/// <param name="leftrearwheel_original"></param>
		/// <param name="rightrearwheel_original"></param>
		/// <returns></returns>
		public static double AnalyseAngle(Point3D leftfrontwheel_original, Point3D rightfrontwheel_original, Point3D leftrearwheel_original, Point3D rightrearwheel_original)
		{
			// A null wheel returns 0, and so does an exception from GetAngle, so 0 also stands for
			// no usable data.
			double retval = 0;
			#region validate input //yes it's necessary
			if (leftfrontwheel_original == null)
			{
				return retval;
			}
			if (rightfrontwheel_original == null)
			{
				return retval;
			}
			if (leftrearwheel_original == null)
			{
				return retval;
			}
			if (rightrearwheel_original == null)
			{
				return retval;
			}
			#endregion
			try
			{
				// Axle midpoints in X and Y, with Z ignored. Example: left front (2.5, 0.8) and
				// right front (2.5, -0.7) give a front midpoint of (2.5, 0.05).
				double[] frontcenter = new double[] { (leftfrontwheel_original.X + rightfrontwheel_original.X) / 2.0, (leftfrontwheel_original.Y + rightfrontwheel_original.Y) / 2.0 }; //just interested in the deviation in X and Y
				double[] rearcenter = new double[] { (leftrearwheel_original.X + rightrearwheel_original.X) / 2.0, (leftrearwheel_original.Y + rightrearwheel_original.Y) / 2.0 };
				retval = Point3D.GetAngle(rearcenter, frontcenter);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return retval;
		}

		/// <summary>
		/// Finds the named point object and writes its coordinates into a Point3D in the vehicle's
		/// repository: the point stored under positionID if that is set, otherwise a new one. A
		/// missing object is only logged, so the point is still fetched or created and returned
		/// with its coordinates unchanged. Null comes back only if TryGet finds nothing or an
		/// exception occurs.
		/// </summary>
		private Point3D SetFilePoint3DToVELNENEXObject(Vehicle vehicle, string name, ObjectID positionID)
		{
			// Asking for the interface lets PolyWorksPoint, PolyWorksCircle and
			// PolyWorksCirclePlane objects all match.
			var polyWordsObject = this.FindPolyWorksObject<IPolyWorksPoint>(name);
			if (polyWordsObject == null)
			{
				Log.Warn($"IPolyWorksPoint found to name {name} is null");
			}
			Log.Debug($"SetFilePoint3DToVELNENEXObject found IPolyWorksPoint {polyWordsObject}");
			Point3D retval = null;
			try
			{
				if (positionID.IsNull())
				{
					retval = vehicle._Repository.Create<Point3D>(Point3D._ClassID);
					vehicle._Repository._Synchronize();
					// This changes only the local parameter; callers read retval.ObjectID instead.
					positionID = retval.ObjectID;
				}
				else
				{
					retval = vehicle._Repository.TryGet<Point3D>(positionID);
				}
				if (polyWordsObject != null && retval != null)
				{
					// Coordinates are divided by 1000, e.g. an X of 2534.0 becomes 2.534.
					retval.X = polyWordsObject.X / 1000.0;
					retval.Y = polyWordsObject.Y / 1000.0;
					retval.Z = polyWordsObject.Z / 1000.0;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
			}
			return retval;
		}

		#endregion

		#region Helpers
		#region Member Access

		/// <summary>
		/// Suche nach einem PolyWorksObjekt mit dem Namen Objectname und caste es in die Vorgegebene Klasse aus T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objectname"></param>
		/// <returns></returns>
		public T FindPolyWorksObject<T>(string objectname) where T : IPolyWorksObject
		{
			object retval = null;
			var ttype = typeof(T);
			var isInterface = false;
			if (ttype.IsInterface)
			{
				isInterface = true;
			}
			Log.Debug($"Trying to find an object called {objectname} in this.PolyWorksObjects with {PolyWorksObjects.Count} objects");
			// Names are compared exactly and case-sensitively, and the query is run again on each
			// Count() call.
			var foundobjects = from f in PolyWorksObjects
							   where f.Name == objectname
							   select f;
			if (foundobjects != null && foundobjects.Count() > 0)
			{
				// Several objects with the same name count as no match: only the count is logged,
				// and the method returns default.
				if (foundobjects.Count() == 1)
				{
					retval = foundobjects.First();
					if (isInterface)
					{
						// For an interface, any implementing object is returned as it is.
						if (ttype.IsAssignableFrom(retval.GetType()))
						{
							return (T)retval;
						}
						else
						{
							Log.Warn($"Interface \"{ttype}\" is not assignable from Type \"{retval.GetType()}\"");
							// A type is assignable from itself, so this scan always finds at least
							// T and this branch returns default; an object that does not implement
							// T is never cast.
							var types = from s in AppDomain.CurrentDomain.GetAssemblies()
										from p in s.GetTypes()
										where ttype.IsAssignableFrom(p)
										select p;
							if (types != null && types.Count() > 0)
							{
								Type finalType = types.First();
								Log.Debug($"found type {finalType} implementing {ttype}");
								return default;
							}
						}
						Log.Debug($"Returning (T)value of {retval.GetType()}");
						return (T)retval;
					}
					else if (retval.GetType() == ttype)
					{
						return (T)Convert.ChangeType(retval, ttype);
					}
					Log.Debug($"Type not matching. Value={retval} with Type={retval.GetType()}, Targettype={ttype}");
					return default;
				}
				else
				{
					Log.Debug($"matchingname.count={foundobjects.Count()}");
				}
			}
			Log.Debug("no match found");
			return (T)retval;
		}

		/// <summary>
		/// Keeps the directory and base name and swaps the extension for .pdf, e.g. dir/run1.csv
		/// gives dir/run1.pdf.
		/// </summary>
		private string GeneratePDFFilename(string filename)
		{
			var dirName = Path.GetDirectoryName(filename);
			var extension = Path.GetExtension(filename);
			var file = Path.GetFileNameWithoutExtension(filename);
			var retval = Path.Combine(dirName, file + ".pdf");
			return retval;
		}

		/// <summary>
		/// Turns each group of entries that share an ObjectName into one object. Every type in the
		/// interface's assembly that implements IPolyWorksObject is scored by how many of its
		/// property names, or PropertyStringAttribute strings, appear among the group's Control
		/// values. The highest-scoring type whose score covers all its properties not declared on
		/// the interface is instantiated and filled with the measurement values. A group that no
		/// type fits becomes a PolyWorksStringObject if it holds one entry, and is dropped
		/// otherwise.
		/// </summary>
		private void ExtractObjectsFromFileEntries(List<PolyWorksContentEntry> fileEntries)
		{
			#region create Datastructures for the analysis

			var interfacetype = typeof(IPolyWorksObject);
			// Properties declared on the interface itself are expected to stay unmatched, so this
			// count is subtracted from a type's property count when judging a full match.
			var stringInFilePropertiesOffset = typeof(IPolyWorksObject).GetProperties().Length;

			var entriesByObjectname = fileEntries.GroupBy(f => f.ObjectName);
			var allTypesUsingTheGivenInterface = Assembly.GetAssembly(interfacetype).GetTypes().Where(t => ELVIFEN.Tools.Reflection.InterfaceHelper.ImplementsInterface(t, interfacetype)).Select(t => t);
			var typesToBeChecked = allTypesUsingTheGivenInterface.Where(t => ELVIFEN.Tools.Reflection.InterfaceHelper.ImplementsInterface(t, interfacetype)).Select(t => t);

			#endregion

			foreach (var entryGroup in entriesByObjectname)
			{
				var polyWorksObjectName = entryGroup.Key;
				var polyWorksEntryControlNames = entryGroup.Select(p => p.Control);
				var compatibleTypes = new SortedDictionary<int, Type>();
				for (int i = 0; i < typesToBeChecked.Count(); i++)
				{
					try
					{
						var typeToBeChecked = typesToBeChecked.ElementAt(i); //PolyWorksPoint ... 1.PolyWorksCircle
						var typeToBeCheckedProperties = typeToBeChecked.GetProperties();
						var typeToBeCheckedPropertyNames = new List<string>();
						for (int j = 0; j < typeToBeCheckedProperties.Count(); j++)
						{
							var typeToBeCheckedProperty = typeToBeCheckedProperties[j];
							//extracting PropertyStringAttributes
							var propertyAttributes = typeToBeCheckedProperty.GetCustomAttributes(false);
							// Only the first custom attribute is checked. A
							// PropertyStringAttribute in that place replaces the property name,
							// e.g. NormalAngleInXYPlane is looked up as X/Y Angle.
							if (propertyAttributes.Count() > 0 && propertyAttributes.First() is PropertyStringAttribute)
							{
								typeToBeCheckedPropertyNames.Add((propertyAttributes.First() as PropertyStringAttribute).StringInFile);
							}
							else
							{
								typeToBeCheckedPropertyNames.Add(typeToBeCheckedProperty.Name);
							}
						}

						var matchcount = 0;
						foreach (var singletypecheck in typeToBeCheckedPropertyNames)
						{
							if (polyWorksEntryControlNames.Contains(singletypecheck))
							{
								matchcount++;
							}
						}
						// Example with an offset of 1: a group with controls X, Y, Z, Diameter and
						// Circularity scores 5 for PolyWorksCircle (6 properties with Name) and 3
						// for PolyWorksPoint (4 properties). Both qualify, since each score equals
						// its property count minus 1.
						if (matchcount > 0 && (matchcount == (typeToBeCheckedPropertyNames.Count() - stringInFilePropertiesOffset)))
						{
							// The score is the key, so a second type with the same score makes Add
							// throw; the catch logs it and the type found first keeps that score.
							compatibleTypes.Add(matchcount, typeToBeChecked);
						}
					}
					catch (Exception ex)
					{
						Log.Error("Error extracting Polyworks file entries", ex);
					}
				}
				Type matchingType = null;
				if (compatibleTypes.Count > 0)
				{
					// SortedDictionary orders by score, so Last is the best fit, e.g.
					// PolyWorksCircle with 5 wins over PolyWorksPoint with 3.
					matchingType = compatibleTypes.Last().Value;
					// The chosen type needs a public parameterless constructor.
					var retval = (IPolyWorksObject)Activator.CreateInstance(matchingType);

					for (int i = 0; i < entryGroup.Count(); i++)
					{
						try
						{
							var entry = entryGroup.ElementAt(i);

							// A direct property-name match comes first. Otherwise the attribute
							// scan below takes the property whose PropertyStringAttribute equals
							// the control, and the last one wins if several do.
							var pi =  matchingType.GetProperty(entry.Control);
							if (pi != null)
							{
								pi.SetValue(retval, entry.MeasurementValue);
							}
							else
							{
								var propertiesWithAttributes = matchingType.GetProperties().Where(p => p.CustomAttributes.Count() > 0).Select(p => p).ToArray();
								for (int j = 0; j < propertiesWithAttributes.Length; j++)
								{
									var attributes = propertiesWithAttributes[j].GetCustomAttributes(false);
									if (attributes.Length > 0)
									{
										if (attributes.First() is PropertyStringAttribute)
										{
											if ((attributes.First() as PropertyStringAttribute).StringInFile == entry.Control)
											{
												pi = propertiesWithAttributes[j];
											}
										}
									}
								}
							}
							
							// Every value written is the row's double MeasurementValue; an entry
							// that no property takes is logged and ignored.
							if (pi != null)
								pi.SetValue(retval, entry.MeasurementValue);
							else
								Log.Debug("pi is null");
						}
						catch (Exception ex)
						{
							Log.Error(ex.Message, ex);
						}
					}
					// Name takes the group key, which is what FindPolyWorksObject matches on.
					retval.Name = entryGroup.Key;
					Log.Debug($"adding {retval} to PolyWorksObjects");
					PolyWorksObjects.Add(retval);
				}
				else
				{
					// A lone unmatched row keeps its Control text, e.g. a piece name; an unmatched
					// group of two or more rows produces no object.
					if (entryGroup.Count() == 1)
					{
						var iEntry = entryGroup.First();
						Log.Debug("adding PolyWorksStringObject " + iEntry.ObjectName + " to PolyWorksObjects");
						PolyWorksObjects.Add(new PolyWorksStringObject()
						{
							Name = iEntry.ObjectName,
							ObjectName = iEntry.ObjectName,
							Control = iEntry.Control,
						});
					}
					else
					{
						Log.Debug($"polygroup count is {entryGroup.Count()}");
					}
				}
			}
		}
		#endregion Methods

		#endregion
		#endregion
	}
}
