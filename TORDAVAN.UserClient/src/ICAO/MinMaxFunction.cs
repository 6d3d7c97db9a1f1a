/*
 * Walks a grid of sample points and fills every still-empty cell that lies inside the region with
 * the interpolated value of the grid data. While filling, it tracks the smallest and largest value
 * with their positions, the sum, the count, their quotient and an average. Fill writes these
 * results into inherited result members and into the persisted properties declared below, each
 * created lazily from its field GUID on first access. Cells already set before the call are left
 * alone and do not enter the statistics.
 */
using System;
using System.Drawing;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ICAO
{
  public class MinMaxFunction : GridTableFunction
  {
    #region Constants

    /// <summary>
    /// The class identity and the field GUIDs key the persisted object and its fields. _ClassID
    /// wraps the same string, so changing the constant changes both.
    /// </summary>
    public const string _ClassIDString = "938fd074-213c-4348-a68e-9d8286e1a19b";
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    public static readonly Guid _fieldID_Ratio = new Guid("69c4c557-7e01-4984-82f2-4c674d5f22b4");
    public static readonly Guid _fieldID_Factor = new Guid("5ad3694d-46a9-4cc1-b9c4-5a17fba42f51");
    public static readonly Guid _fieldID_SumValue = new Guid("8faf3b07-0b55-4d2e-ac9c-f07b8fe011e2");

    public static readonly Guid _fieldID_ValueCount = new Guid("e0d9b5f6-0ed1-4d6b-98e5-482c1bd4a6b6");

    public static readonly Guid _fieldID_Median = new Guid("6abc82eb-3a86-46bf-bea3-c1af42cdf7f0");
    public static readonly Guid _fieldID_ShowUpperLimit = new Guid("9566f84a-a22b-49a6-859e-417934af0fcc");
    public static readonly Guid _fieldID_ShowAverage = new Guid("237e6078-904e-4c03-9269-7bc7da2ac100");
    public static readonly Guid _fieldID_ShowAverageUpperLimit = new Guid("cd957f47-8a3d-43d5-a2eb-249ce88ef749");
    public static readonly Guid _fieldID_MedianPercent = new Guid("433855c5-2a47-4707-8919-d9dd3d450516");
    public static readonly Guid _fieldID_MinimumPercent = new Guid("9501fccc-9113-4d55-9567-26685470de5a");

    #endregion

    public MinMaxFunction(IComplexProperty parent) : base(parent)
    {
    }

    public override void Fill(GridData griddata, ref GridTable.Cell[] cells, int xcount, int ycount,
      float xlow, float xupp, float xstep, float ylow, float yupp, float ystep)
    {
      // These start values make the first inside cell win both comparisons. If no cell is filled,
      // MinimumValue stays float.MaxValue, MaximumValue stays float.MinValue, and both positions
      // stay 0.
      float minValue = float.MaxValue;
      float minVert = 0;
      float minHor = 0;

      float maxValue = float.MinValue;
      float maxVert = 0;
      float maxHor = 0;

      float total = 0;
      int valueCount = 0;

      // Rows run top down and columns left to right. Passes with i or j equal to -1 reach the
      // guard below and do nothing, so only indices 0 to count minus 1 touch the cells.
      for (int i = -1; i < ycount; i++)
      {
        // Row i sits i steps below the top. For example, yupp 5, ystep 0.5 and i 2 give y 4.
        float y = yupp - i * ystep;
        for (int j = -1; j < xcount; j++)
        {
          if (0 <= i && 0 <= j)
          {
            #region Fill field
            float x = xlow + j * xstep;
            // The index is row-major. With xcount 10, row 2 column 3 is cell 23, so cells needs at
            // least xcount times ycount entries.
            int index = i * xcount + j;
            // A cell already set by an earlier pass is kept as is and counts in none of the
            // statistics below.
            if (cells[index] == null)
            {
              if (Inside(x, y))
              {
                float v = griddata.InterpolatedValueAt(x, y);

                var color = System.Drawing.Color.Black;
                // The color is looked up again for each cell. When the repository has no
                // ColorResource for Color, cells are drawn black.
                var colorResource = _Repository.TryGet<ColorResource>(Color);
                if (colorResource != null) color = colorResource.Value;

                cells[index] = new GridTable.Cell(v, color);

                // The comparisons are strict, so on ties the first cell in scan order keeps the
                // reported position.
                if (v < minValue)
                {
                  minValue = v;
                  minHor = x;
                  minVert = y;
                }
                if (v > maxValue)
                {
                  maxValue = v;
                  maxHor = x;
                  maxVert = y;
                }
                total += v;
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

      SumValue = total;
      ValueCount = valueCount;

      // Median is SumValue divided by the count. Values 2, 4 and 9 give 15 / 3 = 5, and an empty
      // fill gives 0 instead of dividing by zero.
      if (0 < valueCount) Median = SumValue / valueCount;
      else Median = 0f;

      // The quotient is taken only for a positive minimum, which also rules out division by zero.
      // A minimum of 2 and a maximum of 9 give 4.5, while a minimum of 0 or below yields 0.
      if (0 < valueCount && 0 < minValue) Ratio = maxValue / minValue;
      else Ratio = 0f;
    }

    #region Properties

    #region property Ratio: float

    /// <summary>
    /// QOI
    /// </summary>
    public virtual IValueProperty<float> _prop_Ratio
    {
      get
      {
        // Every property pair here follows one pattern. The _prop_ getter asks _CreateProperty to
        // bind the backing field on first access using the field GUID. Its setter swaps the
        // property object itself, while the plain property reads and writes that object's Value.
        if (null == _m_prop_Ratio)
          _CreateProperty(_fieldID_Ratio, ref _m_prop_Ratio);

        return _m_prop_Ratio;
      }
      set { _m_prop_Ratio = value; }
    }
    private IValueProperty<float> _m_prop_Ratio;
    /// <summary>
    /// Fill writes maximum over minimum here, or 0 when there is no positive minimum.
    /// </summary>
    public float Ratio
    {
      get { return _prop_Ratio.Value; }
      set { _prop_Ratio.Value = value; }
    }

    #endregion

    #region property Factor: float

    /// <summary>
    /// Unit: mcd
    /// </summary>
    public virtual IValueProperty<float> _prop_Factor
    {
      get
      {
        if (null == _m_prop_Factor)
          _CreateProperty(_fieldID_Factor, ref _m_prop_Factor);

        return _m_prop_Factor;
      }
      set { _m_prop_Factor = value; }
    }
    private IValueProperty<float> _m_prop_Factor;
    /// <summary>
    /// Fill neither reads nor writes Factor; it is carried as a stored field of the object.
    /// </summary>
    public float Factor
    {
      get { return _prop_Factor.Value; }
      set { _prop_Factor.Value = value; }
    }

    #endregion

    #region property SumValue: float

    /// <summary>
    /// Sum over all field values.
    /// </summary>
    public virtual IValueProperty<float> _prop_SumValue
    {
      get
      {
        if (null == _m_prop_SumValue)
          _CreateProperty(_fieldID_SumValue, ref _m_prop_SumValue);

        return _m_prop_SumValue;
      }
      set { _m_prop_SumValue = value; }
    }
    private IValueProperty<float> _m_prop_SumValue;
    /// <summary>
    /// Holds the plain sum of every value Fill wrote into cells in its last call, negative ones
    /// included.
    /// </summary>
    public float SumValue
    {
      get { return _prop_SumValue.Value; }
      set { _prop_SumValue.Value = value; }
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
    /// Counts only the cells filled by the last Fill. Cells that were already set before that call
    /// are not included.
    /// </summary>
    public int ValueCount
    {
      get { return _prop_ValueCount.Value; }
      set { _prop_ValueCount.Value = value; }
    }

    #endregion

    #region property Median: float

    /// <summary>
    /// A kind of average.
    /// </summary>
    public virtual IValueProperty<float> _prop_Median
    {
      get
      {
        if (null == _m_prop_Median)
          _CreateProperty(_fieldID_Median, ref _m_prop_Median);

        return _m_prop_Median;
      }
      set { _m_prop_Median = value; }
    }
    private IValueProperty<float> _m_prop_Median;
    public float Median
    {
      get { return _prop_Median.Value; }
      set { _prop_Median.Value = value; }
    }

    #endregion

    #region property ShowUpperLimit: bool

    /// <summary>
    /// Show upper limit of Qmax.
    /// </summary>
    public virtual IValueProperty<bool> _prop_ShowUpperLimit
    {
      get
      {
        if (null == _m_prop_ShowUpperLimit)
          _CreateProperty(_fieldID_ShowUpperLimit, ref _m_prop_ShowUpperLimit);

        return _m_prop_ShowUpperLimit;
      }
      set { _m_prop_ShowUpperLimit = value; }
    }
    private IValueProperty<bool> _m_prop_ShowUpperLimit;
    /// <summary>
    /// The three Show flags and the two Percent values below are not read or written by Fill; they
    /// are carried as stored fields.
    /// </summary>
    public bool ShowUpperLimit
    {
      get { return _prop_ShowUpperLimit.Value; }
      set { _prop_ShowUpperLimit.Value = value; }
    }

    #endregion

    #region property ShowAverage: bool

    /// <summary>
    /// Show average of Qmax.
    /// </summary>
    public virtual IValueProperty<bool> _prop_ShowAverage
    {
      get
      {
        if (null == _m_prop_ShowAverage)
          _CreateProperty(_fieldID_ShowAverage, ref _m_prop_ShowAverage);

        return _m_prop_ShowAverage;
      }
      set { _m_prop_ShowAverage = value; }
    }
    private IValueProperty<bool> _m_prop_ShowAverage;
    public bool ShowAverage
    {
      get { return _prop_ShowAverage.Value; }
      set { _prop_ShowAverage.Value = value; }
    }

    #endregion

    #region property ShowAverageUpperLimit: bool

    /// <summary>
    /// Show average upper limit of Qmax.
    /// </summary>
    public virtual IValueProperty<bool> _prop_ShowAverageUpperLimit
    {
      get
      {
        if (null == _m_prop_ShowAverageUpperLimit)
          _CreateProperty(_fieldID_ShowAverageUpperLimit, ref _m_prop_ShowAverageUpperLimit);

        return _m_prop_ShowAverageUpperLimit;
      }
      set { _m_prop_ShowAverageUpperLimit = value; }
    }
    private IValueProperty<bool> _m_prop_ShowAverageUpperLimit;
    public bool ShowAverageUpperLimit
    {
      get { return _prop_ShowAverageUpperLimit.Value; }
      set { _prop_ShowAverageUpperLimit.Value = value; }
    }

    #endregion

    #region property MedianPercent: float

    /// <summary>
    /// Area value for median.
    /// </summary>
    public virtual IValueProperty<float> _prop_MedianPercent
    {
      get
      {
        if (null == _m_prop_MedianPercent)
          _CreateProperty(_fieldID_MedianPercent, ref _m_prop_MedianPercent);

        return _m_prop_MedianPercent;
      }
      set { _m_prop_MedianPercent = value; }
    }
    private IValueProperty<float> _m_prop_MedianPercent;
    public float MedianPercent
    {
      get { return _prop_MedianPercent.Value; }
      set { _prop_MedianPercent.Value = value; }
    }

    #endregion

    #region property MinimumPercent: float

    /// <summary>
    /// Area value for Qmax.
    /// </summary>
    public virtual IValueProperty<float> _prop_MinimumPercent
    {
      get
      {
        if (null == _m_prop_MinimumPercent)
          _CreateProperty(_fieldID_MinimumPercent, ref _m_prop_MinimumPercent);

        return _m_prop_MinimumPercent;
      }
      set { _m_prop_MinimumPercent = value; }
    }
    private IValueProperty<float> _m_prop_MinimumPercent;
    public float MinimumPercent
    {
      get { return _prop_MinimumPercent.Value; }
      set { _prop_MinimumPercent.Value = value; }
    }

    #endregion

    #endregion
  }
}
