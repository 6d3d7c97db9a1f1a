/*
 * Extends a batch runner with maintenance jobs for an object repository; the constructor maps each
 * job to a lowercase key, and each job reads its parameters from BatchOptions. Most jobs resolve a
 * start object under m_MainRoot by path and then walk the object graph recursively. At each object
 * they visit every non-header field of its complex type, descending into ObjectID containers and
 * single ObjectID properties. The walkers stop revisiting through the inherited m_Done or
 * m_Visited sets. The private fields below carry state from one recursive call to the next within
 * a job, and repairs are reported through log4net and counted in fields such as corrected.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core;
using System.Text.RegularExpressions;
using VELNENEX.Core.Setup;
using log4net;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Types;
using VELNENEX.Reports;
using VELNENEX.Forms;
using VELNENEX.Forms.Controls;
using System.IO;
using Tools.General.Strings;
using Tools.General;
using System.Diagnostics;
using System.Reflection;
using Object = VELNENEX.Core.Object;
using DateTime = System.DateTime;
using KeyValue = VELNENEX.Core.KeyValue;

namespace TORDAVAN.UserClient
{
	/// <summary>
	/// Each job takes BatchOptions and returns a bool; several return options.Ignore when they find
	/// nothing to act on, so that flag decides the outcome in those cases.
	/// </summary>
	public class ELVIFENBatchApplication : BatchApplication
	{
		/// <summary>
		/// The logger is named after the declaring type, found through reflection, so all log lines
		/// of these jobs carry this class name.
		/// </summary>
		private static readonly log4net.ILog Log =
			  LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Declared with new, so it hides the inherited _ClassID and identifies this subclass.
		/// </summary>
		public new static readonly ObjectID _ClassID = new ObjectID("296e056d-b410-4bd1-9d27-ada716937554");

		private HashSet<ObjectID> m_CopyCollection;
		private Dictionary<ObjectID, ObjectID> m_UnknownParents;
		/// <summary>
		/// Maps a member taken out of a CopyCollection to the object that must replace every link
		/// to it. It is cleared at the start of each top-level CopyCollection, so it only holds
		/// entries for the collection being walked. The value m_unknownObjectID marks a removed
		/// Type that has no replacement.
		/// </summary>
		private Dictionary<ObjectID, ObjectID> m_ReplacedParts;
		/// <summary>
		/// Built empty by _m_Analyze; objects whose IDs are in this set get their ID, parent and
		/// prefix logged when the analyze walk reaches them.
		/// </summary>
		private HashSet<ObjectID> m_FalseExternals;
		/// <summary>
		/// Counts each change made by the analyze and VMS measurement walks. Only _m_Analyze resets
		/// it, so a VMS run reports whatever count is already held.
		/// </summary>
		private int corrected;
		/// <summary>
		/// Number of top-level CopyCollections processed by the analyze walk.
		/// </summary>
		private int CCcount;
		private int unknownParentCount;
		/// <summary>
		/// The four reference dictionaries below are located by _m_Analyze. A copied member found
		/// in them by name is replaced by the original. A null dictionary switches off that kind of
		/// replacement.
		/// </summary>
		private Dictionary m_ColorAreasDict;
		private Dictionary m_HardwareDict;
		private Dictionary m_LogicalsDict;
		private Dictionary m_LocationsDict;
		/// <summary>
		/// The first CopyCollection met by the analyze walk. The debug region logs object paths
		/// only while this is set. m_FirstDone ends that logging for the rest of the run.
		/// </summary>
		private ObjectID m_FirstCopyCollection;
		/// <summary>
		/// A fresh ID made per analyze run and used only as a marker value in m_ReplacedParts. It
		/// is never created as an object here.
		/// </summary>
		private ObjectID m_unknownObjectID;
		private bool m_FirstDone;
		private HashSet<ObjectID> m_MissingObjects;
		/// <summary>
		/// Filled by _m_StepDownObjects: for each object reached, the set of objects whose fields
		/// link to it. _m_Missing compares these sets with the object's real Parent.
		/// </summary>
		private Dictionary<ObjectID, HashSet<ObjectID>> m_ObjectParents;
		private const string commandName = "replace command mirror";
		/// <summary>
		/// Field ID that ProcessCurrent compares a CheckBox's FieldID against. It must be set
		/// before the walk starts.
		/// </summary>
		private Guid fieldGuid;
		/// <summary>
		/// Commands updated since the last intermediate save. It is reset to zero after each save
		/// in the update handlers.
		/// </summary>
		private int m_LastModified;
		private int m_ModifiedCount;
		private int m_ProgramsCount;
		/// <summary>
		/// Save threshold for the update job, taken from SaveAt or from DefauftMaxModified.
		/// </summary>
		private int m_MaxModified;
		/// <summary>
		/// Default number of updated commands after which _m_Update saves the repository.
		/// </summary>
		private const int DefauftMaxModified = 50000;
		/// <summary>
		/// Set by _m_ReplaceCommandMirror from ObmeLix\System\Hardware\Mirror and Mirror2. They
		/// stay Null when those paths are not found, and converted commands then get a Null
		/// relativePosition.
		/// </summary>
		private ObjectID LogicalMirror1ID = ObjectID.Null;
		private ObjectID LogicalMirror2ID = ObjectID.Null;

		/// <summary>
		/// Each key added to the inherited m_BatchMethods table names one job. The key
		/// "vmsmeasurement" maps to m_VMSmeasurement, and "repcmdmirror" maps to
		/// _m_ReplaceCommandMirror.
		/// </summary>
		public ELVIFENBatchApplication(IComplexProperty parent)
			 : base(parent)
		{
			m_BatchMethods.Add("analyze", _m_Analyze);
			m_BatchMethods.Add("anglesensor", _m_AngleSensor);
			m_BatchMethods.Add("clearcommunication", _m_ClearCommunication);
			m_BatchMethods.Add("clearusertemplates", _m_ClearUserTemplates);
			m_BatchMethods.Add("group2report", _m_Group2Report);
			m_BatchMethods.Add("hardwarecheck", _m_HardwareCheck);
			m_BatchMethods.Add("icao", _m_ICAO);
			m_BatchMethods.Add("importatf", _m_ImportATF);
			m_BatchMethods.Add("missing", _m_Missing);
			m_BatchMethods.Add("move", _m_Move);
			m_BatchMethods.Add("processing", _m_Processing);
			m_BatchMethods.Add("repairmeasurement", _m_RepairMeasurement);
			m_BatchMethods.Add("repcmdmirror", _m_ReplaceCommandMirror);
			m_BatchMethods.Add("setcontrolreadonly", _m_SetControlReadonly);
			m_BatchMethods.Add("settitle", _m_SetTitle);
			m_BatchMethods.Add("test", _m_Test);
			m_BatchMethods.Add("update", _m_Update);
			m_BatchMethods.Add("vmsmeasurement", m_VMSmeasurement);
			OATranslationsPath = @"ObmeLix\Resources\OPTOtranslation";
		}

		/// <summary>
		/// Supplies the main user alias name from the general settings to the base class.
		/// </summary>
		protected override string getMainUserAliasName()
		{
			return TORDAVAN.General.Settings.MainUserAliasName;
		}

		/// <summary>
		/// While _pointTest is on, Points whose miniTest and maxiTest differ are logged. The method
		/// then returns false for every object, whether or not it is a Point. With the test off it
		/// returns true.
		/// </summary>
		protected override bool DoPointTest(Object current, string currentFullPath)
		{
			if (_pointTest)
			{
				TORDAVAN.UserClient.Commands.Point point = current as TORDAVAN.UserClient.Commands.Point;
				if (point != null && point.miniTest != point.maxiTest)
				{
					Log.InfoFormat(string.Format("{0} : miniTest={1} ungleich maxiTest={2} ", currentFullPath, point.miniTest, point.maxiTest));
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Measurements are compared by their DateTime field, whatever the modified flag says.
		/// Other objects use the base comparison.
		/// </summary>
		protected override int CompareDateResult(Object current, DateTime sinceDate, bool modified)
		{
			TORDAVAN.UserClient.Commands.Measurement measure = current as TORDAVAN.UserClient.Commands.Measurement;
			if (measure != null)
			{
				return DateTime.Compare(measure.DateTime, sinceDate);
			}
			return base.CompareDateResult(current, sinceDate, modified);
		}

		/// <summary>
		/// For a Measurement the short form of ModificationDate is returned, whatever the modified
		/// flag says.
		/// </summary>
		protected override string getObjectDate(Object current, bool modified)
		{
			TORDAVAN.UserClient.Commands.Measurement measure = current as TORDAVAN.UserClient.Commands.Measurement;
			if (measure != null)
			{
				return measure.ModificationDate.ToShortDateString();
			}
			return base.getObjectDate(current, modified);
		}

		/// <summary>
		/// Only the DEVICEMAP field of a CompositeDevice parent is excluded, compared without
		/// regard to case. Every other parent or field is kept.
		/// </summary>
		protected override bool ExcludeDeviceMap(Object myParent, string parentFieldName)
		{
			if (!(myParent is VELNENEX.IO.Classes.CompositeDevice)) return false;
			return parentFieldName.ToUpper().Equals("DEVICEMAP");
		}

		/// <summary>
		/// -target=ObmeLix -mainuser=name -index=analyze
		/// </summary>
		private bool _m_Analyze(BatchOptions options)
		{
			// For a standalone base repository, SkipBlobData is set on both the working repository
			// and its base before the walk.
			if (_Repository.BaseRepository is StandaloneRepository)
			{
				_Repository.SkipBlobData = true;
				_Repository.BaseRepository.SkipBlobData = true;
			}
			// All per-run state is rebuilt here, before the Extra check, so even a run that
			// returns false leaves fresh, empty sets behind.
			m_CopyCollection = new HashSet<ObjectID>();
			m_UnknownParents = new Dictionary<ObjectID, ObjectID>();
			m_ReplacedParts = new Dictionary<ObjectID, ObjectID>();
			// A new marker ID per run, so a marker from an earlier run can never match an entry.
			m_unknownObjectID = ObjectID.New();
			m_FalseExternals = new HashSet<ObjectID>();
			m_ColorAreasDict = null;
			m_HardwareDict = null;
			m_LogicalsDict = null;
			string prefix = "";
			corrected = 0;
			CCcount = 0;
			unknownParentCount = 0;
			m_FirstDone = false;
			m_FirstCopyCollection = ObjectID.Null;
			// Extra is required. When it has a second entry, that entry is the start path;
			// otherwise Target is used, and failing both, the main root.
			if (options.Extra == null) return false;
			Object startObj = null;
			if (1 < options.Extra.Count)
			{
				startObj = m_MainRoot._Find(options.Extra[1], m_delimiter);
			}
			else if (0 < options.Target.Length)
			{
				// _TargetObject's result is cast to Dictionary, so a target that is not a
				// dictionary gives null and the start falls back to m_MainRoot.
				startObj = _TargetObject(m_MainRoot, options.Target) as Dictionary;
			}
			if (startObj == null) startObj = m_MainRoot;
			if (startObj != null)
			{
				Dictionary userRoot = startObj as Dictionary;
				if (userRoot != null)
				{
					// suche systen
					m_MainUser = userRoot._Find(options.MainUser, m_delimiter) as User;
					if (m_MainUser != null)
					{
						// The logicals dictionary is located from the main root. The other three
						// are located under the main user's Data. All four lookups run only when
						// the main user is found.
						m_LogicalsDict = m_MainRoot._Locate(@"ObmeLix\System\Hardware", m_delimiter) as Dictionary;
						if (m_LogicalsDict != null)
						{
							Log.Info(@"Logicals in ObmeLix " + m_MainRoot.Name + " found: " + m_LogicalsDict._FullPath('.'));
						}
						else
						{
							Log.Warn(@"LogicalsDict in ObmeLix " + m_MainRoot.Name + " NOT found!");
						}

						m_ColorAreasDict = m_MainUser._Locate(@"Data\Database\ColorAreas", m_delimiter) as Dictionary;
						if (m_ColorAreasDict != null)
						{
							Log.Info(@"ColorAreas in User " + m_MainUser.Name + " found: " + m_ColorAreasDict._FullPath('.'));
						}
						else
						{
							Log.Warn(@"ColorAreasDict in User " + m_MainUser.Name + " NOT found!");
						}
						m_HardwareDict = m_MainUser._Locate(@"Data\Hardware", m_delimiter) as Dictionary;
						if (m_HardwareDict != null)
						{
							Log.Info(@"Hardware in User " + m_MainUser.Name + " found: " + m_HardwareDict._FullPath('.'));
						}
						else
						{
							Log.Warn(@"HardwareDict in User " + m_MainUser.Name + " NOT found!");
						}
						m_LocationsDict = m_MainUser._Locate(@"Data\Database\Locations", m_delimiter) as Dictionary;
						if (m_LocationsDict != null)
						{
							Log.Info(@"LocationsDict in User " + m_MainUser.Name + " found: " + m_LocationsDict._FullPath('.'));
						}
						else
						{
							Log.Warn(@"LocationsDict in User " + m_MainUser.Name + " NOT found!");
						}
					}
					else
					{
						Log.Warn(@"MainUser NOT found! " + options.MainUser);
					}
				}
				else
				{
					Log.WarnFormat("userroot NOT found!");
				}

				// User durchlaufen, replace auf copycollection
				List<ObjectID> userDicts = _GetUserDicts(_Repository, startObj.ObjectID, MainUserAliasName);
				int cnt = 0;
				foreach (ObjectID item in userDicts)
				{
					cnt++;
					Dictionary userDict = _Repository.tryGet<Dictionary>(item);
					if (userDict != null)
					{
						Log.Info(string.Format(">>> Traverse {0} >>>>>>>>>>>>>>>>>>>>>> {1}/{2}", userDict.Name, cnt, userDicts.Count));
						// m_Done is shared across users, so this per-user count shows only objects
						// not already reached through an earlier user.
						int beforeUser = this.m_Done.Count;
						// Each user dictionary is walked with parentIsDict true, no parent and no
						// CopyCollection. Its direct members are therefore treated as dictionary
						// members outside any collection.
						_m_analyzeObjectParents(prefix, ObjectID.Null, true, ObjectID.Null, item, null, "-/-");
						Log.Info(string.Format("... {0} : {1}", userDict.Name, (m_Done.Count - beforeUser)));
					}
				}
			}
			// unknownParentCount is only reported here.
			Log.Info(string.Format("Fertig CC={0} : corrected={1} unknown parents={2}", CCcount, corrected, unknownParentCount));
			return true;
		}


		/// <summary>
		/// Prüfen, daß alle Member auch auf das Parent verweisen
		/// oda nur: objectId in all members of that class
		/// </summary>
		/// <param name="myCoCo">kopierte Copycollection</param>
		private void _m_analyzeObjectParents(string prefix, ObjectID myParentID, bool parentIsDict, ObjectID myCoCo, ObjectID objectId, IPropertyBase parentProperty, string parentFieldName)
		{
			// Null IDs and IDs already in m_Done end the descent. m_Done is also what stops
			// reference cycles from recursing forever.
			if (objectId.IsNull()) return;
			if (m_Done.Contains(objectId)) return;
			// A failed lookup goes to the final branch of this method, which removes the dangling
			// reference from the field that held it.
			Object current = _Repository.TryGet<Object>(objectId);
			if (current != null)
			{
				// Class definitions are skipped before anything is counted or changed, so their
				// members are never walked.
				if (current is ObjectType)
				{
					Log.Info(current._ComplexType.Name + "[" + current.Name + "] is ObjectType, skipped");
					return;
				}
				if (parentIsDict)
				{
					if (current is User) Log.Info("--- User " + current.FullPath() + " ---");
					if (current is Dictionary && current.Name.ToLower().Equals("configuration")) Log.Info("--- Configuration " + current.FullPath() + " ---");
				}
				// The analyze job builds m_FalseExternals empty, so this logs only IDs that have
				// been added to it.
				if (m_FalseExternals.Contains(current.ObjectID))
				{
					_ShowExternalID(prefix, current);
				}
				// Three local repairs run before the parent checks. A GotoMinMaxPosition loses its
				// DeterminantCommand link, a LaborCommunication loses its SubCommand, and a
				// Measurement whose Bulb is named "manual" in any case loses both working point
				// links.
				TORDAVAN.UserClient.Commands.GotoMinMaxPosition gtoMinMax = current as TORDAVAN.UserClient.Commands.GotoMinMaxPosition;
				if (gtoMinMax != null)
				{
					Log.Info("--- " + current.FullPath() + "[" + current._ComplexType.Name + "]");
					if (gtoMinMax.DeterminantCommand.IsValid())
					{
						gtoMinMax.DeterminantCommand = ObjectID.Null;
						Log.Info("remove DeterminandCommand:" + current.FullPath());
						corrected++;
					}
				}
				TORDAVAN.UserClient.Devices.LaborCommunication laborComm = current as TORDAVAN.UserClient.Devices.LaborCommunication;
				if (laborComm != null)
				{
					if (laborComm.SubCommand.IsValid())
					{
						laborComm.SubCommand = ObjectID.Null;
						Log.Info("remove SubCommand:" + current.FullPath());
						corrected++;
					}
				}
				TORDAVAN.UserClient.Commands.Measurement measurement = current as TORDAVAN.UserClient.Commands.Measurement;
				if (measurement != null)
				{
					TORDAVAN.UserClient.Data.Bulb bulb = _Repository.TryGet<TORDAVAN.UserClient.Data.Bulb>(measurement.Bulb);
					if (bulb != null)
					{
						if (bulb.Name.ToLower().Equals("manual"))
						{
							if (measurement.WorkingPoint.IsValid())
							{
								measurement.WorkingPoint = ObjectID.Null;
								Log.Info("clear WorkingPoint:" + current.FullPath());
								corrected++;
							}
							if (measurement.VirtualWorkingPoint.IsValid())
							{
								measurement.VirtualWorkingPoint = ObjectID.Null;
								Log.Info("clear VirtualWorkingPoint:" + current.FullPath());
								corrected++;
							}
						}
					}
				}
				m_ObjectCount++;
				// Builds the backslash path used in log lines; for example, prefix "UserA\Data"
				// and name "Bulbs" give "UserA\Data\Bulbs".
				string subprefix = prefix;
				if (!string.IsNullOrEmpty(subprefix)) subprefix += @"\";
				subprefix += current.Name;
				// This is the collection ID passed down to the children. It is this collection's
				// own ID when current is a top-level CopyCollection, the inherited myCoCo for any
				// other object, and Null outside collections.
				ObjectID parentSupressed = ObjectID.Null;
				// Wenn CopyCollection gefunden, dann nach Möglichkeit ersetzen, ggf merken
				CopyCollection coco = current as CopyCollection;
				if (coco != null)
				{
					// A CopyCollection inside another one is only logged. parentSupressed stays
					// Null, so its members are walked as if outside any collection.
					if (myCoCo.IsValid())
					{
						Log.Info(@"!!! CoCo    >" + current.FullPath() + @" ");
						Log.Info(@"    in CoCo >" + _fullPath(myCoCo));
						Log.Info(@"    analyze >" + subprefix + @" ");
					}
					else
					{
						// Clearing the map here limits replacements to the subtree of the
						// collection being entered.
						m_ReplacedParts.Clear();
						parentSupressed = coco.ObjectID;
						CCcount++;
						// alle Mitglieder durchlaufen und prüfen
						int idx = coco.Groups.Count;
						while (0 < idx)
						{
							idx--;
							bool remove = false;
							ObjectID groupID = coco.Groups[idx];
							// Null entries, and entries that no longer resolve to an object, are
							// removed from Groups.
							if (groupID.IsNull())
							{
								remove = true;
							}
							else
							{
								Object cco = _Repository.TryGetObject(groupID)?.ObjectValue;
								if (cco != null)
								{
									// A copied device whose name exists under
									// ObmeLix\System\Hardware is taken out of the collection.
									// Every link to it is then redirected to the original when the
									// member is reached later.
									if (m_LogicalsDict != null && ((cco is VELNENEX.IO.Classes.LogicalDevice) || (cco is VELNENEX.IO.Classes.PhysicalDevice)))
									{
										Object testLogical = m_LogicalsDict._Locate(cco.Name, false);
										if (testLogical != null)
										{
											m_ReplacedParts.Add(cco.ObjectID, testLogical.ObjectID);
											Log.Info(@"original Logical " + testLogical._FullPath('.'));
											remove = true;
										}
									}
									else if (m_HardwareDict != null && cco is TORDAVAN.UserClient.Devices.ILaboratory)
									{
										Object testHardware = m_HardwareDict._Locate(cco.Name, false);
										if (testHardware != null)
										{
											m_ReplacedParts.Add(cco.ObjectID, testHardware.ObjectID);
											Log.Info(@"original Hardware " + testHardware._FullPath('.'));
											remove = true;
										}
									}
									else if (m_ColorAreasDict != null && cco is TORDAVAN.UserClient.Data.ColorArea)
									{
										Object testColorArea = m_ColorAreasDict._Locate(cco.Name, false);
										if (testColorArea != null)
										{
											m_ReplacedParts.Add(cco.ObjectID, testColorArea.ObjectID);
											Log.Info(@"original ColorArea " + testColorArea._FullPath('.'));
											remove = true;
										}
									}
									else if (m_LocationsDict != null && cco is VELNENEX.IO.Classes.Location)
									{
										Object testLocation = m_LocationsDict._Locate(cco.Name, false);
										if (testLocation != null)
										{
											m_ReplacedParts.Add(cco.ObjectID, testLocation.ObjectID);
											Log.Info(@"original Location " + testLocation._FullPath('.'));
											remove = true;
										}
									}
									else if (!(cco is TORDAVAN.UserClient.Data.Bulb || cco is TORDAVAN.UserClient.Data.MovingTable || cco is TORDAVAN.UserClient.Commands.Command))
									{
										// A Type inside a collection is removed and mapped to the
										// marker ID. Any other unexpected member is only logged
										// and stays. Bulbs, MovingTables and Commands are never
										// touched here.
										if (cco is VELNENEX.Core.Types.Type)
										{
											Log.Info(@"Type in CC removed " + cco._ComplexType.Name + @"[" + cco._FullPath('.') + @"]");
											m_ReplacedParts.Add(cco.ObjectID, m_unknownObjectID);
											remove = true;
										}
										else
										{
											Log.Info(@"CopyCollection unbekanntes Mitglied " + cco._ComplexType.Name + @"[" + cco._FullPath('.') + @"]");
										}
									}
								}
								else
								{
									remove = true;
								}
							}
							if (remove)
							{
								// coco.Groups.Remove(idx) runs once per entry flagged for removal
								// in this pass.
								coco.Groups.Remove(idx);
							}
						}
					}
				}
				else
				{
					// parentID an Member durchreichen
					parentSupressed = myCoCo;
					// CC ersetzen
					if (parentSupressed.IsValid() && m_ReplacedParts.ContainsKey(current.ObjectID))
					{
						ObjectID toChange = m_ReplacedParts[current.ObjectID];
						// A removed Type has no original, so the link is only reported and left as
						// it is.
						if (toChange.Equals(m_unknownObjectID))
						{
							Log.Warn("!!! Link auf unbekanntes Mitglied in " + parentProperty._This._FullPath('.') + " Prop=" + parentProperty.PropertyType.Name + @"[" + parentFieldName + @"]");
						}
						else
						{
							IObjectProperty newProp = _Repository.TryGetObject(toChange);
							if (newProp != null)
							{
								// Container finden und ersetzen
								IContainerProperty<ObjectID> parentContainer = parentProperty as IContainerProperty<ObjectID>;
								// In a container, only the first matching entry from the end is
								// removed, and the replacement is appended at the end. The order
								// of the container therefore changes. The method returns here even
								// if no entry matched.
								if (parentContainer != null)
								{
									int index = parentContainer.Count;
									while (0 < index)
									{
										index--;
										if (parentContainer[index].Equals(current.ObjectID))
										{
											parentContainer.Remove(index);
											parentContainer.Append(newProp.ObjectValue);
											Log.Info(string.Format("Object in container replaced:{0}->{1}", current.ObjectID, newProp.ObjectValue._FullPath('.')));
											corrected++;
											break;
										}
									}
									return;
								}
								// ObjectID Member finden
								IValueProperty<ObjectID> parentObjId = parentProperty as IValueProperty<ObjectID>;
								if (parentObjId != null)
								{
									parentObjId.Value = toChange;
									Log.Info(string.Format("Object in obj-prop replaced:{0}->{1}", current.ObjectID, newProp.ObjectValue._FullPath('.')));
									corrected++;
								}
							}
						}
						return;
					}
				}

				#region DEBUG - only the first container
				// Logs every object walked from the first collection met onward. When a different
				// collection ID is seen, the marker is cleared and m_FirstDone ends the logging
				// for the rest of the run. Objects outside collections are also logged while the
				// first collection is still set.
				if (!m_FirstDone)
				{
					if (parentSupressed.IsValid())
					{
						if (m_FirstCopyCollection.IsNull())
						{
							m_FirstCopyCollection = parentSupressed;
						}
						else
						{
							if (!parentSupressed.Equals(m_FirstCopyCollection))
							{
								m_FirstCopyCollection = ObjectID.Null;
								m_FirstDone = true;
							}
						}
					}
					if (m_FirstCopyCollection.IsValid())
					{
						Log.Info(@">>" + subprefix + "[" + current._ComplexType.Name + "] ");
					}
				}
				#endregion

				#region check parent
				// An object with no parent adopts the object that reached it. At the top of a walk
				// myParentID is Null, so the assignment leaves it Null.
				if (current.Parent.IsNull())
				{
					Log.Info("Empty parent:" + current.FullPath());
					current.Parent = myParentID;
					corrected++;
				}

				else if (!current.Parent.Equals(myParentID))
				{
					// Inside a collection, only ordinary objects outside ObmeLix are checked for
					// whether they belong to the collection.
					if (myCoCo.IsValid())
					{
						// Dictionaries and anything under ObmeLix are never redirected in this
						// branch.
						if (!(current is VELNENEX.Core.Dictionary) && !current._FullPath('.').StartsWith("ObmeLix"))
						{
							// Climbs the stored parent chain to see whether the collection is an
							// ancestor of current. m_Visited is cleared and reused as the guard
							// against parent cycles during the climb.
							if (!current.Parent.Equals(myCoCo))
							{
								bool ex = false;
								m_Visited.Clear();
								m_Visited.Add(current.Parent);
								IObjectProperty ancestor = _Repository.TryGetObject(current.Parent);
								// The climb ends when the collection is found, when a parent is
								// Null or does not resolve, or when a parent repeats.
								while (!ex && ancestor != null)
								{
									if (ancestor.ObjectValue.Parent.IsValid())
									{
										if (ancestor.ObjectValue.Parent.Equals(myCoCo))
										{
											ex = true;
										}
										else if (!m_Visited.Contains(ancestor.ObjectValue.Parent))
										{
											m_Visited.Add(ancestor.ObjectValue.Parent);
											ancestor = _Repository.TryGetObject(ancestor.ObjectValue.Parent);
										}
										else ancestor = null;
									}
									else ancestor = null;
								}
								// The parent chain leaves the collection, so current is a foreign
								// object linked from inside it. The link in the referring object
								// is redirected to an original where one is found by name.
								if (!ex)
								{
									IObjectProperty parent = _Repository.TryGetObject(myParentID);
									Log.InfoFormat("!!! Parent outside CopyCollection");
									Log.Info(@"    analyze:  " + subprefix + @" ");
									Log.Info(string.Format(@"    CopyCol:  {0} >{1}", myCoCo, _fullPath(myCoCo)));
									Log.Info(string.Format(@"    myParent: {0} >{1}", myParentID, _fullPath(myParentID)));
									Log.Info(string.Format(@"    current:  {0} >{1}[{2}]", current.ObjectID, current._ComplexType.Name, current.FullPath()));
									Log.Info(string.Format(@"    .Parent:  {0} >{1}", current.Parent, _fullPath(current.Parent)));
									bool replaced = false;
									// gefundener Member
									if (current is TORDAVAN.UserClient.Devices.ILaboratory)
									{
										if (m_HardwareDict != null)
										{
											Object testLocation = m_HardwareDict._Locate(current.Name, m_delimiter, false);
											if (testLocation != null && testLocation is TORDAVAN.UserClient.Devices.ILaboratory)
											{
												replaced = _ReplaceObject(@"Gonio", parent.ObjectValue, current.ObjectID, testLocation.ObjectID);
											}
										}
									}
									else if (current is TORDAVAN.UserClient.Data.ColorArea)
									{
										if (current.Name.ToLower().Equals("<none>"))
										{
											replaced = _ReplaceObject(@"ColorArea", parent.ObjectValue, current.ObjectID, ObjectID.Null);
										}
										else if (m_ColorAreasDict != null)
										{
											TORDAVAN.UserClient.Data.ColorArea colorArea = m_ColorAreasDict._Locate(current.Name, m_delimiter, false) as TORDAVAN.UserClient.Data.ColorArea;
											if (colorArea != null)
											{
												replaced = _ReplaceObject(@"ColorArea", parent.ObjectValue, current.ObjectID, colorArea.ObjectID);
											}
										}
									}
									else if (current is TORDAVAN.UserClient.Data.EtalonBulb)
									{
										// EtalonBulb aus CC löschen
										if (parent.ObjectValue is TORDAVAN.UserClient.Commands.SetPower)
										{
											// When the referrer is a SetPower, the etalon bulb
											// link is cleared.
											replaced = _ReplaceObject(@"EtalonBulb", parent.ObjectValue, current.ObjectID, ObjectID.Null);
										}
										// EtalonBulb in Measurement kopieren und ErsatzID verwenden
										else if (parent.ObjectValue is TORDAVAN.UserClient.Commands.Measurement)
										{
											// When the referrer is a Measurement, the bulb is
											// copied with the measurement's ACL and the link
											// points to the copy. The copy's ID is taken from the
											// measurement's repository.
											ObjectID standardBulbID = parent.ObjectValue._Repository.Copy(current.ObjectID, parent.ObjectValue.ACL, false, ObjectID.Null);
											replaced = _ReplaceObject(@"EtalonBulb", parent.ObjectValue, current.ObjectID, standardBulbID);
											TORDAVAN.UserClient.Data.Bulb standardBulb = _Repository.TryGet<TORDAVAN.UserClient.Data.Bulb>(standardBulbID);
											TORDAVAN.UserClient.Data.Bulb etalonBulb = current as TORDAVAN.UserClient.Data.Bulb;
											if (standardBulb != null)
											{
												// Working points are matched by position. If the
												// etalon bulb has points P0 and P1 and the copy has
												// Q0 and Q1, a link to P0 in the measurement becomes
												// Q0, and P1 becomes Q1.
												int index = 0;
												foreach (ObjectID workingPointID in etalonBulb.workingPoints)
												{
													if (_ReplaceObject("WorkingPoint", parent.ObjectValue, workingPointID, standardBulb.workingPoints[index]))
													{
														corrected++;
													}
													index++;
												}
											}
										}
									}
									// The bulb replacement and each working point replacement are
									// counted separately.
									if (replaced)
									{
										corrected++;
									}
								}
							}
						}
						else if (!current._CheckMyParent())
						{
							// Reached for dictionaries and for objects under ObmeLix inside a
							// collection, when _CheckMyParent fails; the object then adopts the
							// referring object as parent.
							current.Parent = myParentID;
							Log.Info("current.Parent<-myParent:" + current.FullPath());
							corrected++;
						}
					}
					else if (!current._CheckMyParent())
					{
						// Outside collections, a mismatched parent that fails _CheckMyParent is
						// handled one of three ways, according to where the object sits.
						Log.Info("wrong parent:" + current.FullPath());
						IObjectProperty myParentProp = _Repository.TryGetObject(myParentID);
						IObjectProperty currentParentProp = _Repository.TryGetObject(current.Parent);
						if (myParentProp != null && currentParentProp != null)
						{
							// A "telecontrol" object whose current parent is named "data", both
							// compared without regard to case, is moved to the referring object.
							if (current.Name.ToLower().Equals("telecontrol") && currentParentProp.ObjectValue.Name.ToLower().Equals("data"))
							{
								current.Parent = myParentID;
								Log.Info("TeleControl>" + current.FullPath() + "<.Parent<-myParent:" + myParentProp.ObjectValue.FullPath());
								corrected++;
							}
							else
							{
								// When a non-dictionary links to an object whose stored parent is
								// a dictionary, the object keeps that parent and is appended to it
								// again. Otherwise the referring object becomes the parent.
								Dictionary parentDict = currentParentProp.ObjectValue as Dictionary;
								if (!(myParentProp.ObjectValue is Dictionary) && parentDict != null)
								{
									parentDict.Objects.Append(current);
									Log.Info("current " + current.FullPath() + " reappend to dict " + parentDict.FullPath());
									corrected++;
								}
								else
								{
									current.Parent = myParentID;
									Log.Info("current.Parent<-myParent:" + current.FullPath());
									corrected++;
								}
							}
						}
					}
					else if (current is VELNENEX.Core.Dictionary)
					{
						// A dictionary whose valid stored parent is not itself a dictionary is
						// re-parented only when its full path contains "!Circle!".
						IObjectProperty parentProp = _Repository.TryGetObject(current.Parent);
						if (!(parentProp.ObjectValue is VELNENEX.Core.Dictionary))
						{
							string path = current.FullPath();
							if (path.Contains("!Circle!"))
							{
								Log.Info("Circle parent:" + path);
								current.Parent = myParentID;
								corrected++;
							}
						}
					}
				}

				else // ChildParent equals myParent
				{
					// The parent is correct, so here the object's Group is checked against its
					// parent's Group. The check applies only when current has a valid Group that
					// is not its own ID.
					IObjectProperty parentProp = _Repository.TryGetObject(current.Parent);
					if (current.Group.IsValid())
					{
						if (!current.Group.Equals(current.ObjectID))
						{
							if (!current.Group.Equals(parentProp.ObjectValue.Group))
							{
								// Only a parent without a valid Group is handled. A parent whose
								// Group is simply different is left alone.
								if (!parentProp.ObjectValue.Group.IsValid())
								{
									Log.Info(@"?? Parent OK, Falsche Gruppe : " + current.FullPath());

									// The inner IsValid and self checks repeat the outer ones. A
									// dictionary under anything but a CompositeDevice loses its
									// Group.
									if (current is VELNENEX.Core.Dictionary)
									{
										if (current.Group.IsValid())
										{
											if (!current.Group.Equals(current.ObjectID))
											{
												if (!(parentProp.ObjectValue is VELNENEX.IO.Classes.CompositeDevice))
												{
													current.Group = ObjectID.Null;
													Log.Info(@"Dict hat Group, entfernt:" + current.FullPath());
													corrected++;
												}
											}
										}
									}
									else if (current is TORDAVAN.UserClient.Data.ColorArea)
									{
										// A colour area sitting directly in a CopyCollection is
										// taken out of the collection's Groups and left without a
										// parent.
										if (parentProp.ObjectValue is VELNENEX.Core.CopyCollection)
										{
											VELNENEX.Core.CopyCollection cc = parentProp.ObjectValue as VELNENEX.Core.CopyCollection;
											StaticTools.RemoveObjectIDFromContainer(cc.Groups, current.ObjectID);
											Log.Info("!! ColorArea aus CopyCollection entfernt: " + cc.FullPath());
											current.Parent = ObjectID.Null;
											corrected++;
										}
									}
									else if (parentProp.ObjectValue.Parent.IsValid())
									{
										// If the grandparent has the same Group as current, the
										// parent takes that Group. For example, grandparent G with
										// Group X, parent P with none and current C with X leaves
										// P with X.
										IObjectProperty grandparentProp = _Repository.TryGetObject(parentProp.ObjectValue.Parent);
										if (grandparentProp != null)
										{
											if (current.Group.Equals(grandparentProp.ObjectValue.Group))
											{
												parentProp.ObjectValue.Group = current.Group;
												corrected++;
											}
										}
									}
								}
							}
						}
					}
				}
				#endregion

				#region GroupResults
				// For a Group directly under a ListOfCommands, its stored min and max results are
				// recomputed and compared, but only when every listed command resolves and shares
				// the Group's Group.
				TORDAVAN.UserClient.Commands.Group group = current as TORDAVAN.UserClient.Commands.Group;
				if (group != null)
				{
					TORDAVAN.UserClient.Commands.ListOfCommands commands = _Repository.TryGetObject(group.Parent)?.ObjectValue as TORDAVAN.UserClient.Commands.ListOfCommands;
					if (commands != null)
					{
						bool ok = true;
						// A group mismatch between the Group object and the list only warns. It
						// does not stop the result check.
						if (!group.Group.Equals(commands.Group))
						{
							Log.Warn("Not same group: " + group._ComplexType.Name + @"[" + group.Name + "] and " + commands._ComplexType.Name + @"[" + commands.Name + "]");
						}
						foreach (ObjectID itemID in commands.Commands)
						{
							Object item = _Repository.TryGetObject(itemID)?.ObjectValue;
							if (item == null)
							{
								Log.Warn(string.Format("ListOfCommand contains empty or unknown command {0}", itemID));
								ok = false;
							}
							else if (!group.Group.Equals(item.Group))
							{
								Log.Warn("Different group in Command " + item._ComplexType.Name + @"[" + item.Name + "] from List " + commands.FullPath());
								ok = false;
							}
						}
						// When any command fails the check, the warning at the end of this region
						// is logged instead of recomputing.
						if (ok)
						{
							Parser par;
							ExpressionDelegate<float> del;
							if (!string.IsNullOrEmpty(group.minGroupResult.Expression.Trim()))
							{
								par = new Parser(group.minGroupResult.Expression);
								// The expression is parsed against the Group's complex type with a
								// float result. A delegate of any other kind casts to null and is
								// reported as a parse error.
								del = par.ParseExpression(_Repository, group._ComplexType, _Repository.StandardFloatType).Delegate
									 as ExpressionDelegate<float>;
								if (del != null)
								{
									var resultMin = del.Invoke(group, null);
									var delta = Math.Abs(resultMin - group.minGroupResult.Result);
									// Differences up to 0.00001 count as equal. For example, a
									// stored 1.5 and a computed 1.50002 give a delta of 0.00002,
									// which warns.
									if (0.00001f < delta)
									{
										Log.Warn(string.Format("Group result: min {0}  !=  {1}", group.minGroupResult.Result, resultMin));
									}
								}
								else
								{
									Log.Warn("Error parsing expression >>" + group.minGroupResult.Expression + "<< in minGroupResult of " + group.FullPath());
								}
							}
							if (!string.IsNullOrEmpty(group.maxGroupResult.Expression.Trim()))
							{
								par = new Parser(group.maxGroupResult.Expression);
								del = par.ParseExpression(_Repository, group._ComplexType, _Repository.StandardFloatType).Delegate as ExpressionDelegate<float>;
								if (del != null)
								{
									var resultMax = del.Invoke(group, null);
									var delta = Math.Abs(resultMax - group.maxGroupResult.Result);
									if (0.00001f < delta)
									{
										Log.Warn(string.Format("Group result: max {0}  !=  {1}", group.maxGroupResult.Result, resultMax));
									}
								}
								else
								{
									Log.Warn("Error parsing expression >>" + group.maxGroupResult.Expression + "<< in maxGroupResult of " + group.FullPath());
								}
							}
						}
						else
						{
							Log.Warn("Not same group: " + group._ComplexType.Name + @"[" + group.Name + "] and " + commands.FullPath());
						}
					}
				}
				#endregion

				#region properties
				// A dictionary reached through a non-dictionary field is neither marked done nor
				// descended, so dictionaries are walked only from their owning dictionary.
				// Anything else is marked done before its children, which stops cycles.
				if (parentIsDict || !(current is VELNENEX.Core.Dictionary))
				{
					m_Done.Add(current.ObjectID);
					foreach (IValueProperty<ComplexField> item in current._ComplexType)
					{
						if (!item.Value._IsHeaderField)
						{
							ComplexField complexField = item.Value;
							// member is container?
							IContainerProperty<ObjectID> container = current._Property[complexField._FieldID]
								as IContainerProperty<ObjectID>;
							if (container != null)
							{
								foreach (ObjectID contItem in container)
								{
									// Container members see whether current is a dictionary, while
									// single ObjectID fields below are passed parentIsDict false.
									// Both get current as parent and the collection ID worked out
									// above.
									_m_analyzeObjectParents(subprefix, current.ObjectID, current is VELNENEX.Core.Dictionary
										, parentSupressed, contItem, container, complexField.Name);
								}
								continue;
							}

							// member is property
							IValueProperty<ObjectID> customMember = current._Property[complexField._FieldID] as IValueProperty<ObjectID>;
							if (customMember != null)
							{
								_m_analyzeObjectParents(subprefix, current.ObjectID, false, parentSupressed, customMember.Value, customMember, complexField.Name);
							}
						}
					}
				}
				#endregion
			}
			// Objekt ungültig im Member
			else if (current == null)
			{
				// The ID did not resolve. The first matching entry is removed from the container
				// that held it, or the single field is cleared. At the top of a walk there is no
				// parentProperty, so the ID is only logged.
				Log.Info(string.Format("Object not found:{0}", objectId));
				if (parentProperty != null)
				{
					Log.Info(" in Object:" + parentProperty._This.FullPath() + "[" + parentProperty._This._ComplexType.Name + "]." + parentFieldName);
					// member is container?
					IContainerProperty<ObjectID> parentContainer = parentProperty as IContainerProperty<ObjectID>;
					if (parentContainer != null)
					{
						int idx = 0;
						foreach (ObjectID item in parentContainer)
						{
							if (objectId.Equals(item))
							{
								parentContainer.Remove(idx);
								Log.Info(string.Format("Object removed:{0}", objectId));
								corrected++;
								break;
							}
							idx++;
						}
					}
					else
					{
						IValueProperty<ObjectID> parentObjId = parentProperty as IValueProperty<ObjectID>;
						if (parentObjId != null)
						{
							parentObjId.Value = ObjectID.Null;
							Log.Info(string.Format("property cleared:{0}", objectId));
							corrected++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Logs three lines for an object: its ID, type and path, its parent, and the walk prefix.
		/// Null is ignored.
		/// </summary>
		private void _ShowExternalID(string prefix, Object current)
		{
			if (current == null)
			{
				return;
			}
			Log.Info(string.Format("!! external:  {0} >{1}[{2}]", current.ObjectID, current._ComplexType.Name, current.FullPath()));
			Log.Info(string.Format("!!  .Parent:  {0} >{1}", current.Parent, _fullPath(current.Parent)));
			Log.Info("!!   Prefix:  " + prefix);
		}

		/// <summary>
		/// Target, Name and FilePath are each required. A missing one, a missing target dictionary
		/// or a missing file ends the job with false before anything is created.
		/// </summary>
		private bool _m_AngleSensor(BatchOptions options)
		{
			if (string.IsNullOrEmpty(options.Target))
			{
				Log.Error("Parameter Target is missing");
				return false;
			}
			if (string.IsNullOrEmpty(options.Name))
			{
				Log.Error("Parameter Name is missing");
				return false;
			}
			if (string.IsNullOrEmpty(options.FilePath))
			{
				Log.Error("Parameter File is missing");
				return false;
			}
			Dictionary userDict = m_MainRoot._Find(options.Target, m_delimiter) as Dictionary;
			if (userDict == null)
			{
				Log.Error("Target dictionary not found: " + options.Target);
				return false;
			}
			if (!File.Exists(options.FilePath))
			{
				Log.Error("File not found: " + options.FilePath);
				return false;
			}

			// make AngleSensorType
			Object angleSensor = userDict._Locate(options.Name, false);
			// An object of the given name is reused when present. Otherwise a new AngleSensorType
			// is created with the dictionary's ACL and appended to it.
			if (angleSensor == null)
			{
				angleSensor = userDict._Repository.create<TORDAVAN.UserClient.Datatypes.AngleSensorType>(TORDAVAN.UserClient.Datatypes.AngleSensorType._ClassID);
				angleSensor.Name = options.Name;
				angleSensor.ACL = userDict.ACL;
				userDict.Objects.Append(angleSensor);
				Log.Info("AngleSensorType " + options.Name + " created and in " + options.Target + " inserted");
			}
			TORDAVAN.UserClient.Datatypes.AngleSensorType angle = angleSensor as TORDAVAN.UserClient.Datatypes.AngleSensorType;
			if (angle == null)
			{
				Log.Error("AngleSensor object is not of type AngleSensorType: " + angleSensor._FullPath('.'));
				return false;
			}

			// LookUpTable
			double[] values = null;
			// ReadCSVvalues fills the values and a direction whose sign selects the table. A zero
			// direction is rejected below.
			int direction = 0;
			if (!TORDAVAN.UserClient.Datatypes.AngleSensorType.ReadCSVvalues(options.FilePath, out values, out direction))
			{
				return false;
			}
			if (values == null)
			{
				Log.Error("values empty");
				return false;
			}
			if (direction == 0)
			{
				Log.Error("undefined direction");
				return false;
			}

			// test algorithm
			TORDAVAN.UserClient.Data.Blocks.DoubleData doubleData = new TORDAVAN.UserClient.Data.Blocks.DoubleData();
			// The values are packed into a blob and unpacked again. The unpacked table is then
			// checked against the expected shape, not against the values read.
			doubleData.Set(values);
			VELNENEX.Core.Types.Blob.BlobData blob = doubleData.Pack();
			if (blob.IsEmpty)
			{
				Log.Error("packed blobdata empty");
				return false;
			}
			TORDAVAN.UserClient.Data.Blocks.DoubleData testTable = TORDAVAN.UserClient.Data.Blocks.BlockData.TryUnpack(blob, null) as TORDAVAN.UserClient.Data.Blocks.DoubleData;
			if (testTable == null)
			{
				Log.Error("unpacked test table empty");
				return false;
			}
			// Index 0 is skipped. Every other entry i must lie at or below i/100, negated for a
			// negative direction, and less than 0.01 away from it.
			int lastID = values.Length;
			while (0 < lastID)
			{
				lastID--;
				double test = testTable[lastID];
				double expected = (double)lastID / 100;
				if (direction < 0)
				{
					expected = -expected;
				}
				double diff = test - expected;

				if (0 < lastID)
				{
					// For example, for i=250 and a positive direction the expected value is 2.5:
					// 2.495 passes, 2.51 fails for being above, and 2.48 fails on distance. For a
					// negative direction the expected value is -2.5, and -2.505 passes.
					if (expected < test || 0.01 <= Math.Abs(diff))
					{
						Log.Error(string.Format("wrong difference {0} {1}: {2}->{3} = {4}", direction < 0 ? "neg" : "pos"
							, lastID, expected, test, diff));
						return false;
					}
				}
			}

			// store in angle
			string info = "???";
			// Only the table for the sign of direction is written, so filling both tables takes
			// two runs with different files.
			if (direction < 0)
			{
				angle.LookupTableNegative = blob;
				info = "neg";
			}
			if (0 < direction)
			{
				angle.LookupTablePositive = blob;
				info = "pos";
			}

			Log.Info(string.Format("  {0} table with {1} values in {2}\\{3} inserted", info, values.Length, options.Target, options.Name));
			// Logs at most the first three values of the stored table.
			int idx = 0;
			while (idx < 3 && idx < values.Length)
			{
				Log.Info(string.Format("  {0} table[{1}]:{2}", info, idx, values[idx++]));
			}
			return true;
		}

		protected bool _m_ClearCommunication(BatchOptions options)
		{
			IRepository sourceRepository = _Repository.BaseRepository;

			// Only the direct members of Root\Data\Hardware are examined. Nested dictionaries are
			// not entered, unlike the hardware check.
			string hardwarePath = options.Root + @"\Data\Hardware";
			Dictionary hardwareDict = m_MainRoot._Find(hardwarePath, m_delimiter) as Dictionary;
			if (hardwareDict == null)
			{
				Log.ErrorFormat("ClearComm : User Hardware {0} not found", hardwarePath);
				return false;
			}
			int cnt = 0;
			foreach (ObjectID laborID in hardwareDict.Objects)
			{
				if (!laborID.IsNull())
				{
					Object laborCurrent = _Repository.TryGet<Object>(laborID);
					TORDAVAN.UserClient.Devices.ILaboratory hardware = laborCurrent as TORDAVAN.UserClient.Devices.ILaboratory;
					if (hardware != null)
					{
						// clear communication object
						if (!hardware.Communication.IsNull())
						{
							// Every link, text and process field of the communication object is
							// reset, so no command, measurement, program or connection stays
							// attached.
							TORDAVAN.UserClient.Devices.LaborCommunication comm = _Repository.TryGet<TORDAVAN.UserClient.Devices.LaborCommunication>(hardware.Communication);
							if (comm != null)
							{
								comm.Command = ObjectID.Null;
								comm.Executing = ObjectID.Null;
								comm.SubCommand = ObjectID.Null;
								comm.UserID = ObjectID.Null;
								comm.Measurement = ObjectID.Null;
								comm.Program = ObjectID.Null;
								comm.Message = "";
								comm.ProcessNode = "";
								comm.ProcessID = 0;
								comm.ActiveConnection = "";

								Log.InfoFormat("User {0} Labor {1} clear comm", options.Root, laborCurrent.FullPath());
								cnt++;
							}
						}
					}
				}
			}
			// Returns true only if at least one communication object was cleared.
			return 0 < cnt;
		}

		protected bool _m_ClearUserTemplates(BatchOptions options)
		{
			// User-Dict
			Dictionary userDict = m_MainRoot._Find("User", m_delimiter) as Dictionary;
			// The user-dictionary list only gates the run. Every user in the User dictionary is
			// then processed, whether or not it is in that list.
			if (userDict != null)
			{
				List<ObjectID> userDicts = _GetUserDicts(_Repository, m_MainRoot.ObjectID, MainUserAliasName);
				if (userDicts != null && 0 < userDicts.Count)
				{
					// The users are visited from the end of the User dictionary.
					int userCount = userDict.Objects.Count;
					while (0 < userCount)
					{
						userCount--;
						User user = userDict._Repository.tryGet<User>(userDict.Objects[userCount]);
						if (user != null)
						{
							TORDAVAN.UserClient.Management.SelectMeasurement selectMeasurement = user._Locate(@"Configuration\ObmeLix\Templates\SelectMeasurement", m_delimiter, false)
								 as TORDAVAN.UserClient.Management.SelectMeasurement;
							if (selectMeasurement != null)
							{
								bool changed = false;
								if (selectMeasurement.Customer.IsValid())
								{
									selectMeasurement.Customer = ObjectID.Null;
									changed = true;
								}
								if (selectMeasurement.Project.IsValid())
								{
									selectMeasurement.Project = ObjectID.Null;
									changed = true;
								}
								if (0 < selectMeasurement.Measurements.Count)
								{
									changed = true;
									// Measurements are removed from the end so the remaining
									// indices stay valid.
									int idx = selectMeasurement.Measurements.Count;
									while (0 < idx)
									{
										idx--;
										selectMeasurement.Measurements.Remove(idx);
									}
								}
								if (selectMeasurement.User.IsValid())
								{
									selectMeasurement.User = ObjectID.Null;
									changed = true;
								}
								if (changed)
								{
									Log.InfoFormat("User {0} SelectMeasurement cleared", user.Name);
								}
							}
						}
					}
				}
			}
			// Returns true even when no User dictionary or template was found.
			return true;
		}

		/// <summary>
		///  hardware check
		/// </summary>
		/// -target=ObmeLix -mainuser=name -index=hardcheck 
		private bool _m_HardwareCheck(BatchOptions options)
		{
			// Exactly two Extra entries are required, the second being the hardware dictionary
			// path.
			if (options.Extra == null) return false;
			if (options.Extra.Count != 2) return false;
			// If the path does not resolve, baseDict is null, and the internal check still returns
			// true without checking anything.
			Dictionary baseDict = m_MainRoot._Find(options.Extra[1], m_delimiter) as Dictionary;
			return _m_HardwareCheckInternal(baseDict);
		}

		/// <summary>
		/// Recurses through nested dictionaries: an ILaboratory gets its _CheckHardware call, any
		/// other entry is tried as a dictionary, and non-dictionaries cast to null are ignored.
		/// </summary>
		private bool _m_HardwareCheckInternal(Dictionary hardwareDict)
		{
			if (hardwareDict != null)
			{
				foreach (ObjectID lab in hardwareDict.Objects)
				{
					if (!lab.IsNull())
					{
						Object laborCurrent = _Repository.TryGet<Object>(lab);
						var posLab = laborCurrent as TORDAVAN.UserClient.Devices.ILaboratory;
						if (posLab != null)
						{
							posLab._CheckHardware();
						}
						else
						{
							Dictionary laborDict = laborCurrent as Dictionary;
							_m_HardwareCheckInternal(laborDict);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the dictionary named by options.Dictionary, logging GridTables without functions
		/// and Screens without values.
		/// </summary>
		private bool _m_ICAO(BatchOptions options)
		{
			Dictionary allScreens = m_MainRoot._Locate(options.Dictionary, m_delimiter) as Dictionary;
			if (allScreens == null) return false;
			_checkICAO(allScreens.ObjectID);
			// Returns false both after a completed walk and when the dictionary is not found.
			return false;
		}

		/// <summary>
		/// Only dictionaries are descended. A GridTable or a Screen ends its branch once checked,
		/// and m_Done stops repeats.
		/// </summary>
		private void _checkICAO(ObjectID currentID, string prefix = "")
		{
			Object current = _Repository.TryGetObject(currentID)?.ObjectValue;
			if (current == null) return;
			if (m_Done.Contains(currentID)) return;
			m_Done.Add(currentID);
			string mypath = prefix;
			if (!string.IsNullOrEmpty(mypath)) mypath += @"\";
			mypath += current.Name;
			TORDAVAN.UserClient.ICAO.GridTable table = current as TORDAVAN.UserClient.ICAO.GridTable;
			if (table != null)
			{
				if (table.Functions.IsEmpty)
				{
					Log.Info(@"GridTable " + mypath + " missing functions ");
				}
				return;
			}
			// A Screen is recognised by its complex type name and read through the field named
			// "Values".
			if (current._ComplexType.Name.Equals("Screen"))
			{
				IValueProperty<ObjectID> vals = current["Values"] as IValueProperty<ObjectID>;
				if (vals != null)
				{
					if (vals.Value.IsNull())
					{
						Log.Info(@"Screen " + mypath + " missing values ");
					}
				}
				return;
			}
			Dictionary adict = current as Dictionary;
			if (adict == null) return;
			foreach (ObjectID item in adict.Objects)
			{
				_checkICAO(item, mypath);
			}
		}

		private bool _m_ImportATF(BatchOptions options)
		{
			if (!string.IsNullOrEmpty(options.FilePath))
			{
				string passUp;
				// The path is used as given when it exists. Otherwise _m_Filepath resolves it, and
				// the result must exist as a file.
				if (File.Exists(options.FilePath))
				{
					passUp = options.FilePath;
				}
				else
				{
					passUp = _m_Filepath(options.FilePath);
				}
				if (File.Exists(passUp))
				{
					Dictionary target = _TargetObject(m_MainRoot, options.Target) as Dictionary;
					if (target != null)
					{
						// The ATF file is imported into the target dictionary's repository with
						// the target's ACL, and the returned store is appended to the target.
						var currContext = new TORDAVAN.UserClient.ImportPrograms.ImportATFContext(passUp, null);
						var measstoreID = currContext.ImportATF(target._Repository, target.ACL);
						var retProp = _Repository.TryGetObject(measstoreID);
						if (retProp != null)
						{
							// Returns true only when the imported store resolves and is appended.
							target.Objects.Append(retProp.ObjectValue);
							return true;
						}
						else
						{
							Log.ErrorFormat("Measurement data not imported : {0}", options.Target);
						}
					}
					else
					{
						Log.ErrorFormat("Import target not found : {0}", options.Target);
					}
				}
				else
				{
					Log.ErrorFormat("Import file not found : {0}, current={1}", passUp, Environment.CurrentDirectory);
				}
			}
			return false;
		}

		protected bool _m_Group2Report(BatchOptions options)
		{
			// Dumps the options before anything else runs.
			options.Dump();
			if (options.Extra == null) return false;
			Object startObj = null;
			// The page bodies are converted from Extra[1] when given, otherwise from the main
			// root.
			if (1 < options.Extra.Count)
			{
				startObj = m_MainRoot._Find(options.Extra[1], m_delimiter);
			}
			else
			{
				startObj = m_MainRoot;
			}
			m_MainUser = null;
			Dictionary userRoot = m_MainRoot;
			// A Target sets the main user only if it resolves to a User. The layout part below
			// needs that user.
			if (0 < options.Target.Length)
			{
				userRoot = _TargetObject(m_MainRoot, options.Target) as Dictionary;
				m_MainUser = userRoot as User;
			}
			string prefix = "";
			if (startObj != null)
			{
				// The walk converts each page body that is a plain Group into a Report.
				_m_Group2Report(prefix, ObjectID.Null, true, startObj.ObjectID, null, "-/-");
			}
			// A progress marker: each step reached raises it, and 8 means the footer was
			// rewritten. 0 means no main user or no Layouts dictionary. 1 means a Page layout
			// already exists, so the final log also appears when nothing needed doing.
			int failed = 0;
			if (m_MainUser != null)
			{
				Dictionary layoutDict = m_MainUser.GetConfiguration<Dictionary>("Reports", "Layouts");
				if (layoutDict != null)
				{
					failed = 1;
					KeyValue kvPage = layoutDict._Find<KeyValue>("Layouts[Page]");
					if (kvPage == null)
					{
						failed = 2;
						// copy measurement to page
						KeyValue kvMeas = layoutDict._Find<KeyValue>("Layouts[Measurement]");
						// The Page layout is made by copying the Measurement layout KeyValue, then
						// renaming it and keying it to the Page class.
						if (kvMeas != null)
						{
							failed = 3;
							ObjectID kvPageID = kvMeas._Repository.Copy(kvMeas.ObjectID);
							kvPage = _Repository.TryGet<KeyValue>(kvPageID);
							if (kvPage != null)
							{
								failed = 4;
								layoutDict.Objects.Append(kvPage);
								kvPage.Name = "Layouts[Page]";
								kvPage.Key = Page._ClassID;

								// The copied KeyValue's Value is the layout dictionary, renamed to
								// LayoutDict[Page].
								Dictionary dictOfPage = _Repository.TryGet<Dictionary>(kvPage.Value);
								if (dictOfPage != null)
								{
									failed = 5;
									dictOfPage.Name = "LayoutDict[Page]";
									Log.InfoFormat(".. new page copied and into layoutDict inserted");
									// remove Report grid
									Page gridPage = dictOfPage._Find<Page>("LayoutMeasurementGrid");
									// _Find only confirms the grid page exists. The loop then
									// removes the first entry named LayoutMeasurementGrid.
									if (gridPage != null)
									{
										failed = 6;
										int idx = 0;
										foreach (ObjectID item in dictOfPage.Objects)
										{
											Page itemPage = _Repository.tryGet<Page>(item);
											if (itemPage != null && itemPage.Name.Equals("LayoutMeasurementGrid"))
											{
												dictOfPage.Objects.Remove(idx);
												Log.InfoFormat(".. obsolete page LayoutMeasurementGrid removed");
												break;
											}
											idx++;
										}
									}
									// adjust main page
									// standard Measurement page umbenennen, 
									//             body ungültig setzen, 
									//             footer bearbeiten, ggf die expressions.
									Page mainPage = dictOfPage._Find<Page>("LayoutMeasurementStd");
									// The standard measurement page becomes LayoutPage with no
									// Body. Its view group stays in place.
									if (mainPage != null)
									{
										failed = 7;
										mainPage.Name = "LayoutPage";
										mainPage.Body = ObjectID.Null;
										VELNENEX.Reports.Group footer = _Repository.TryGet<VELNENEX.Reports.Group>(mainPage.Footer);
										if (footer != null)
										{
											failed = 8;
											Log.InfoFormat(".. layout page top object renamed, expression with reference to MeasurementStd renamed to page");
											// Every occurrence of MeasurementStd in the footer's
											// Bottom expression becomes Page.
											footer.Bottom.Expression = footer.Bottom.Expression.Replace("MeasurementStd", "Page");
										}
										// vorhandene Viewgruppe nicht löschen, nur Body etc. ungültig setzen
									}
								}
							}
						}
					}
				}
			}
			else
			{
				Log.WarnFormat("Main user not defined, no page object for user created");
			}
			if (failed < 8)
			{
				Log.InfoFormat("!! problems creating new Page object, index={0}", failed);
			}

			Log.InfoFormat("Fertig done={0}", m_Done.Count);
			return true;
		}

		/// <summary>
		/// Walks from a start object and converts page bodies. A Page is never descended, because
		/// the property walk is in the else branch of the page test.
		/// </summary>
		private void _m_Group2Report(string prefix, ObjectID myParent, bool parentIsDict, ObjectID objectId, IPropertyBase parentProperty, string parentFieldName)
		{
			if (objectId.IsNull()) return;
			if (m_Done.Contains(objectId)) return;
			Object current = _Repository.TryGet<Object>(objectId);
			if (current != null && !(current is ObjectType))
			{
				m_ObjectCount++;
				string subprefix = prefix;
				if (!string.IsNullOrEmpty(subprefix)) subprefix += @"\";
				subprefix += current.Name;

				#region group using report Group member
				Page page = current as Page;
				if (page != null)
				{
					// Only a Body that is a Group but not already a Report is converted.
					VELNENEX.Reports.Group body1 = _Repository.TryGet<VELNENEX.Reports.Group>(page.Body);
					if (body1 != null)
					{
						VELNENEX.Reports.Report body2 = body1 as VELNENEX.Reports.Report;
						if (body2 == null)
						{
							Log.InfoFormat("Page {0} Body:{1}[{2}] ", subprefix
								, body1._ComplexType.Name, body1.Name);
							// A new Report is created in the page's repository. It takes the old
							// body's ACL, name, layout expressions, colours, font, Excel cell and
							// field ID.
							body2 = page._Repository.Create<VELNENEX.Reports.Report>();
							body2.ACL = body1.ACL;
							body2.Name = body1.Name;
							body2.Visible.Expression = body1.Visible.Expression;
							body2.Left.Expression = body1.Left.Expression;
							body2.Width.Expression = body1.Width.Expression;
							body2.Right.Expression = body1.Right.Expression;
							body2.Top.Expression = body1.Top.Expression;
							body2.Height.Expression = body1.Height.Expression;
							body2.Bottom.Expression = body1.Bottom.Expression;
							// The context menu is copied, not shared, and only when the old body
							// has one.
							if (body1.ContextMenuStrip.IsValid())
							{
								body2.ContextMenuStrip = page._Repository.Copy(body1.ContextMenuStrip, page.ACL, false, ObjectID.Null);
							}
							body2.FrameLineWidth.Expression = body1.FrameLineWidth.Expression;
							body2.FrameLineColor = body1.FrameLineColor;
							body2.BackgroundColor = body1.BackgroundColor;
							body2.ForegroundColor = body1.ForegroundColor;
							body2.Font = body1.Font;
							body2.FontSize.Expression = body1.FontSize.Expression;
							body2.ExcelColumn = body1.ExcelColumn;
							body2.ExcelRow = body1.ExcelRow;
							body2.CellFormat = body1.CellFormat;
							body2.FieldID = body1.FieldID;
							// A page whose name contains "colorpoint", compared without regard to
							// case, gets Summary set.
							if (page.Name.ToLower().Contains(@"colorpoint"))
							{
								// neuer Schalter für ColorPoint
								body2.Summary = true;
							}
							Log.InfoFormat(" Report ID={0} {1}[{2}]", body2.ObjectID, body2._ComplexType.Name, body2.Name);
							// Headers kopieren (ohne Codes und FontHandles)
							foreach (ObjectID elemID in body1.Elements)
							{
								// Each element is copied with the page's ACL and appended with its
								// own class. A copy that does not resolve is dropped.
								ObjectID newID = page._Repository.Copy(elemID, page.ACL, false, ObjectID.Null);
								Object elem = _Repository.TryGet<Object>(newID);
								if (elem != null)
								{
									body2.Elements.Append(elem.Class, newID);
									Log.InfoFormat("   Element ID={0} {1}[{2}]", elem.ObjectID, elem._ComplexType.Name, elem.Name);
								}
							}

							// referenz im gruppierten Objekt umstellen
							page.Body = body2.ObjectID;
							// The page now points to the new Report. The old Group object is no
							// longer referenced by this page, and the page is not marked done.
							return;
						}
					}
				}
				#endregion

				#region Properties
				else if (parentIsDict || !(current is VELNENEX.Core.Dictionary))
				{
					m_Done.Add(current.ObjectID);
					// Children of a Dictionary or a KeyValue count as dictionary members, so a
					// dictionary reached through a KeyValue is descended here, unlike in the
					// analyze walk.
					bool newParentIsDict = false;
					if (current is VELNENEX.Core.Dictionary) newParentIsDict = true;
					if (current is KeyValue) newParentIsDict = true;
					foreach (IValueProperty<ComplexField> item in current._ComplexType)
					{
						if (!item.Value._IsHeaderField)
						{
							ComplexField complexField = item.Value;
							// member is container?
							IContainerProperty<ObjectID> container = current._Property[complexField._FieldID]
								as IContainerProperty<ObjectID>;
							if (container != null)
							{
								foreach (ObjectID contItem in container)
								{
									_m_Group2Report(subprefix, current.ObjectID, newParentIsDict, contItem, container, complexField.Name);
								}
								continue;
							}

							// member is property
							IValueProperty<ObjectID> customMember = current._Property[complexField._FieldID] as IValueProperty<ObjectID>;
							if (customMember != null)
							{
								_m_Group2Report(subprefix, current.ObjectID, newParentIsDict, customMember.Value, customMember, complexField.Name);
							}
						}
					}
				}
				#endregion
			}
		}




		private bool _m_Missing(BatchOptions options)
		{
			m_MainUser = null;
			Dictionary userRoot = m_MainRoot;
			// A Target narrows the start and sets the main user when it is a User. Without one,
			// the walk starts at the main root.
			if (0 < options.Target.Length)
			{
				userRoot = _TargetObject(m_MainRoot, options.Target) as Dictionary;
				m_MainUser = userRoot as User;
			}
			if (userRoot != null)
			{
				Log.InfoFormat("Search missing objects starting from {0} ...", userRoot.FullPath());
				m_MissingObjects = new HashSet<ObjectID>();
				// Traverse -> nicht besuchte und deren IDs
				var context = new TraverseContext(_Repository);
				context.TryGet = true;
				m_ObjectParents = new Dictionary<ObjectID, HashSet<ObjectID>>();
				// Phase one walks each user dictionary and records every referrer of every object
				// in m_ObjectParents.
				List<ObjectID> userDicts = _GetUserDicts(_Repository, userRoot.ObjectID, MainUserAliasName);
				foreach (ObjectID item in userDicts)
				{
					Dictionary userDict = _Repository.tryGet<Dictionary>(item);
					if (userDict != null)
					{
						Log.InfoFormat(">>> Traverse {0} >>>>>>>>>>>>>>>>>>>>>>", userDict.Name);
						// m_Visited is not cleared here, so the count shows only objects first
						// visited under this user.
						int beforeUser = this.m_Visited.Count;
						_m_StepDownObjects("", ObjectID.Null, item);
						Log.InfoFormat("... {0} : {1}", userDict.Name, (m_Visited.Count - beforeUser));
					}
				}
				Log.InfoFormat(">>>>>  Visited objects: {0}", m_Visited.Count);

				Log.InfoFormat(">>>>>>>>>>>>>>>>>>>>>>>> Check parents >>>>>>>>>>>>>>>>>>>>>>");
				// Phase two treats an object as misplaced when its stored Parent is not among its
				// referrers and its parent chain does not reach the main root. Each such object's
				// referrers are redirected according to its type.
				foreach (KeyValuePair<ObjectID, HashSet<ObjectID>> item in m_ObjectParents)
				{
					IObjectProperty child = _Repository.TryGetObject(item.Key);
					// _CheckParent also adds to m_Done each object it proves to lie under the
					// root.
					if (child != null && item.Value != null
						&& !item.Value.Contains(child.ObjectValue.Parent)
						&& (!_CheckParent(item.Key, m_MainRoot.ObjectID)))
					{
						Log.InfoFormat("{0}:{1}[{2}] P={3} : {4}", item.Key.ToString(), child.ObjectValue._ComplexType.Name,
							child.ObjectValue.Name, item.Value.Count, child.ObjectValue.FullPath());
						int idx = 0;
						foreach (ObjectID refID in item.Value)
						{
							idx++;
							IObjectProperty refer = _Repository.TryGetObject(refID);
							if (refer != null)
							{
								// m_ColorAreasDict is assigned only in _m_Analyze, so a named
								// colour area is replaced here only after an analyze run in the
								// same instance.
								if (child.ObjectValue is TORDAVAN.UserClient.Data.ColorArea)
								{
									if (child.ObjectValue.Name.ToLower().Equals("<none>"))
									{
										_ReplaceObject(@"ColorArea", refer.ObjectValue, child.ObjectValue.ObjectID, ObjectID.Null);
									}
									else if (m_ColorAreasDict != null)
									{
										TORDAVAN.UserClient.Data.ColorArea colorArea = m_ColorAreasDict._Locate(child.ObjectValue.Name, m_delimiter, false) as TORDAVAN.UserClient.Data.ColorArea;
										if (colorArea != null)
										{
											_ReplaceObject(@"ColorArea", refer.ObjectValue, child.ObjectValue.ObjectID, colorArea.ObjectID);
										}
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Data.EtalonBulb)
								{
									// EtalonBulb aus CC löschen
									if (refer.ObjectValue is TORDAVAN.UserClient.Commands.SetPower)
									{
										_ReplaceObject(@"EtalonBulb", refer.ObjectValue, child.ObjectValue.ObjectID, ObjectID.Null);
									}
									// EtalonBulb in Measurement kopieren und ErsatzID verwenden
									else if (refer.ObjectValue is TORDAVAN.UserClient.Commands.Measurement)
									{
										// As in analyze, the etalon bulb is copied with the
										// referrer's ACL and the link moves to the copy, but
										// working points are not remapped here.
										ObjectID standardBulbID = refer.ObjectValue._Repository.Copy(child.ObjectValue.ObjectID, refer.ObjectValue.ACL, false, ObjectID.Null);
										_ReplaceObject(@"EtalonBulb", refer.ObjectValue, child.ObjectValue.ObjectID, standardBulbID);
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Data.WorkingPoint)
								{
									if (refer.ObjectValue is TORDAVAN.UserClient.Commands.SetPower)
									{
										_ReplaceObject(@"WorkinPoint", refer.ObjectValue, child.ObjectValue.ObjectID, ObjectID.Null);
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Commands.Measurement)
								{
									// A Clipboard holding the measurement is cleared entirely, and
									// a CombinerInput link to it is cleared. Other referrers are
									// left alone.
									if (refer.ObjectValue is Clipboard)
									{
										Clipboard clipboard = refer.ObjectValue as Clipboard;
										if (clipboard != null)
										{
											clipboard._DoClear();
										}
									}
									else if (refer.ObjectValue is TORDAVAN.UserClient.MeasurementCombination.Input.CombinerInput)
									{
										_ReplaceObject(@"Measurement", refer.ObjectValue, child.ObjectValue.ObjectID, ObjectID.Null);
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Logicals.PhotometerDevice)
								{
									// Devices are looked up by name under
									// ObmeLix\System\Hardware, and links are redirected only when
									// one is found.
									TORDAVAN.UserClient.Logicals.PhotometerDevice actual = m_MainRoot._Locate(@"ObmeLix\System\Hardware\" + child.ObjectValue.Name, m_delimiter, false)
									 as TORDAVAN.UserClient.Logicals.PhotometerDevice;
									// Each of the three device kinds is found by exact name under
									// ObmeLix\System\Hardware and must have the same type.
									if (actual != null)
									{
										_ReplaceObject(@"Photometer", refer.ObjectValue, child.ObjectValue.ObjectID, actual.ObjectID);
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Logicals.PowerConnection)
								{
									TORDAVAN.UserClient.Logicals.PowerConnection actual = m_MainRoot._Locate(@"ObmeLix\System\Hardware\" + child.ObjectValue.Name, m_delimiter, false)
									 as TORDAVAN.UserClient.Logicals.PowerConnection;
									if (actual != null)
									{
										_ReplaceObject(@"PowerConnection", refer.ObjectValue, child.ObjectValue.ObjectID, actual.ObjectID);
									}
								}
								else if (child.ObjectValue is TORDAVAN.UserClient.Logicals.RetrometerDevice)
								{
									TORDAVAN.UserClient.Logicals.RetrometerDevice actual = m_MainRoot._Locate(@"ObmeLix\System\Hardware\" + child.ObjectValue.Name, m_delimiter, false)
									 as TORDAVAN.UserClient.Logicals.RetrometerDevice;
									if (actual != null)
									{
										_ReplaceObject(@"Retrometer", refer.ObjectValue, child.ObjectValue.ObjectID, actual.ObjectID);
									}
								}
								else
								{
									// Referrers of any other type are only logged, with their
									// position in the referrer set.
									Log.InfoFormat("   ... {0}.: {1}[{2}]", idx, refer.ObjectValue._ComplexType.Name, refer.ObjectValue.FullPath());
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Records referrers and walks down. The referrer is recorded before the visited check, so
		/// each link to an object is collected even after the object was walked once.
		/// </summary>
		private void _m_StepDownObjects(string prefix, ObjectID parentID, ObjectID currentID)
		{
			if (currentID.IsNull()) return;
			Object current = _Repository.TryGet<Object>(currentID);
			// Unresolved IDs and class definitions are neither recorded nor walked.
			if (current == null || current is ObjectType) return;

			// is uservisited, is usermember?
			bool parentIsDict = false;
			// Users are never recorded as referenced objects. A parent that does not resolve
			// leaves parentIsDict false.
			if (parentID.IsValid())
			{
				Object prnt = _Repository.TryGet<Object>(parentID);
				if (prnt != null)
				{
					parentIsDict = (prnt is Dictionary);
					if (!(current is User))
					{
						// ObjectParents vormerken
						HashSet<ObjectID> parentsSet = null;
						if (m_ObjectParents.TryGetValue(currentID, out parentsSet))
						{
							parentsSet.Add(parentID);
						}
						else
						{
							parentsSet = new HashSet<ObjectID>();
							parentsSet.Add(parentID);
							m_ObjectParents.Add(currentID, parentsSet);
						}
					}
				}
			}
			else if (current.ObjectID.Equals(current.Parent) || parentID.IsNull())
			{
				// With no parent, the object counts as a dictionary member, so the top of each
				// user dictionary is walked.
				parentIsDict = true;
			}
			if (m_Visited.Contains(currentID))
			{
				return;
			}
			string mypath = prefix;
			if (!string.IsNullOrEmpty(mypath)) mypath += @"\";
			mypath += current.Name;
			// A dictionary reached through a non-dictionary link is neither marked visited nor
			// descended, but its referrer has already been recorded above.
			if (parentIsDict || !(current is Dictionary))
			{
				m_Visited.Add(current.ObjectID);
				if (current is User)
				{
					Log.InfoFormat("--- User {0} ---", current.FullPath());
				}
				foreach (IValueProperty<ComplexField> item in current._ComplexType)
				{
					if (!item.Value._IsHeaderField)
					{
						ComplexField complexField = item.Value;
						// member is container?
						IContainerProperty<ObjectID> container = current._Property[complexField._FieldID]
							as IContainerProperty<ObjectID>;
						if (container != null)
						{
							foreach (ObjectID contItem in container)
							{
								_m_StepDownObjects(mypath, current.ObjectID, contItem);
							}
							continue;
						}

						// member is property
						IValueProperty<ObjectID> customMember = current._Property[complexField._FieldID] as IValueProperty<ObjectID>;
						if (customMember != null)
						{
							_m_StepDownObjects(mypath, current.ObjectID, customMember.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Climbs stored Parent links and returns true once rootID or the main root is reached. It
		/// returns false on a Null or unresolved child, or when _CheckMyParent fails.
		/// </summary>
		private bool _CheckParent(ObjectID childID, ObjectID rootID)
		{
			if (childID.IsNull()) return false;
			IObjectProperty child = _Repository.TryGetObject(childID);
			if (child == null) return false;
			if (child.ObjectValue._CheckMyParent()) // child.Parent valid and has class
			{
				IObjectProperty parent = _Repository.TryGetObject(child.ObjectValue.Parent);
				// An object whose parent is the root returns true without being added to m_Done.
				// For C under P under root, P returns true and only C is added.
				if (parent.ObjectValue.ObjectID.Equals(rootID) || parent.ObjectValue.ObjectID.Equals(m_MainRoot.ObjectID)) return true;
				bool ok = _CheckParent(parent.ObjectValue.ObjectID, rootID);
				if (ok) m_Done.Add(childID);
				return ok;
			}
			return false;
		}

		/// <summary>
		/// Replaces oldID with newID in every non-header ObjectID field of current and returns
		/// whether anything matched.
		/// </summary>
		private bool _ReplaceObject(string text, Object current, ObjectID oldID, ObjectID newID)
		{
			bool done = false;
			foreach (IValueProperty<ComplexField> item in current._ComplexType)
			{
				if (!item.Value._IsHeaderField)
				{
					ComplexField complexField = item.Value;
					IPropertyBase property = current._Property[complexField._FieldID];
					// member is container?
					IContainerProperty<ObjectID> parentContainer = property as IContainerProperty<ObjectID>;
					// In a container, the first entry equal to oldID is removed. Once this or an
					// earlier field has matched, a resolvable valid newID is appended at the
					// container's end.
					if (parentContainer != null)
					{
						int idx = 0;
						foreach (ObjectID contItem in parentContainer)
						{
							if (contItem.Equals(oldID))
							{
								parentContainer.Remove(idx);
								done = true;
								break;
							}
							idx++;
						}
						if (done && newID.IsValid())
						{
							IObjectProperty newObj = _Repository.TryGetObject(newID);
							if (newObj != null)
							{
								parentContainer.Append(newObj.ObjectValue);
							}
						}
						continue;
					}

					// member is property
					IValueProperty<ObjectID> customMember = property as IValueProperty<ObjectID>;
					// Single fields equal to oldID are set to newID, so a Null newID clears them.
					if (customMember != null)
					{
						if (customMember.Value.Equals(oldID))
						{
							customMember.Value = newID;
							done = true;
						}
					}
				}
			}
			// Logs one line when any field changed.
			if (done)
			{
				Log.InfoFormat(@" ... {0} replaced in {1}[{2}] : {3} -> {4}", text, current._ComplexType.Name, current.Name, oldID, newID);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Dispatches on the options. SubCommand "userbulbs" moves bulbs, and ObjectName is
		/// required for the rest. A Dictionary with a negative Index moves objects between
		/// dictionaries, a Dictionary with Index 0 or more reorders, and a ClassPath reorders a
		/// class member.
		/// </summary>
		private bool _m_Move(BatchOptions options)
		{
			if (!string.IsNullOrEmpty(options.SubCommand) && options.SubCommand.ToLower().Equals("userbulbs"))
			{
				return _MoveUserBulbs(options);
			}
			if (string.IsNullOrEmpty(options.ObjectName))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(options.Dictionary))
			{
				if (options.Index < 0)
				{
					return _MoveObjects(options);
				}
				return _MoveInsideContainer(options);
			}
			if (!string.IsNullOrEmpty(options.ClassPath))
			{
				return _MoveClassParameter(options);
			}
			return options.Ignore;
		}

		private bool _MoveInsideContainer(BatchOptions options)
		{
			// Without a Target, the destination position is taken directly from options.Index.
			int index = options.Index;
			Dictionary batchDict = m_MainRoot._Locate(options.Dictionary, m_delimiter) as Dictionary;
			if (batchDict != null)
			{
				if (!string.IsNullOrEmpty(options.Target))
				{
					// Target names the entry to move in front of. If no entry has that name, index
					// ends at the count of entries and the entry goes to the end.
					index = 0;
					foreach (ObjectID item in batchDict.Objects)
					{
						IObjectProperty test0 = _Repository.TryGetObject(item);
						if (test0 != null)
						{
							if (test0.ObjectValue.Name.Equals(options.Target))
							{
								break;
							}
						}
						index++;
					}
				}

				// For entries A, B, C and D with Target C, index is 2. Moving A, which sits at 0,
				// lowers it to 1.
				Object moveObj = batchDict._Find(new string[] { options.ObjectName });
				if (moveObj != null)
				{
					int idx = 0;
					foreach (ObjectID item in batchDict.Objects)
					{
						if (moveObj.ObjectID.Equals(item))
						{
							// Only the first entry holding the object is moved. The target's index was
							// taken with the entry still in the list, so one less when the entry lies in front of it.
							if (!string.IsNullOrEmpty(options.Target) && idx < index) index--;
							batchDict.Objects.Move(idx, index);
							Log.InfoFormat("Object {0} moved to position {1} in dict {2}", moveObj.Name, index, batchDict.FullPath());
							return true;
						}
						idx++;
					}
				}
				else
				{
					Log.InfoFormat("Object {0} not found in {1}, nothing to move", options.ObjectName, batchDict.FullPath());
				}
			}
			else
			{
				Log.ErrorFormat("Unknown dictionary : {0}", options.Dictionary);
			}
			// An unknown dictionary, a missing object or an object whose ID is not in the list
			// gives options.Ignore.
			return options.Ignore;
		}

		private bool _MoveObjects(BatchOptions options)
		{
			Dictionary sourceDict = m_MainRoot._Locate(options.Dictionary, m_delimiter) as Dictionary;
			if (sourceDict == null)
			{
				return false;
			}
			Dictionary targetDict = m_MainRoot._Locate(options.Target, m_delimiter) as Dictionary;
			if (targetDict == null)
			{
				return false;
			}
			// The class filter is used only when ClassPath resolves to an ObjectType. Otherwise
			// every class passes.
			ObjectType paraClass = m_MainRoot._Locate(options.ClassPath, m_delimiter) as ObjectType;
			string name = null;
			if (!string.IsNullOrEmpty(options.ObjectName))
			{
				// Spaces and double quotes are trimmed from both ends of the name patterns.
				name = options.ObjectName.Trim('\u0020', '"');
			}
			string names = null;
			if (!string.IsNullOrEmpty(options.ExceptNames))
			{
				names = options.ExceptNames.Trim('\u0020', '"');
			}
			bool done = false;
			// Each move restarts the scan from the start, because Remove shifts indices. The loop
			// ends after a pass that moves nothing.
			while (!done)
			{
				done = true;
				int idx = -1;
				foreach (ObjectID item in sourceDict.Objects)
				{
					idx++;
					Object obj = _Repository.TryGetObject(item)?.ObjectValue;
					if (obj == null) continue;

					if (paraClass != null)
					{
						if (!obj._ComplexType.IsSubclassOf(paraClass.ObjectID)) continue;
					}

					// An object matching ExceptNames is skipped even if it also matches
					// ObjectName.
					if (!string.IsNullOrEmpty(names))
					{
						if (StringTool.StrMatchWild(obj.Name, names, options.Sensitive)) continue;
					}

					if (!string.IsNullOrEmpty(name))
					{
						if (!StringTool.StrMatchWild(obj.Name, name, options.Sensitive)) continue;
					}

					// A parent link to the source dictionary is cleared before the object is
					// appended to the target.
					if (obj.Parent.Equals(sourceDict.ObjectID))
					{
						obj.Parent = ObjectID.Null;
					}

					targetDict.Objects.Append(obj);
					sourceDict.Objects.Remove(idx);
					m_DoneCount++;
					done = false;
					break;
				}
			}
			// m_DoneCount is not reset here, so the logged total includes any earlier count.
			Log.Info(string.Format("{0} Objects moved from {1} to {2}"
				, m_DoneCount, sourceDict.FullPath(), targetDict.FullPath()));
			return true;
		}

		private bool _MoveClassParameter(BatchOptions options)
		{
			if (string.IsNullOrEmpty(options.FieldName))
			{
				return false;
			}
			ObjectType paraClass = m_MainRoot._Locate(options.ClassPath, m_delimiter) as ObjectType;
			if (paraClass != null)
			{
				// The target index is found as in _MoveInsideContainer, by the Target name, but
				// without lowering it when the moved entry lies in front.
				int target_index = options.Index;
				ComplexField cmplxField = null;
				// FieldName is looked up in the class's field table. Four container kinds are
				// tried in turn: ObjectID, FunctionBase, ComplexField and ComplexOverride.
				if (paraClass._ComplexType._FieldNameTable.TryGetValue(options.FieldName, out cmplxField))
				{
					// member is container?
					IContainerProperty<ObjectID> destOBJTContainer = paraClass._Property[cmplxField._FieldID]
								as IContainerProperty<ObjectID>;
					// ObjectID entries are matched by the name of the object they resolve to.
					// Entries that do not resolve still count toward the index.
					if (destOBJTContainer != null)
					{
						if (!string.IsNullOrEmpty(options.Target))
						{
							target_index = 0;
							foreach (ObjectID item in destOBJTContainer)
							{
								IObjectProperty test0 = _Repository.TryGetObject(item);
								if (test0 != null)
								{
									if (test0.ObjectValue.Name.Equals(options.Target))
									{
										break;
									}
								}
								target_index++;
							}
						}
						int idx = 0;
						foreach (ObjectID item in destOBJTContainer)
						{
							IObjectProperty test0 = _Repository.TryGetObject(item);
							if (test0 != null)
							{
								if (test0.ObjectValue.Name.Equals(options.ObjectName))
								{
									destOBJTContainer.Move(idx, target_index);
									return true;
								}
							}
							idx++;
						}
					}
					else
					{
						IContainerValueProperty<FunctionBase> functionsContainer = paraClass._Property[cmplxField._FieldID]
								  as IContainerValueProperty<FunctionBase>;
						if (functionsContainer != null)
						{
							if (!string.IsNullOrEmpty(options.Target))
							{
								target_index = 0;
								foreach (FunctionBase item in functionsContainer)
								{
									if (item.Name.Equals(options.Target))
									{
										break;
									}
									target_index++;
								}
							}
							int idy = 0;
							foreach (FunctionBase item in functionsContainer)
							{
								if (item.Name.Equals(options.ObjectName))
								{
									functionsContainer.Move(idy, target_index);
									return true;
								}
								idy++;
							}
						}
						else
						{
							IContainerValueProperty<ComplexField> memberContainer = paraClass._Property[cmplxField._FieldID]
												 as IContainerValueProperty<ComplexField>;
							if (memberContainer != null)
							{
								if (!string.IsNullOrEmpty(options.Target))
								{
									target_index = 0;
									foreach (ComplexField item in memberContainer)
									{
										if (item.Name.Equals(options.Target))
										{
											break;
										}
										target_index++;
									}
								}
								int idm = 0;
								foreach (ComplexField item in memberContainer)
								{
									if (item.Name.Equals(options.ObjectName))
									{
										memberContainer.Move(idm, target_index);
										return true;
									}
									idm++;
								}
							}
							else
							{
								IContainerValueProperty<ComplexOverride> overrideContainer = paraClass._Property[cmplxField._FieldID]
														   as IContainerValueProperty<ComplexOverride>;
								if (overrideContainer != null)
								{
									if (!string.IsNullOrEmpty(options.Target))
									{
										target_index = 0;
										foreach (ComplexOverride item in overrideContainer)
										{
											ComplexField test;
											// Overrides are named through their base field. An
											// override whose base field is not in the table still
											// counts toward the index.
											if (paraClass._ComplexType._FieldIDTable.TryGetValue(item.BaseField, out test))
											{
												if (test.Name.Equals(options.Target))
												{
													break;
												}
											}
											target_index++;
										}
									}
									int ido = 0;
									foreach (ComplexOverride item in overrideContainer)
									{
										ComplexField test;
										if (paraClass._ComplexType._FieldIDTable.TryGetValue(item.BaseField, out test))
										{
											if (test.Name.Equals(options.ObjectName))
											{
												overrideContainer.Move(ido, target_index);
												return true;
											}
										}
										ido++;
									}
								}
							}
						}
					}
				}
			}
			// Reached when the class, the field or the named entry is not found.
			return options.Ignore;
		}

		private bool _MoveUserBulbs(BatchOptions options)
		{
			m_MainUser = null;
			if (!string.IsNullOrEmpty(options.MainUser))
			{
				m_MainUser = m_MainRoot._Find(options.MainUser, m_delimiter) as User;
				if (m_MainUser == null)
				{
					Log.Error("MainUser >" + options.MainUser + "< not found");
					return false;
				}
			}
			else
			{
				Log.Error("MainUser empty");
				return false;
			}
			m_DefaultUser = null;
			if (!string.IsNullOrEmpty(options.Default))
			{
				m_DefaultUser = m_MainRoot._Find(options.Default, m_delimiter) as User;
				if (m_DefaultUser == null)
				{
					Log.Error("DefaultUser >" + options.Default + "< not found");
					return false;
				}
			}
			else
			{
				Log.Error("DefaultUser empty");
				return false;
			}
			Dictionary bulbTargetDict = null;
			if (!string.IsNullOrEmpty(options.Target))
			{
				bulbTargetDict = m_MainUser._Find(options.Target, m_delimiter) as Dictionary;
				if (bulbTargetDict == null)
				{
					Log.Error("target dictionary >" + options.Target + "< not found");
					return false;
				}
			}
			else
			{
				Log.Error("target dictionary empty");
				return false;
			}
			Dictionary userDict = m_MainRoot._Find("User", m_delimiter) as Dictionary;
			if (userDict == null)
			{
				Log.ErrorFormat("User dictionary not fonud");
				return false;
			}
			m_Removed = 0;
			// Users are listed starting from the main user, with false as the last argument. Only
			// users in that list are processed.
			List<ObjectID> userDicts = _GetUserDicts(_Repository, m_MainUser.ObjectID, MainUserAliasName, false);
			if (userDicts == null || userDicts.Count <= 0)
			{
				Log.ErrorFormat("User dictionary is empty");
				return false;
			}
			List<ObjectID> suppressionList = new List<ObjectID>();
			// The User dictionary is walked from the end, skipping the default and main users.
			int cnt = userDict.Objects.Count;
			while (0 < cnt)
			{
				cnt--;
				ObjectID item = userDict.Objects[cnt];
				if (item.Equals(m_DefaultUser.ObjectID)) continue;
				if (item.Equals(m_MainUser.ObjectID)) continue;

				User aUser = userDict._Repository.TryGetObject(item)?.ObjectValue as User;
				if (aUser == null) continue;
				if (!userDicts.Contains(aUser.ObjectID)) continue;

				// search for subitem
				string path = options.From;
				// options.From is split on the delimiter and followed one dictionary per segment
				// inside each user.
				string[] names = path.Split(m_delimiter);
				int idx = 0;
				Dictionary dict = aUser;
				while (dict != null && idx < names.Length)
				{
					dict = dict._Locate(names[idx], false) as Dictionary;
					idx++;
				}
				// A missing path segment ends the whole job with false. Bulbs from users processed
				// before it have already moved.
				if (dict == null || idx < names.Length)
				{
					Log.Warn(string.Format("User {0} dict {1}:{2} of {3} not found", aUser.Name, idx, names[idx - 1], path));
					return false;
				}

				// Every StandardBulb in the source is appended to the target. A parent link to the
				// source is cleared first.
				foreach (ObjectID subDictID in dict.Objects)
				{
					TORDAVAN.UserClient.Data.StandardBulb item2 = _Repository.TryGetObject(subDictID)?.ObjectValue as TORDAVAN.UserClient.Data.StandardBulb;
					if (item2 != null)
					{
						if (item2.Parent.Equals(dict.ObjectID))
						{
							item2.Parent = ObjectID.Null;
						}
						bulbTargetDict.Objects.Append(item2);
						suppressionList.Add(item2.ObjectID);
						Log.Info(@"User " + aUser.Name + @" bulb " + item2.Name + @" moved");
					}
				}
				// The moved bulbs are then removed from the source from the end, so indices stay
				// valid.
				idx = dict.Objects.Count;
				while (0 < idx)
				{
					idx--;
					if (suppressionList.Contains(dict.Objects[idx]))
					{
						dict.Objects.Remove(idx);
					}
				}
			}
			return true;
		}

		private bool _m_Processing(BatchOptions options)
		{
			Log.InfoFormat(@"Batch: Command processing ...");
			// "User" must resolve to a Tool, whose Objects lists the users.
			Tool allUsers = m_MainRoot._Locate("User", m_delimiter) as Tool;
			if (allUsers == null) return false;
			foreach (ObjectID item in allUsers.Objects)
			{
				User user = _Repository.TryGet<User>(item);
				if (user != null)
				{
					Log.InfoFormat("   processing {0} >>>", user.Name);
					Dictionary configDict = user.GetConfiguration<Dictionary>("ObmeLix");
					if (configDict != null)
					{
						// An existing Processing dictionary means the user was already converted,
						// so repeated runs skip it.
						Dictionary processDict = configDict._Locate("Processing", false) as Dictionary;
						if (processDict == null)
						{
							processDict = user._Repository.create<Dictionary>(Dictionary._ClassID);
							processDict.Name = "Processing";
							processDict.ACL = configDict.ACL;
							configDict.Objects.Append(processDict);

							// ProcessStart becomes Pre and ProcessStop becomes Post inside
							// Processing. Each is appended to Processing before it is removed from
							// the configuration, and its parent is then set.
							Dictionary startDict = configDict._Locate("ProcessStart", false) as Dictionary;
							if (startDict != null)
							{
								startDict.Name = "Pre";
								processDict.Objects.Append(startDict);
								StaticTools.RemoveObjectIDFromContainer(configDict.Objects, startDict.ObjectID);
								startDict.Parent = processDict.ObjectID;
							}
							else
							{
								Log.InfoFormat("    ProcessStart fehlt !!");
							}
							Dictionary stopDict = configDict._Locate("ProcessStop", false) as Dictionary;
							if (stopDict != null)
							{
								stopDict.Name = "Post";
								processDict.Objects.Append(stopDict);
								StaticTools.RemoveObjectIDFromContainer(configDict.Objects, stopDict.ObjectID);
								stopDict.Parent = processDict.ObjectID;
							}
							else
							{
								Log.InfoFormat("    ProcessStop fehlt !!");
							}

							// Final and Enable are created only when both Pre and Post existed. A
							// user missing either keeps a partial Processing, which later runs
							// skip.
							if (startDict != null && stopDict != null)
							{
								Dictionary finalDict = user._Repository.create<Dictionary>(Dictionary._ClassID);
								finalDict.Name = "Final";
								finalDict.ACL = processDict.ACL;
								processDict.Objects.Append(finalDict);

								// move enterprise lights to Final-dict
								Object test = stopDict._Locate("Labor Lights ON", false);
								// "Labor Lights ON" is moved from Post to Final when present.
								if (test != null)
								{
									finalDict.Objects.Append(test);
									StaticTools.RemoveObjectIDFromContainer(stopDict.Objects, test.ObjectID);
									test.Parent = finalDict.ObjectID;
								}

								// create enable dictionary and insert measurement and custommeasure
								Dictionary enableDict = user._Repository.create<Dictionary>(Dictionary._ClassID);
								enableDict.Name = "Enable";
								enableDict.ACL = processDict.ACL;
								processDict.Objects.Append(enableDict);
								// The Enable entries are class IDs, appended with ObjectClassID as
								// their class.
								enableDict.Objects.Append(VELNENEX.Core.Standard.ObjectClassID, TORDAVAN.UserClient.Commands.Measurement._ClassID);
								enableDict.Objects.Append(VELNENEX.Core.Standard.ObjectClassID, TORDAVAN.UserClient.Commands.CustomMeasurement._ClassID);

								Log.InfoFormat("   processing changed {0}", user.Name);
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// RepairMeasurement : fixt Konstantenmessungen via Macro
		/// </summary>
		/// -batch="repairmeasurement"  -root="ObmeLix"
		protected bool _m_RepairMeasurement(BatchOptions options)
		{
			// Root is required and is searched from the main root.
			if (0 < options.Root.Length)
			{
				IRepository sourceRepository = _Repository.BaseRepository;
				Object root = m_MainRoot._Find(options.Root, m_delimiter);
				if (root != null)
				{
					// create Action
					Object obj = _Repository.TempRepository.createLocal(TORDAVAN.UserClient.Actions.RepairMeasurements._ClassID, ObjectID.New()).ObjectValue;
					// A RepairMeasurements action is created locally in the temporary repository
					// with a new ID, pointed at Root and activated.
					TORDAVAN.UserClient.Actions.RepairMeasurements repairMeasurements = obj as TORDAVAN.UserClient.Actions.RepairMeasurements;
					if (repairMeasurements != null)
					{
						repairMeasurements.Root = root.ObjectID;
						repairMeasurements._Activate(null);
						return true;
					}
					Log.ErrorFormat("Unknown action : RepairMeasurement");
				}
				else
				{
					Log.ErrorFormat("Unknown root : {0}", options.Root);
				}
			}
			return false;
		}

		private bool _m_ReplaceCommandMirror(BatchOptions options)
		{
			// ExceptNames is split on semicolons and commas. Users whose names match any pattern
			// are skipped, compared without regard to case.
			string[] names = options.ExceptNames.Split(new char[] { ';', ',' });
			if (names.Length > 0 && !string.IsNullOrEmpty(names[0]))
			{
				Log.InfoFormat(@"replace command mirror except >>>");
				foreach (var item in names)
				{
					if (!string.IsNullOrEmpty(item))
					{
						Log.InfoFormat(@"  {0}", item);
					}
				}
				Log.InfoFormat(@" <<< except");
			}
			m_MainUser = null;
			if (!string.IsNullOrEmpty(options.MainUser))
			{
				m_MainUser = m_MainRoot._Find(options.MainUser, m_delimiter) as User;
				if (m_MainUser == null)
				{
					Log.Error("MainUser >" + options.MainUser + "< not found");
					return false;
				}
			}
			else
			{
				Log.Error("MainUser empty");
				return false;
			}
			Dictionary userDict = m_MainRoot._Find("User", m_delimiter) as Dictionary;
			if (userDict == null)
			{
				Log.ErrorFormat("User dictionary not fonud");
				return false;
			}
			m_Removed = 0;
			List<ObjectID> userDicts = _GetUserDicts(_Repository, m_MainUser.ObjectID, MainUserAliasName, false);
			if (userDicts == null || userDicts.Count <= 0)
			{
				Log.ErrorFormat("User dictionary is empty");
				return false;
			}
			// The two mirror objects are looked up before the users are processed, because the
			// conversion reads their IDs.
			Object test = m_MainRoot._Find(@"ObmeLix\System\Hardware\Mirror", m_delimiter);
			if (test != null) LogicalMirror1ID = test.ObjectID;
			test = m_MainRoot._Find(@"ObmeLix\System\Hardware\Mirror2", m_delimiter);
			if (test != null) LogicalMirror2ID = test.ObjectID;

			// Users are visited from the end of the User dictionary, skipping the main user and
			// any user not in the list.
			int cnt = userDict.Objects.Count;
			while (0 < cnt)
			{
				cnt--;
				ObjectID item = userDict.Objects[cnt];
				if (item.Equals(m_MainUser.ObjectID)) continue;

				// search User
				User aUser = userDict._Repository.TryGetObject(item)?.ObjectValue as User;
				if (aUser == null) continue;
				if (!userDicts.Contains(aUser.ObjectID)) continue;

				bool test1 = false;
				foreach (var item1 in names)
				{
					if (string.IsNullOrEmpty(item1)) continue;
					if (Tools.General.Strings.StringTool.StrMatchWild(aUser.Name, item1, false))
					{
						test1 = true;
						break;
					}
				}
				if (test1)
				{
					continue;
				}

				// search config-dict
				Dictionary configDict = aUser._Configuration;
				// A user without a Configuration ends the whole job with false. Users visited
				// before it are already converted.
				if (configDict == null)
				{
					Log.Error(@"replace command mirror " + aUser.Name + @" : dict Configuration not found !!!!");
					return false;
				}

				// if User link contains wrong MainUserID
				Link mainLink = aUser._Configuration._Search(MainUserAliasName) as Link;
				// A user whose main-user link points elsewhere is skipped. A user without such a
				// link is processed.
				if (mainLink != null)
				{
					if (!mainLink.Reference.Equals(m_MainUser.ObjectID))
					{
						continue;
					}
				}

				// search dict in config
				string[] users;
				users = options.Dictionary.Split(m_delimiter);
				int idx = 0;
				bool abort = false;
				// options.Dictionary is followed one segment at a time from the configuration. An
				// empty segment ends the job, while a missing dictionary skips only this user.
				for (; idx < users.Length; idx++)
				{
					string fromDict = users[idx];
					if (string.IsNullOrEmpty(fromDict))
					{
						Log.Error("replace command mirror empty path in " + options.Dictionary);
						return false;
					}
					Dictionary nextdict = configDict._Find(new string[] { fromDict }) as Dictionary;
					if (nextdict == null)
					{
						abort = true;
						break;
					}
					configDict = nextdict;
				}

				if (!abort)
				{
					_RepCmdMirror(aUser, configDict);
				}
			}
			return true;
		}

		/// <summary>
		/// Turns mirror system commands in the target dictionary into ToggleRelativeHardware
		/// commands. It then fills in the system text on any such command that lacks it.
		/// </summary>
		private void _RepCmdMirror(User currentUser, Dictionary targetDict)
		{
			if (currentUser == null || targetDict == null) return;

			// replace BrareliaSystem Command mirror
			int cnt;
			TORDAVAN.UserClient.Commands.ToggleRelativeHardware newCommand = null;
			bool test = false;
			// Rescans from the end after every conversion, because the Remove and Append below
			// change the positions. The new ToggleRelativeHardware is not a BrareliaSystemCommand,
			// so each pass finds one fewer "MIRROR" command, and the loop ends after a pass that
			// converts nothing.
			while (!test)
			{
				test = true;
				newCommand = null;
				cnt = targetDict.Objects.Count;
				while (0 < cnt)
				{
					cnt--;
					ObjectID childID = targetDict.Objects[cnt];
					TORDAVAN.UserClient.Commands.BrareliaSystemCommand brarelia = targetDict._Repository.TryGetObject(childID)?.ObjectValue as TORDAVAN.UserClient.Commands.BrareliaSystemCommand;
					if (brarelia != null)
					{
						if (brarelia.Text.ToUpper().StartsWith("MIRROR"))
						{
							// convert
							newCommand = targetDict._Repository.create<TORDAVAN.UserClient.Commands.ToggleRelativeHardware>(TORDAVAN.UserClient.Commands.ToggleRelativeHardware._ClassID);
							// If creation fails, newCommand stays null, so the outer loop ends
							// after this pass.
							if (newCommand == null)
							{
								Log.Warn("Could not create ActionCommand of type ToggleRelativeHardware");
								break;
							}
							newCommand.Name = brarelia.Name;
							newCommand.BrareliaSystemCommand = brarelia.Text;
							// Only the exact text "MIRROR2" selects Mirror2. Any other text
							// starting with MIRROR in any case, such as "mirror2" or "MIRROR3",
							// selects Mirror1.
							if (brarelia.Text.Equals("MIRROR2"))
							{
								newCommand.relativePosition = LogicalMirror2ID;
							}
							else
							{
								newCommand.relativePosition = LogicalMirror1ID;
							}

							Log.Info("User " + currentUser.Name + ": new " + newCommand._ComplexType.Name + @"[" + newCommand.Name + @"]");
							break;
						}
					}
				}
				// After the inner break, cnt still holds the index of the converted command, so
				// Remove(cnt) drops the old BrareliaSystemCommand. The replacement is appended at
				// the end, so the order of the dictionary changes.
				if (newCommand != null)
				{
					targetDict.Objects.Remove(cnt);
					targetDict.Objects.Append(newCommand);
					test = false;
				}
			}

			// reverse conversion
			cnt = targetDict.Objects.Count;
			// For commands without system text, the relative position decides it. Mirror2 is
			// tested second, so if both mirror IDs are Null, a Null position ends as "MIRROR2".
			while (0 < cnt)
			{
				cnt--;
				ObjectID childID = targetDict.Objects[cnt];
				newCommand = targetDict._Repository.TryGetObject(childID)?.ObjectValue as TORDAVAN.UserClient.Commands.ToggleRelativeHardware;
				if (newCommand != null)
				{
					if (string.IsNullOrEmpty(newCommand.BrareliaSystemCommand))
					{
						if (newCommand.relativePosition.Equals(LogicalMirror1ID))
						{
							newCommand.BrareliaSystemCommand = "MIRROR";
						}
						if (newCommand.relativePosition.Equals(LogicalMirror2ID))
						{
							newCommand.BrareliaSystemCommand = "MIRROR2";
						}
						Log.Info("User " + currentUser.Name + ": " + newCommand._ComplexType.Name + @"[" + newCommand.Name + @"]" + " complement : " + newCommand.BrareliaSystemCommand);
					}
				}
			}
		}

		/// <summary>
		/// only a batch runner for program methods
		/// </summary>
		/// -target=ObmeLix -mainuser=name -index=setcontrolreadonly
		/// <returns>false to prevent run on all objects</returns>
		protected bool _m_SetControlReadonly(BatchOptions options)
		{
			// Extra is read without a null check here. The start is Extra[1], then Target, then
			// the main root.
			Object startObj = null;
			if (1 < options.Extra.Count)
			{
				startObj = m_MainRoot._Find(options.Extra[1], m_delimiter);
			}
			else if (0 < options.Target.Length)
			{
				startObj = _TargetObject(m_MainRoot, options.Target) as Dictionary;
			}
			if (startObj == null) startObj = m_MainRoot;
			// fieldGuid is set before the walk because ProcessCurrent reads it for every object.
			fieldGuid = TORDAVAN.UserClient.Commands.EvaluationCommand._fieldID_Passed;
			string prefix = "";
			if (startObj != null)
			{
				// The base walker calls ProcessCurrent for each object it reaches below the start.
				_StepDownObjects(prefix, null, startObj.ObjectID, ProcessCurrent);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only a CheckBox bound to EvaluationCommand's Passed field is changed. The method returns
		/// false in every case.
		/// </summary>
		private bool ProcessCurrent(string prefix, Object parent, Object current)
		{
			CheckBox chk = current as CheckBox;
			if (chk == null) return false;
			if (chk.FieldID.Equals(fieldGuid))
			{
				// Only an empty Enabled expression or exactly "true" is replaced. Any other
				// expression stays as written.
				if (string.IsNullOrEmpty(chk.Enabled.Expression)
					 || chk.Enabled.Expression == "true")
				{
					chk.Enabled.Expression = "explicit false";
					Log.InfoFormat("CheckBox passed enable auf explicit false gesetzt");
				}
			}
			return false;
		}

		/// <summary>
		/// -target=ObmeLix -mainuser=name -index=settitle
		/// </summary>
		protected bool _m_SetTitle(BatchOptions options)
		{
			// The start is Extra[1], then Target, then the main root.
			Object startObj = null;
			if (1 < options.Extra.Count)
			{
				startObj = m_MainRoot._Find(options.Extra[1], m_delimiter);
			}
			else if (0 < options.Target.Length)
			{
				startObj = _TargetObject(m_MainRoot, options.Target) as Dictionary;
			}
			if (startObj == null) startObj = m_MainRoot;
			string prefix = "";
			// A positive Index means "set a value" and requires ObjectName. FieldName is always
			// required.
			if (0 < options.Index && string.IsNullOrEmpty(options.ObjectName))
			{
				Log.WarnFormat("Wenn Index größer null ist, muß Parameter Objectname angegeben werden");
				return false;
			}
			if (string.IsNullOrEmpty(options.FieldName))
			{
				Log.WarnFormat("patameter Fieldname angegeben werden");
				return false;
			}
			if (startObj != null)
			{
				_m_SearchTitleObject(options, prefix, startObj.ObjectID);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Descends only through each object's distinguished property, whether a container or a
		/// single link. The return value is false in every case.
		/// </summary>
		protected bool _m_SearchTitleObject(BatchOptions options, string prefix, ObjectID objID)
		{
			if (objID.IsNull()) return false;
			IObjectProperty objProp = _Repository.TryGetObject(objID);
			if (objProp != null)
			{
				Object obj = objProp.ComplexValue as Object;
				if (obj != null)
				{
					// m_Done stops repeats and cycles across the whole walk.
					if (m_Done.Contains(obj.ObjectID)) return false;
					m_Done.Add(obj.ObjectID);
					string mypath;
					if (string.IsNullOrEmpty(prefix))
					{
						mypath = obj.Name;
					}
					else
					{
						mypath = prefix + @"\" + obj.Name;
					}

					IPropertyBase distinguish = obj._DistinguishedProperty;
					if (distinguish != null)
					{
						IContainerProperty<ObjectID> member0 = distinguish as IContainerProperty<ObjectID>;
						if (member0 != null)
						{
							foreach (var item in member0)
							{
								_m_SearchTitleObject(options, mypath, item);
							}
						}
						else
						{
							IValueProperty<ObjectID> member1 = distinguish as IValueProperty<ObjectID>;
							if (member1 != null)
							{
								_m_SearchTitleObject(options, mypath, member1.Value);
							}
						}
					}
					else
					{
						// go through KeyValue pair
						KeyValue kv = obj as KeyValue;
						// Objects without a distinguished property are a KeyValue, which is
						// followed to its Value, or an Iteration, whose tables get the title
						// change.
						if (kv != null)
						{
							if (kv.Value.IsValid())
							{
								_m_SearchTitleObject(options, mypath, kv.Value);
								return false;
							}
						}

						if (obj is Iteration)
						{
							_m_SetTitleIteration(options, mypath, obj as Iteration);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// For each Table among the iteration's elements, all of them when ObjectName is empty,
		/// every column with the named field is changed.
		/// </summary>
		protected bool _m_SetTitleIteration(BatchOptions options, string prefix, Iteration iteration)
		{
			if (iteration == null) return false;
			foreach (ObjectID pairID in iteration.Elements)
			{
				IObjectProperty test0 = _Repository.TryGetObject(pairID);
				if (test0 != null)
				{
					Table table = test0.ObjectValue as Table;
					if (table != null)
					{
						if (string.IsNullOrEmpty(options.ObjectName) || table.Name.Equals(options.ObjectName))
						{
							string mypath;
							if (string.IsNullOrEmpty(prefix))
							{
								mypath = table.Name;
							}
							else
							{
								mypath = prefix + @"\" + table.Name;
							}
							int cnt = 0;
							foreach (TableHeaderColumn item in table.Columns)
							{
								cnt++;
								IPropertyBase prop = item[options.FieldName];
								if (prop != null)
								{
									// A positive Index with a Value sets the whole expression.
									// Otherwise a search and replace pair is applied, and with
									// neither nothing changes.
									if (0 < options.Index && !string.IsNullOrEmpty(options.Value))
									{
										_m_setPropertyValue(options.FieldName, prop, options.Value);
									}
									else if (!string.IsNullOrEmpty(options.SearchString) && !string.IsNullOrEmpty(options.ReplaceString))
									{
										_m_ReplacePropertyValue(mypath, options.FieldName, prop, options.SearchString, options.ReplaceString);
									}
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The four expression property kinds are tried in order, and the first match takes the new
		/// expression text. Any other property type returns false.
		/// </summary>
		protected bool _m_setPropertyValue(string fieldname, IPropertyBase prop, string value)
		{
			if (prop == null) return false;
			IValueProperty<ExpressionValue<string>> strProp = prop as IValueProperty<ExpressionValue<string>>;
			if (strProp != null)
			{
				strProp.Value.Expression = value;
				return true;
			}
			IValueProperty<ExpressionValue<float>> floatProp = prop as IValueProperty<ExpressionValue<float>>;
			if (floatProp != null)
			{
				floatProp.Value.Expression = value;
				return true;
			}
			IValueProperty<ExpressionValue<int>> intProp = prop as IValueProperty<ExpressionValue<int>>;
			if (intProp != null)
			{
				intProp.Value.Expression = value;
				return true;
			}
			IValueProperty<ExpressionValue<bool>> bolProp = prop as IValueProperty<ExpressionValue<bool>>;
			if (bolProp != null)
			{
				bolProp.Value.Expression = value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same dispatch as _m_setPropertyValue, but the expression is rewritten through
		/// _m_ReplaceInString and saved only when it changed.
		/// </summary>
		protected bool _m_ReplacePropertyValue(string prefix, string fieldname, IPropertyBase prop, string search, string replace)
		{
			if (prop == null) return false;
			string replaced = "";
			IValueProperty<ExpressionValue<string>> strProp = prop as IValueProperty<ExpressionValue<string>>;
			if (strProp != null)
			{
				if (_m_ReplaceInString(prefix, fieldname, prop, strProp.Value.Expression, search, replace, out replaced))
				{
					strProp.Value.Expression = replaced;
					return true;
				}
				return false;
			}
			IValueProperty<ExpressionValue<float>> floatProp = prop as IValueProperty<ExpressionValue<float>>;
			if (floatProp != null)
			{
				if (_m_ReplaceInString(prefix, fieldname, prop, floatProp.Value.Expression, search, replace, out replaced))
				{
					floatProp.Value.Expression = replaced;
					return true;
				}
				return false;
			}
			IValueProperty<ExpressionValue<int>> intProp = prop as IValueProperty<ExpressionValue<int>>;
			if (intProp != null)
			{
				if (_m_ReplaceInString(prefix, fieldname, prop, intProp.Value.Expression, search, replace, out replaced))
				{
					intProp.Value.Expression = replaced;
					return true;
				}
				return false;
			}
			IValueProperty<ExpressionValue<bool>> bolProp = prop as IValueProperty<ExpressionValue<bool>>;
			if (bolProp != null)
			{
				if (_m_ReplaceInString(prefix, fieldname, prop, bolProp.Value.Expression, search, replace, out replaced))
				{
					bolProp.Value.Expression = replaced;
					return true;
				}
				return false;
			}
			return false;
		}

		protected bool _m_ReplaceInString(string prefix, string fieldname, IPropertyBase prop, string expression, string search, string replace, out string replaced)
		{
			replaced = "";
			// Every occurrence is replaced; for example, "Title A / A" with search "A" and replace
			// "B" gives "Title B / B". Without a match, replaced stays empty and false is
			// returned.
			if (expression.Contains(search))
			{
				replaced = expression.Replace(search, replace);
				Log.InfoFormat("{0}[{1}].{2} expr<str> {3} -> {4}", prop._This._ComplexType.Name, prefix, fieldname, expression, replaced);
				return true;
			}
			return false;
		}

		private bool _m_Test(BatchOptions options)
		{
			Dictionary defaultUser = m_MainRoot._Find("User", m_delimiter) as Dictionary;
			if (defaultUser != null)
			{
				// Combines four fixed measurements from this repository with the formula
				// "A+B+C+D". The result goes into the User dictionary's repository and list.
				TORDAVAN.UserClient.MeasurementCombination.CombinerInput combInput = new TORDAVAN.UserClient.MeasurementCombination.CombinerInput();
				combInput.SourceRepository = this._Repository;
				combInput.TargetRepository = defaultUser._Repository;
				combInput.MatchingRule = new TORDAVAN.UserClient.MeasurementCombination.Matching.MatchingRule();
				combInput.BoundsCombinationRule = Tools.Math.Ranges.BoundsCombinationRule.Ignore;
				combInput.AppendMeasurement(new ObjectID("75ad44e6-12ea-4bd9-b26f-bd6947e3762a"));
				combInput.AppendMeasurement(new ObjectID("0198b174-3f04-469d-a4fa-f4fc26d20b52"));
				combInput.AppendMeasurement(new ObjectID("cb69c1d2-5591-4337-aa12-4914793d1ad5"));
				combInput.AppendMeasurement(new ObjectID("7809f658-cf4e-4cb7-83fc-c28b480e6858"));
				combInput.Formula = new TORDAVAN.UserClient.MeasurementCombination.Formulas.Formula("A+B+C+D", 4);
				TORDAVAN.UserClient.MeasurementCombination.Combiner combiner = new TORDAVAN.UserClient.MeasurementCombination.Combiner(combInput);
				combiner.Run();
				combiner.Result.Name = "Combiner Test";
				defaultUser.Objects.Append(combiner.Result);
			}
			return true;
		}

		private bool _m_Update(BatchOptions options)
		{
			Object at = null;
			// An unknown Target returns options.Ignore. An empty one updates from the main root.
			if (!string.IsNullOrEmpty(options.Target))
			{
				at = m_MainRoot._Locate(options.Target, m_delimiter);
				if (at == null)
				{
					Log.Warn("Update target not found: " + options.Target);
					return options.Ignore;
				}
			}
			else
			{
				at = m_MainRoot;
			}

			if (!string.IsNullOrEmpty(options.SaveAt))
			{
				// SaveAt must parse as a positive integer. Zero, negative or non-numeric input
				// fails the job before any change.
				if (!int.TryParse(options.SaveAt, out m_MaxModified) || m_MaxModified <= 0)
				{
					Log.Error("Wrong number for parameter save at: " + options.SaveAt);
					return false;
				}
			}
			else
			{
				m_MaxModified = DefauftMaxModified;
			}
			m_ObjectCount = 0;
			m_DictCount = 0;
			m_ModifiedCount = 0;
			m_LastModified = 0;
			m_ProgramsCount = 0;
			try
			{
				VELNENEX.Core.Types.Type._TraverseObjectHandler<TraverseContext> descendHandler = _UpdateCommand1_6_0;
				// Version "1.6.14" selects the flicker command update. Any other version updates
				// measure commands.
				if (options.Version.Equals("1.6.14"))
				{
					descendHandler = _UpdateCommand1_6_14;
				}
				var context = new TraverseContext(_Repository);
				// _DescendObjects limits which objects the traversal enters, and the chosen
				// handler is called for each object reached.
				context.Traverse<object, TraverseContext>(at.ObjectID, descendHandler, _DescendObjects<TraverseContext>);
			}
			catch (Exception ex)
			{
				Log.Error("Error in Update: ex=" + ex.Message + "\n" + ex.StackTrace);
				return false;
			}
			finally
			{
				// The final log and Save run on both success and failure. Programs are subtracted
				// from the command count because they are counted among the modified measure
				// commands too.
				Log.Info(string.Format("Update measure commands: {0} Objects, {1} Dicts, {2} Commands and {3} Programs"
					, m_ObjectCount, m_DictCount, m_ModifiedCount - m_ProgramsCount, m_ProgramsCount));
				at._Repository.Save();
			}
			return true;
		}

		/// <summary>
		/// Counts objects and dictionaries and updates each MeasureCommand. With the default
		/// threshold, the repository is saved after 50000 updates, followed by a one-second pause
		/// and a reset of the counter.
		/// </summary>
		private void _UpdateCommand1_6_0(TraverseContext context, Object current)
		{
			m_ObjectCount++;
			if (current is Dictionary)
			{
				m_DictCount++;
				return;
			}
			TORDAVAN.UserClient.Commands.MeasureCommand command = current as TORDAVAN.UserClient.Commands.MeasureCommand;
			if (command == null)
			{
				return;
			}
			// Programs are counted separately for the final log before their update.
			if (current is TORDAVAN.UserClient.Commands.Program) m_ProgramsCount++;
			command._Update_1v6();
			m_ModifiedCount++;
			m_LastModified++;
			if (m_MaxModified <= m_LastModified)
			{
				Log.Info(string.Format("Save after {0} of total {1} Commands modified", m_LastModified, m_ModifiedCount));
				current._Repository.Save();
				System.Threading.Thread.Sleep(1000);
				m_LastModified = 0;
			}
		}
		/// <summary>
		/// Same counting and periodic save as the 1.6.0 handler, but for FlickerCommands.
		/// m_ProgramsCount stays zero.
		/// </summary>
		private void _UpdateCommand1_6_14(TraverseContext context, Object current)
		{
			m_ObjectCount++;
			if (current is Dictionary)
			{
				m_DictCount++;
				return;
			}
			TORDAVAN.UserClient.Commands.FlickerCommand command = current as TORDAVAN.UserClient.Commands.FlickerCommand;
			if (command == null)
			{
				return;
			}
			command._Update_1v6_14();
			m_ModifiedCount++;
			m_LastModified++;
			if (m_MaxModified <= m_LastModified)
			{
				Log.Info(string.Format("Save after {0} of total {1} Commands modified", m_LastModified, m_ModifiedCount));
				current._Repository.Save();
				System.Threading.Thread.Sleep(1000);
				m_LastModified = 0;
			}
		}
		/// <summary>
		/// Only children of dictionaries, measurements, command lists and CopyCollections are
		/// entered. Commands held anywhere else are not reached.
		/// </summary>
		private bool _DescendObjects<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
		{
			if (current is Dictionary) return true;
			if (current is TORDAVAN.UserClient.Commands.Measurement) return true;
			if (current is TORDAVAN.UserClient.Commands.ListOfCommands) return true;
			if (current is VELNENEX.Core.CopyCollection) return true;
			return false;
		}

		private bool m_VMSmeasurement(BatchOptions options)
		{
			options.Dump();
			// Extra is required. The walk starts at Extra[1] when given, otherwise at the main
			// root.
			if (options.Extra == null) return false;
			Object startObj = null;
			if (1 < options.Extra.Count)
			{
				startObj = m_MainRoot._Find(options.Extra[1], m_delimiter);
			}
			else
			{
				startObj = m_MainRoot;
			}
			string prefix = "";
			if (startObj != null)
			{
				_m_VMSmeasurement(prefix, ObjectID.Null, true, startObj.ObjectID, null, "-/-");
			}
			// corrected is not reset by this job, so the count can include changes from an earlier
			// analyze run.
			Log.InfoFormat("Fertig done={0} korrigiert={1} objects={2}", m_Done.Count, corrected, m_ObjectCount);
			return true;
		}

		/// <summary>
		/// Clears the MovingTable link of every VMS measurement reached. A VMS measurement is never
		/// descended, because the property walk sits in the else branch.
		/// </summary>
		private void _m_VMSmeasurement(string prefix, ObjectID myParent, bool parentIsDict, ObjectID objectId, IPropertyBase parentProperty, string parentFieldName)
		{
			if (objectId.IsNull()) return;
			if (m_Done.Contains(objectId)) return;
			Object current = _Repository.TryGet<Object>(objectId);
			if (current != null && !(current is ObjectType))
			{
				m_ObjectCount++;
				string subprefix = prefix;
				if (!string.IsNullOrEmpty(subprefix)) subprefix += @"\";
				subprefix += current.Name;

				#region VirtMeas...
				TORDAVAN.UserClient.Commands.VMSmeasurement measure = current as TORDAVAN.UserClient.Commands.VMSmeasurement;
				if (measure != null)
				{
					// A measurement with no valid MovingTable is left alone and not marked done.
					if (measure.MovingTable.IsValid())
					{
						measure.MovingTable = ObjectID.Null;
						corrected++;
						return;
					}
				}
				#endregion

				#region Properties
				else
				if (parentIsDict || !(current is VELNENEX.Core.Dictionary))
				{
					// As in the report walker, children of a Dictionary or a KeyValue count as
					// dictionary members, and m_Done stops repeats.
					m_Done.Add(current.ObjectID);
					bool newParentIsDict = false;
					if (current is VELNENEX.Core.Dictionary) newParentIsDict = true;
					if (current is KeyValue) newParentIsDict = true;
					foreach (IValueProperty<ComplexField> item in current._ComplexType)
					{
						if (!item.Value._IsHeaderField)
						{
							ComplexField complexField = item.Value;
							// member is container?
							IContainerProperty<ObjectID> container = current._Property[complexField._FieldID]
								as IContainerProperty<ObjectID>;
							if (container != null)
							{
								foreach (ObjectID contItem in container)
								{
									_m_VMSmeasurement(subprefix, current.ObjectID, newParentIsDict, contItem, container, complexField.Name);
								}
								continue;
							}

							// member is property
							IValueProperty<ObjectID> customMember = current._Property[complexField._FieldID] as IValueProperty<ObjectID>;
							if (customMember != null)
							{
								_m_VMSmeasurement(subprefix, current.ObjectID, newParentIsDict, customMember.Value, customMember, complexField.Name);
							}
						}
					}
				}
				#endregion
			}
		}
	}
}
