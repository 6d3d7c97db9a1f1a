/*
 * Holds the filter values of a measurement search as repository properties and walks a dictionary
 * tree breadth first to find matching measurements. Reset seeds the queue with a root dictionary
 * and fixes the date window, and InternHandler then lazily walks the tree. It descends into child
 * dictionaries and checks the groups of each CopyCollection against CheckCurrent. The sequence it
 * yields mixes three kinds of ID: this object's own ObjectID as a progress tick every 100 objects,
 * a measurement ID for each hit, and ObjectID.Null when the search ends or the hit limit is
 * reached. ProcessSelectedObject appends hits to Measurements.
 */
using log4net;
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;
using System.Reflection;
using Tools.General.Strings;
using System.Collections.Generic;
using VELNENEX.Core.Expression;
using System;
using System.Windows.Forms;
using Object = VELNENEX.Core.Object;
using Application = System.Windows.Forms.Application;

namespace TORDAVAN.UserClient.Management
{
    public class SelectMeasurement : Object, ISearchContextObject
    {
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID("55e315d8-a4df-464c-b92d-0c9ddaedbf1a");

        public static readonly Guid _fieldID_LightFunction = new Guid("12fa7a15-428c-4f71-9654-150ee37685aa");
        public static readonly Guid _fieldID_Customer = new Guid("08a82351-c0d8-413d-ac93-aca1f3032aeb");
        public static readonly Guid _fieldID_Project = new Guid("1521de20-5e6f-47ae-b72c-a8318329d5fb");
        public static readonly Guid _fieldID_PartNr = new Guid("c684aa62-078d-434f-ba84-dc677a928142");
        public static readonly Guid _fieldID_Ambit = new Guid("b3c53549-247b-49f9-b2d5-7bfffb1afb1e");
        public static readonly Guid _fieldID_SampleType = new Guid("998ad648-33aa-438d-8511-240ffe6b22bc");
        public static readonly Guid _fieldID_SampleIdent = new Guid("900594f5-83aa-409e-80ad-443d6c4817f9");
        public static readonly Guid _fieldID_DateFrom = new Guid("9a83bfbc-9252-4012-8e3a-356e0cfcd663");
        public static readonly Guid _fieldID_DateUntil = new Guid("75e3e6af-58ad-4e05-a4ab-ef6de147cfe1");
        public static readonly Guid _fieldID_RootDict = new Guid("93dfb8a5-226a-4974-b697-3275226555f1");
        public static readonly Guid _fieldID_Measurements = new Guid("379edf6e-c444-47ab-a9b2-0ffb77d1417a");
        public static readonly Guid _fieldID_User = new Guid("f4fc9822-b77d-4318-ad01-9b4e5f328c34");

        /// <summary>
        /// Working date window set by Reset; CheckCurrent compares against these copies rather than
        /// against the DateFrom and DateUntil properties.
        /// </summary>
        DateTime m_DateFrom;
        DateTime m_DateUntil;
        /// <summary>
        /// Queue of IDs still to visit, seeded by Reset and filled by Add.
        /// </summary>
        Queue<ObjectID> m_Remaining;
        /// <summary>
        /// IDs of dictionaries already walked; they are never walked a second time, even if they
        /// are reached again through another path.
        /// </summary>
        protected HashSet<ObjectID> m_Done;
        /// <summary>
        /// Objects counted since the last hit; every 100th count yields a progress tick.
        /// </summary>
        int m_ObjectCount;
        /// <summary>
        /// Hit limit given to Reset; ValidCount counts the hits yielded so far.
        /// </summary>
        int MaxCount;
        int ValidCount;

        private IValueProperty<ObjectID> _m_prop_LightFunction;
        private IValueProperty<ObjectID> _m_prop_Customer;
        private IValueProperty<ObjectID> _m_prop_Project;
        private IValueProperty<string> _m_prop_PartNr;
        private IValueProperty<ObjectID> _m_prop_Ambit;
        private IValueProperty<ObjectID> _m_prop_SampleType;
        private IValueProperty<string> _m_prop_SampleIdent;
        private IValueProperty<DateTime> _m_prop_DateFrom;
        private IValueProperty<DateTime> _m_prop_DateUntil;
        private IValueProperty<ExpressionValue<ObjectID>> _m_prop_RootDict;
        private IContainerValueProperty<ObjectID> _m_prop_Measurements;
        private IValueProperty<ObjectID> _m_prop_User;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectMeasurement"/> class based upon the <see cref="_ClassID"/>. The instance will be registered in the object repository.
        /// </summary>
        /// <param name="parent">The parent as complex property (typically a parent object or an instance of <see cref="VELNENEX.Core.ObjectRepository.ObjectRepository"/> for a global object).</param>
        public SelectMeasurement(IComplexProperty parent) : base(parent)
        {
            // Created here so that Reset and InternHandler never meet a null queue or set.
            m_Remaining = new Queue<ObjectID>();
            m_Done = new HashSet<ObjectID>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Removes entries from the last index down to 0, so each removal leaves the indexes still
        /// to be removed unchanged, and then synchronizes the repository.
        /// </summary>
        public void ClearMeasurements()
        {
            var n = Measurements.Count;
            while (0 < n)
            {
                n--;
                Measurements.Remove(n);
            }

            _Repository._Synchronize();
        }

        /// <summary>
        /// Clears the queue and the visited set first, so an invalid rootID leaves nothing to walk
        /// and InternHandler yields only ObjectID.Null.
        /// </summary>
        public void Reset(ObjectID rootID, int maxCount)
        {
            m_Remaining.Clear();
            m_Done.Clear();
            if (rootID.IsValid())
            {
                m_Remaining.Enqueue(rootID);
                m_ObjectCount = 0;
                MaxCount = maxCount;
                ValidCount = 0;

                // Dates before this are raised to it; the value is written back into the DateFrom
                // property.
                var min = DateTime.Parse("2010-01-01T00:00:00");
                if (DateFrom < min)
                {
                    DateFrom = min;
                }
                if (DateUntil < DateFrom)
                {
                    // An end date before the start date becomes one day after the start; this also
                    // changes the DateUntil property.
                    DateUntil = DateFrom.AddDays(1);
                }
                m_DateFrom = DateFrom;
                // The window ends one day after DateUntil. With DateFrom 2020-03-01 and DateUntil
                // 2020-03-05 at midnight, measurements from 2020-03-01 00:00 through 2020-03-06
                // 00:00 pass, so the whole last day counts.
                m_DateUntil = DateUntil.AddDays(1);
            }
        }

        /// <summary>
        /// Skips invalid IDs and IDs already walked; an ID queued twice before being walked is
        /// filtered again when it is dequeued.
        /// </summary>
        private void Add(ObjectID objID)
        {
            if (objID.IsValid() && !m_Done.Contains(objID))
            {
                m_Remaining.Enqueue(objID);
            }
        }

        /// <summary>
        /// Iterator that runs only while it is enumerated. Each dequeued ID is walked only if it
        /// resolves to a Dictionary. Its children that are CopyCollections are searched group by
        /// group, and any other child is queued as a possible further dictionary.
        /// </summary>
        public IEnumerable<ObjectID> InternHandler()
        {
            while (0 < m_Remaining.Count)
            {
                var parentID = m_Remaining.Dequeue();
                if (parentID.IsValid() && !m_Done.Contains(parentID))
                {
                    var dict = _Repository.TryGet<Dictionary>(parentID);
                    if (!(dict is null))
                    {
                        // Marked as done before its children are looked at, so a child that refers
                        // back to this dictionary is not walked again.
                        m_Done.Add(parentID);

                        m_ObjectCount++;
                        if (m_ObjectCount % 100 == 0)
                        {
                            // A progress tick: this object's own ID, never a measurement ID, so it
                            // can be told apart from a hit.
                            yield return ObjectID;
                        }

                        foreach (var childID in dict.Objects)
                        {
                            m_ObjectCount++;
                            if (m_ObjectCount % 100 == 0)
                            {
                                yield return ObjectID;
                            }
                            _Application._Tumalwas(5);

                            var child = _Repository.TryGet<Object>(childID);
                            if (!(child is null))
                            {
                                // A CopyCollection is not descended into; its Groups are looked up
                                // directly as Measurement objects.
                                if (child is CopyCollection collection) // is it a measurement instead of a directory
                                {
                                    foreach (var groupID in collection.Groups)
                                    {
                                        m_ObjectCount++;
                                        if (m_ObjectCount % 100 == 0)
                                        {
                                            yield return ObjectID;
                                        }

                                        _Application._Tumalwas(5);
                                        var measurement = _Repository.TryGet<Commands.Measurement>(groupID);
                                        if (!(measurement is null))
                                        {
                                            if (CheckCurrent(measurement))
                                            {
                                                // The hit is yielded before the counters change, and
                                                // the progress counter then restarts from 0.
                                                yield return measurement.ObjectID;                   // yield one measurement

                                                ValidCount++;
                                                m_ObjectCount = 0;
                                                // The break leaves only the group loop, so at most
                                                // one measurement per CopyCollection is yielded.
                                                // With MaxCount 10, the walk goes on after hits 1 to
                                                // 9 and stops after hit 10; a MaxCount of 0 or less
                                                // stops after the first hit.
                                                if (MaxCount > ValidCount)                          // not reached max exit
                                                {
                                                    break;
                                                }
                                                // Clearing the queue means no further dictionaries
                                                // are dequeued, and the Null yield marks the limit
                                                // for the consumer.
                                                m_Remaining.Clear();                                // clear wouldbe process all other searches, reached max process close results and show now
                                                yield return ObjectID.Null;
                                                break;                                              // break to show result result
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Objects that are not CopyCollections are queued, and only
                                    // those that turn out to be Dictionaries are walked.
                                    Add(childID);                                                   // add it to search further entries in the directory
                                }
                            }
                        }

                        _Application._Tumalwas(5);
                    }
                }
            }
            // Closing marker, yielded once the queue is empty.
            yield return ObjectID.Null;
        }

        /// <summary>
        /// The ID that the RootDict expression currently evaluates to.
        /// </summary>
        public ObjectID RootDictID
        {
            get => RootDict.Result;
        }

        /// <summary>
        /// Returns false for anything that is not a Measurement. Each ID filter passes when either
        /// side is Null, so a Null filter means "any". Project is compared only when a Customer is
        /// set. An empty PartNr or SampleIdent skips that test, and the date test includes both
        /// ends of the window from Reset.
        /// </summary>
        bool CheckCurrent(Object current)
        {
            if (current is Commands.Measurement measurement)
            {
                if (!_ObjectIDsEqual(measurement.UserID, User))
                {
                    return false;
                }
                if (!_ObjectIDsEqual(measurement.LightFunction, LightFunction))
                {
                    return false;
                }
                if (!_ObjectIDsEqual(measurement.Customer, Customer))
                {
                    return false;
                }
                if (Customer.IsValid())
                {
                    if (!_ObjectIDsEqual(measurement.Project, Project))
                    {
                        return false;
                    }
                }
                if (!_ObjectIDsEqual(measurement.SampleType, SampleType))
                {
                    return false;
                }
                if (0 < PartNr.Length)
                {
                    if (!Patterns.IsWildcardMatch(PartNr, measurement.PartNr, false, true))
                    {
                        return false;
                    }
                }
                if (0 < SampleIdent.Length)
                {
                    if (!Patterns.IsWildcardMatch(SampleIdent, measurement.SampleIdent, false, true))
                    {
                        return false;
                    }
                }
                if (!_ObjectIDsEqual(measurement.Ambit, Ambit))
                {
                    return false;
                }
                if (measurement.DateTime < m_DateFrom || m_DateUntil < measurement.DateTime)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when either ID is Null or both are equal. A Null filter against customer X gives
        /// true, X against X gives true, and X against Y gives false.
        /// </summary>
        bool _ObjectIDsEqual(ObjectID objID1, ObjectID objID2)
        {
            return objID1.IsNull() || objID2.IsNull() || objID1.Equals(objID2);
        }

        /// <summary>
        /// Sets every ID filter to Null and both patterns to "*", so every field matches. The dates
        /// span from 2012 to tomorrow, and the stored results are cleared.
        /// </summary>
        public void ResetProperties()
        {
            User = ObjectID.Null;
            LightFunction = ObjectID.Null;
            Customer = ObjectID.Null;
            Project = ObjectID.Null;
            Ambit = ObjectID.Null;
            SampleType = ObjectID.Null;
            SampleIdent = "*";
            PartNr = "*";
            // DateTime.Parse without a format provider reads this text using the current culture.
            DateFrom = DateTime.Parse("01.01.2012");
            DateUntil = DateTime.Today.AddDays(1);
            ClearMeasurements();
        }

        /// <summary>
        /// Clears old results, fixes an inverted date range and reports whether the root expression
        /// gives a valid ID. Unlike Reset, it moves DateFrom to one day before DateUntil.
        /// </summary>
        public bool StartSearching()
        {
            ClearMeasurements();

            if (DateUntil < DateFrom)
            {
                DateFrom = DateUntil.AddDays(-1);
                // Lets the Windows Forms message loop handle pending messages after the property
                // change.
                Application.DoEvents();
            }

            if (RootDict.Result.IsValid())
            {
                return true;
            }
            else
            {
                // On an invalid root, the expression text is logged so the cause can be traced,
                // and false is returned.
                Log.Warn("ShowMeasurements.RootDict is empty, Expression=" + RootDict.Expression);
                return false;
            }
        }

        /// <summary>
        /// Looks the ID up as a Measurement, appends the result to Measurements and synchronizes
        /// the repository; the return value is always true.
        /// </summary>
        public bool ProcessSelectedObject(ObjectID selectedID)
        {
            var item = _Repository.TryGet<Commands.Measurement>(selectedID);

            Measurements.Append(item);
            _Repository._Synchronize();

            return true;
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Each _prop_ getter creates its repository property on first use, keyed by the matching
        /// _fieldID_ Guid, and returns the same instance afterwards. The setter replaces the
        /// property object itself, while the plain property beside it reads and writes only the
        /// value.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_LightFunction
        {
            get
            {
                if (_m_prop_LightFunction is null)
                {
                    _CreateProperty(_fieldID_LightFunction, ref _m_prop_LightFunction);
                }
                return _m_prop_LightFunction;
            }
            set => _m_prop_LightFunction = value;
        }

        public ObjectID LightFunction
        {
            get => _prop_LightFunction.Value;
            set => _prop_LightFunction.Value = value;
        }

        public virtual IValueProperty<ObjectID> _prop_Customer
        {
            get
            {
                if (_m_prop_Customer is null)
                {
                    _CreateProperty(_fieldID_Customer, ref _m_prop_Customer);
                }
                return _m_prop_Customer;
            }
            set => _m_prop_Customer = value;
        }

        public ObjectID Customer
        {
            get => _prop_Customer.Value;
            set => _prop_Customer.Value = value;
        }

        public virtual IValueProperty<ObjectID> _prop_Project
        {
            get
            {
                if (_m_prop_Project is null)
                {
                    _CreateProperty(_fieldID_Project, ref _m_prop_Project);
                }
                return _m_prop_Project;
            }
            set => _m_prop_Project = value;
        }

        public ObjectID Project
        {
            get => _prop_Project.Value;
            set => _prop_Project.Value = value;
        }

        public virtual IValueProperty<string> _prop_PartNr
        {
            get
            {
                if (_m_prop_PartNr is null)
                {
                    _CreateProperty(_fieldID_PartNr, ref _m_prop_PartNr);
                }
                return _m_prop_PartNr;
            }
            set => _m_prop_PartNr = value;
        }

        public string PartNr
        {
            get => _prop_PartNr.Value;
            set => _prop_PartNr.Value = value;
        }

        public virtual IValueProperty<ObjectID> _prop_Ambit
        {
            get
            {
                if (_m_prop_Ambit is null)
                {
                    _CreateProperty(_fieldID_Ambit, ref _m_prop_Ambit);
                }
                return _m_prop_Ambit;
            }
            set => _m_prop_Ambit = value;
        }

        public ObjectID Ambit
        {
            get => _prop_Ambit.Value;
            set => _prop_Ambit.Value = value;
        }

        public virtual IValueProperty<ObjectID> _prop_SampleType
        {
            get
            {
                if (_m_prop_SampleType is null)
                {
                    _CreateProperty(_fieldID_SampleType, ref _m_prop_SampleType);
                }
                return _m_prop_SampleType;
            }
            set => _m_prop_SampleType = value;
        }

        public ObjectID SampleType
        {
            get => _prop_SampleType.Value;
            set => _prop_SampleType.Value = value;
        }

        public virtual IValueProperty<string> _prop_SampleIdent
        {
            get
            {
                if (_m_prop_SampleIdent is null)
                {
                    _CreateProperty(_fieldID_SampleIdent, ref _m_prop_SampleIdent);
                }
                return _m_prop_SampleIdent;
            }
            set => _m_prop_SampleIdent = value;
        }

        public string SampleIdent
        {
            get => _prop_SampleIdent.Value;
            set => _prop_SampleIdent.Value = value;
        }

        public virtual IValueProperty<DateTime> _prop_DateFrom
        {
            get
            {
                if (_m_prop_DateFrom is null)
                {
                    _CreateProperty(_fieldID_DateFrom, ref _m_prop_DateFrom);
                }
                return _m_prop_DateFrom;
            }
            set => _m_prop_DateFrom = value;
        }

        public DateTime DateFrom
        {
            get => _prop_DateFrom.Value;
            set => _prop_DateFrom.Value = value;
        }

        public virtual IValueProperty<DateTime> _prop_DateUntil
        {
            get
            {
                if (_m_prop_DateUntil is null)
                {
                    _CreateProperty(_fieldID_DateUntil, ref _m_prop_DateUntil);
                }
                return _m_prop_DateUntil;
            }
            set => _m_prop_DateUntil = value;
        }

        public DateTime DateUntil
        {
            get => _prop_DateUntil.Value;
            set => _prop_DateUntil.Value = value;
        }

        /// <summary>
        /// RootDict is stored as an expression, and its Result gives the root dictionary ID used by
        /// StartSearching and RootDictID.
        /// </summary>
        public virtual IValueProperty<ExpressionValue<ObjectID>> _prop_RootDict
        {
            get
            {
                if (_m_prop_RootDict is null)
                {
                    _CreateProperty(_fieldID_RootDict, ref _m_prop_RootDict);
                }
                return _m_prop_RootDict;
            }
            set => _m_prop_RootDict = value;
        }

        public ExpressionValue<ObjectID> RootDict
        {
            get => _prop_RootDict.Value;
            set => _prop_RootDict.Value = value;
        }

        public virtual IContainerValueProperty<ObjectID> _prop_Measurements
        {
            get
            {
                if (_m_prop_Measurements is null)
                {
                    _CreateProperty(_fieldID_Measurements, ref _m_prop_Measurements);
                }
                return _m_prop_Measurements;
            }
            set => _m_prop_Measurements = value;
        }

        /// <summary>
        /// Exposes the container property itself rather than a value, so callers append to it and
        /// remove from it directly; setting it replaces the container.
        /// </summary>
        public IContainerValueProperty<ObjectID> Measurements
        {
            get => _prop_Measurements;
            set => _prop_Measurements = value;
        }

        public virtual IValueProperty<ObjectID> _prop_User
        {
            get
            {
                if (_m_prop_User is null)
                {
                    _CreateProperty(_fieldID_User, ref _m_prop_User);
                }
                return _m_prop_User;
            }
            set => _m_prop_User = value;
        }

        public ObjectID User
        {
            get => _prop_User.Value;
            set => _prop_User.Value = value;
        }

        #endregion Public Properties

        /// <summary>
        /// Explicit interface member that passes the repository this object already uses to the
        /// search context.
        /// </summary>
        IRepository ISearchContextObject._Repository
        {
            get
            {
                return _Repository;
            }
        }
    }
}
