using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ICAO
{
  /// <summary>
  /// Test area positioned relative to the centre of the surface under test, with an optional
  /// polygon outline.
  /// </summary>
  public class TestRegion : VELNENEX.Core.Object
  {
    #region Constants

    public const string _ClassIDString = "26ae5a91-bc57-4de1-8225-35494891d552";
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    public static readonly Guid _fieldID_HorizontalCenter = new Guid("bec52dd6-f1da-4f8a-8030-c301ccd467f2");
    public static readonly Guid _fieldID_VerticalCenter = new Guid("f3efd22f-b8fe-4041-a0db-96e4f6d3562d");
    public static readonly Guid _fieldID_Polygon = new Guid("11038d3e-89da-447d-95b8-4ebeb99bc73d");

    #endregion

    public TestRegion(IComplexProperty parent) : base(parent)
    {
    }

    #region Properties

    #region property HorizontalCenter: float

    /// <summary>
    /// Center of the region from the reference point in horizontal direction, image specific.
    /// The reference point is center of the surface under test.
    /// </summary>
    public virtual IValueProperty<float> _prop_HorizontalCenter
    {
      get
      {
        if (null == _m_prop_HorizontalCenter)
          _CreateProperty(_fieldID_HorizontalCenter, ref _m_prop_HorizontalCenter);

        return _m_prop_HorizontalCenter;
      }
      set { _m_prop_HorizontalCenter = value; }
    }
    private IValueProperty<float> _m_prop_HorizontalCenter;
    public float HorizontalCenter
    {
      get { return _prop_HorizontalCenter.Value; }
      set { _prop_HorizontalCenter.Value = value; }
    }

    #endregion

    #region property VerticalCenter: float

    /// <summary>
    /// Center of the region from the reference point in vertical direction, image specific.
    /// The reference point is center of the surface under test.
    /// </summary>
    public virtual IValueProperty<float> _prop_VerticalCenter
    {
      get
      {
        if (null == _m_prop_VerticalCenter)
          _CreateProperty(_fieldID_VerticalCenter, ref _m_prop_VerticalCenter);

        return _m_prop_VerticalCenter;
      }
      set { _m_prop_VerticalCenter = value; }
    }
    private IValueProperty<float> _m_prop_VerticalCenter;
    public float VerticalCenter
    {
      get { return _prop_VerticalCenter.Value; }
      set { _prop_VerticalCenter.Value = value; }
    }

    #endregion

    #region property Polygon: IContainerValueProperty<ObjectID>

    /// <summary>
    /// Nodes of the european polygon, separated by empty lines to render multi areas, relative to center
    /// </summary>
    public virtual IContainerValueProperty<ObjectID> _prop_Polygon
    {
      get
      {
        if (null == _m_prop_Polygon)
          _CreateProperty(_fieldID_Polygon, ref _m_prop_Polygon);

        return _m_prop_Polygon;
      }
      set { _m_prop_Polygon = value; }
    }
    private IContainerValueProperty<ObjectID> _m_prop_Polygon;
    /// <summary>
    /// Empty entries separate the polygons, so one region can describe several separate areas.
    /// </summary>
    public IContainerValueProperty<ObjectID> Polygon
    {
      get { return _prop_Polygon; }
      set { _prop_Polygon = value; }
    }

    #endregion

    #endregion
  }
}
