/*
 * Holds the persisted settings of a scan summary graphic: the statistic to use, the From to To
 * range to show, the Step of the image matrix, and the list of scan IDs that feed it. Each field
 * lives in a property object created lazily through _CreateProperty from its field GUID on first
 * access. The plain properties read or write that object's value.
 */
using System;
using System.Windows;
using log4net;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ICAO
{
  public class SummaryOfScans : GraphicFunction
  {
    /// <summary>
    /// Creates one logger per type, named after the declaring class found by reflection.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #region Constants

    public const string _ClassIDString = "130f1f70-371c-403c-925b-90558f97e88a";
    /// <summary>
    /// Built from the string constant above, so changing _ClassIDString changes the class identity
    /// too.
    /// </summary>
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    public static readonly Guid _fieldID_StatisticType = new Guid("89990644-eb5e-4afb-9136-12d4eba4cf40");
    public static readonly Guid _fieldID_From = new Guid("11cd3eeb-1e9b-47e8-aa54-e0c9661fd0ca");
    public static readonly Guid _fieldID_To = new Guid("7ef115ad-69c8-45d5-af05-cce563aee50a");
    public static readonly Guid _fieldID_Step = new Guid("b258c487-35e8-4177-af67-45cfc08fa29a");
    public static readonly Guid _fieldID_Scans = new Guid("a7fcaa69-469e-49b7-a9b1-8ac312505539");

    #endregion

    public SummaryOfScans(IComplexProperty parent) : base(parent)
    {
    }

    #region Properties

    #region property StatisticType: ObjectID

    /// <summary>
    /// Statistics to be used in the calculation (min-max, ratio)
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_StatisticType
    {
      get
      {
        // Binding happens once. After that, the same property object is returned until a setter
        // replaces it.
        if (null == _m_prop_StatisticType)
          _CreateProperty(_fieldID_StatisticType, ref _m_prop_StatisticType);

        return _m_prop_StatisticType;
      }
      set { _m_prop_StatisticType = value; }
    }
    private IValueProperty<ObjectID> _m_prop_StatisticType;
    public ObjectID StatisticType
    {
      get { return _prop_StatisticType.Value; }
      // Setting StatisticType writes through to the property object, creating that object first if
      // needed.
      set { _prop_StatisticType.Value = value; }
    }

    #endregion

    #region property From: float

    /// <summary>
    /// Lower limit of show range.
    /// </summary>
    public virtual IValueProperty<float> _prop_From
    {
      get
      {
        if (null == _m_prop_From)
          _CreateProperty(_fieldID_From, ref _m_prop_From);

        return _m_prop_From;
      }
      set { _m_prop_From = value; }
    }
    private IValueProperty<float> _m_prop_From;
    /// <summary>
    /// Stored as given; this class does not relate From, To and Step to each other.
    /// </summary>
    public float From
    {
      get { return _prop_From.Value; }
      set { _prop_From.Value = value; }
    }

    #endregion

    #region property To: float

    /// <summary>
    /// Upper limit of show range.
    /// </summary>
    public virtual IValueProperty<float> _prop_To
    {
      get
      {
        if (null == _m_prop_To)
          _CreateProperty(_fieldID_To, ref _m_prop_To);

        return _m_prop_To;
      }
      set { _m_prop_To = value; }
    }
    private IValueProperty<float> _m_prop_To;
    public float To
    {
      get { return _prop_To.Value; }
      set { _prop_To.Value = value; }
    }

    #endregion

    #region property Step: float

    /// <summary>
    /// Discretization value of the image matrix.
    /// </summary>
    public virtual IValueProperty<float> _prop_Step
    {
      get
      {
        if (null == _m_prop_Step)
          _CreateProperty(_fieldID_Step, ref _m_prop_Step);

        return _m_prop_Step;
      }
      set { _m_prop_Step = value; }
    }
    private IValueProperty<float> _m_prop_Step;
    public float Step
    {
      get { return _prop_Step.Value; }
      set { _prop_Step.Value = value; }
    }

    #endregion

    #region property Scans: IContainerValueProperty<ObjectID>

    /// <summary>
    /// Scans inside the area of interest
    /// </summary>
    public virtual IContainerValueProperty<ObjectID> _prop_Scans
    {
      get
      {
        if (null == _m_prop_Scans)
          _CreateProperty(_fieldID_Scans, ref _m_prop_Scans);

        return _m_prop_Scans;
      }
      set { _m_prop_Scans = value; }
    }
    private IContainerValueProperty<ObjectID> _m_prop_Scans;
    /// <summary>
    /// Unlike the other properties, Scans exposes the container property itself. Callers add or
    /// remove scan IDs on it directly, and assigning Scans replaces the whole container object.
    /// </summary>
    public IContainerValueProperty<ObjectID> Scans
    {
      get { return _prop_Scans; }
      set { _prop_Scans = value; }
    }

    #endregion

    #endregion
  }
}
