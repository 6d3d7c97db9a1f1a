/*
 * Fills every still-empty cell inside the region with a ratio. The numerator is the interpolated
 * grid value at the point, and the denominator is the value at its mirror image across the parting
 * line, mirrored in y for a vertical Direction and in x otherwise. While filling, it tracks the
 * extreme ratios and their positions, the number of filled cells, and how many ratios fall outside
 * the MinimumRatio to MaximumRatio band. Results go to inherited result members and to lazily
 * created persisted properties.
 */
using System;
using System.Drawing;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ICAO
{
  public class RatioFunction : GridTableFunction
  {
    #region Constants

    public const string _ClassIDString = "26ceb0a7-dffb-4f70-aca7-42c8fa031e81";
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    public static readonly Guid _fieldID_Direction = new Guid("236d7ddc-dba4-4d64-be3a-28863d758a6a");
    public static readonly Guid _fieldID_PartingLine = new Guid("42b09f3b-71f3-429d-ab1a-3992d6179c4d");
    public static readonly Guid _fieldID_MinimumRatio = new Guid("20a57751-b00f-4ced-a9b4-c149f0d2658d");
    public static readonly Guid _fieldID_MaximumRatio = new Guid("2765df4b-48b4-48f7-ad38-7dc975b99c2e");
    public static readonly Guid _fieldID_ValueCount = new Guid("7035f8df-b1b5-4dd2-a98f-365a7f1eb5dc");
    public static readonly Guid _fieldID_NokCount = new Guid("62dc51c7-776f-4965-8641-7ee8e634e597");

    #endregion

    public RatioFunction(IComplexProperty parent) : base(parent)
    {
    }

    public override void Fill(GridData griddata, ref GridTable.Cell[] cells, int xcount, int ycount,
      float xlow, float xupp, float xstep, float ylow, float yupp, float ystep)
    {
      // If nothing is filled, the minimum stays float.MaxValue and the maximum stays
      // float.MinValue, with both positions at 0.
      float minValue = float.MaxValue;
      float minVert = 0;
      float minHor = 0;

      float maxValue = float.MinValue;
      float maxVert = 0;
      float maxHor = 0;

      float total = 0;
      int valueCount = 0;
      int nokCount = 0;

      // Passes with i or j at -1 are skipped by the guard below. Only cells 0 to count minus 1,
      // indexed row by row, are touched, and cells that are already set are left as they are.
      for (int i = -1; i < ycount; i++)
      {
        float y = yupp - i * ystep;
        for (int j = -1; j < xcount; j++)
        {
          if (0 <= i && 0 <= j)
          {
            #region Fill field
            float x = xlow + j * xstep;
            int index = i * xcount + j;
            if (cells[index] == null)
            {
              if (Inside(x, y))
              {
                float a = griddata.InterpolatedValueAt(x, y);

                float b;
                // Any Direction other than Vertical mirrors in x.
                if (Direction.Equals(Datatypes.Direction.Vertical))
                {
                  // This reflects the point across the parting line. PartingLine 1 and y 3 give a
                  // partner at y -1, so each point is compared with its counterpart on the other
                  // side.
                  b = griddata.InterpolatedValueAt(x, 2 * PartingLine - y);
                }
                else
                {
                  b = griddata.InterpolatedValueAt(2 * PartingLine - x, y);
                }

                float r;
                // A zero or negative partner value gives a ratio of 0. That cell is neither
                // counted as out of band nor skipped: it still enters the minimum, the total and
                // the count.
                if (0 < b)
                {
                  r = a / b;
                  // The band bounds are inclusive. With limits 0.8 and 1.25, a value of 6 over a
                  // partner of 4 gives 1.5 and counts as not OK, while exactly 1.25 passes.
                  if (MinimumRatio > r || r > MaximumRatio)
                  {
                    nokCount++;
                  }
                }
                else
                {
                  r = 0.0f;
                }

                var color = System.Drawing.Color.Black;
                // When no color resource is found for Color, the cell falls back to black.
                var colorResource = _Repository.TryGet<ColorResource>(Color);
                if (colorResource != null) color = colorResource.Value;

                cells[index] = new GridTable.Cell(r, color);

                if (r < minValue)
                {
                  minValue = r;
                  minHor = x;
                  minVert = y;
                }
                if (r > maxValue)
                {
                  maxValue = r;
                  maxHor = x;
                  maxVert = y;
                }
                total += r;
                valueCount++;
              }
            }
            #endregion
          }
        }
      }

      MinimumValue = minValue;
      MinimumHor = minHor;
      MinimumVer = minVert;

      MaximumValue = maxValue;
      MaximumHor = maxHor;
      MaximumVer = maxVert;

      // ValueCount includes the cells set to 0 for a non-positive partner. NokCount covers only
      // ratios that were actually computed.
      ValueCount = valueCount;
      NokCount = nokCount;
    }

    #region Properties

    #region property Direction: ObjectID

    /// <summary>
    /// Ratio orientation
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_Direction
    {
      get
      {
        // Like every property here, this one is created on first access from its field GUID
        // through _CreateProperty. Assigning _prop_Direction replaces the property object, while
        // assigning Direction replaces only its value.
        if (null == _m_prop_Direction)
          _CreateProperty(_fieldID_Direction, ref _m_prop_Direction);

        return _m_prop_Direction;
      }
      set { _m_prop_Direction = value; }
    }
    private IValueProperty<ObjectID> _m_prop_Direction;
    public ObjectID Direction
    {
      get { return _prop_Direction.Value; }
      set { _prop_Direction.Value = value; }
    }

    #endregion

    #region property PartingLine: float

    /// <summary>
    /// The location of the line dividing the test surface into two areas.
    /// The starting point is 0 and is at the test surface mid-point.
    /// </summary>
    public virtual IValueProperty<float> _prop_PartingLine
    {
      get
      {
        if (null == _m_prop_PartingLine)
          _CreateProperty(_fieldID_PartingLine, ref _m_prop_PartingLine);

        return _m_prop_PartingLine;
      }
      set { _m_prop_PartingLine = value; }
    }
    private IValueProperty<float> _m_prop_PartingLine;
    /// <summary>
    /// Fill reads this for every filled cell as the mirror axis, in the same coordinates as x and
    /// y.
    /// </summary>
    public float PartingLine
    {
      get { return _prop_PartingLine.Value; }
      set { _prop_PartingLine.Value = value; }
    }

    #endregion

    #region property MinimumRatio: float

    /// <summary>
    /// Minimum Ratio Value for the image interval.
    /// </summary>
    public virtual IValueProperty<float> _prop_MinimumRatio
    {
      get
      {
        if (null == _m_prop_MinimumRatio)
          _CreateProperty(_fieldID_MinimumRatio, ref _m_prop_MinimumRatio);

        return _m_prop_MinimumRatio;
      }
      set { _m_prop_MinimumRatio = value; }
    }
    private IValueProperty<float> _m_prop_MinimumRatio;
    public float MinimumRatio
    {
      get { return _prop_MinimumRatio.Value; }
      set { _prop_MinimumRatio.Value = value; }
    }

    #endregion

    #region property MaximumRatio: float

    /// <summary>
    /// Maximum ratio value for the image interval.
    /// </summary>
    public virtual IValueProperty<float> _prop_MaximumRatio
    {
      get
      {
        if (null == _m_prop_MaximumRatio)
          _CreateProperty(_fieldID_MaximumRatio, ref _m_prop_MaximumRatio);

        return _m_prop_MaximumRatio;
      }
      set { _m_prop_MaximumRatio = value; }
    }
    private IValueProperty<float> _m_prop_MaximumRatio;
    public float MaximumRatio
    {
      get { return _prop_MaximumRatio.Value; }
      set { _prop_MaximumRatio.Value = value; }
    }

    #endregion

    #region property ValueCount: int

    /// <summary>
    /// Total number of relevant field values.
    /// </summary>
    public virtual IValueProperty<int> _prop_ValueCount
    {
      get
      {
        if (null == _m_prop_ValueCount)
          _CreateProperty(_fieldID_ValueCount, ref _m_prop_ValueCount);

        return _m_prop_ValueCount;
      }
      set { _m_prop_ValueCount = value; }
    }
    private IValueProperty<int> _m_prop_ValueCount;
    /// <summary>
    /// Rewritten on each Fill with the count of cells filled by that call.
    /// </summary>
    public int ValueCount
    {
      get { return _prop_ValueCount.Value; }
      set { _prop_ValueCount.Value = value; }
    }

    #endregion

    #region property NokCount: int

    /// <summary>
    /// Number of not in the specified limits counts values.
    /// </summary>
    public virtual IValueProperty<int> _prop_NokCount
    {
      get
      {
        if (null == _m_prop_NokCount)
          _CreateProperty(_fieldID_NokCount, ref _m_prop_NokCount);

        return _m_prop_NokCount;
      }
      set { _m_prop_NokCount = value; }
    }
    private IValueProperty<int> _m_prop_NokCount;
    /// <summary>
    /// Rewritten on every Fill rather than added to a previous count.
    /// </summary>
    public int NokCount
    {
      get { return _prop_NokCount.Value; }
      set { _prop_NokCount.Value = value; }
    }

    #endregion

    #endregion
  }
}
