/*
 * Declares an elliptical test region on top of TestRegion, adding two shape parameters and
 * horizontal and vertical stretch values as persisted fields. As in the base class, each field is
 * bound lazily from its field GUID on first access. No geometry is computed here.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ICAO
{
  public class TestEllipsis : TestRegion
  {
    #region Constants

    /// <summary>
    /// The new modifier hides TestRegion's constant. Code that refers to
    /// TestEllipsis._ClassIDString gets this value, while TestRegion._ClassIDString keeps its own.
    /// </summary>
    public new const string _ClassIDString = "e82cf44a-b891-4c89-a5be-0a875faa8381";
    /// <summary>
    /// Built from this class's string, so it differs from the base class identity.
    /// </summary>
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    public static readonly Guid _fieldID_ParameterA = new Guid("498f4c66-df25-4a53-b531-745118c66531");
    public static readonly Guid _fieldID_ParameterB = new Guid("ab0a1f18-78e3-4d88-8fd9-3a1fb54024d4");
    public static readonly Guid _fieldID_StretchH = new Guid("70c10a89-917e-4e1d-9fd8-f73a94c40c43");
    public static readonly Guid _fieldID_StretchV = new Guid("c2194683-cd0d-4174-a5db-9fd0cc3ac52d");

    #endregion

    public TestEllipsis(IComplexProperty parent) : base(parent)
    {
    }

    #region Properties

    #region property ParameterA: float

    /// <summary>
    /// The “p” ellipse parameter
    /// </summary>
    public virtual IValueProperty<float> _prop_ParameterA
    {
      get
      {
        // Created only when first read. Later reads return the same object until the setter
        // replaces it.
        if (null == _m_prop_ParameterA)
          _CreateProperty(_fieldID_ParameterA, ref _m_prop_ParameterA);

        return _m_prop_ParameterA;
      }
      set { _m_prop_ParameterA = value; }
    }
    private IValueProperty<float> _m_prop_ParameterA;
    public float ParameterA
    {
      // Reads and writes pass straight to the property's Value, so every access goes through the
      // lazily created object.
      get { return _prop_ParameterA.Value; }
      set { _prop_ParameterA.Value = value; }
    }

    #endregion

    #region property ParameterB: float

    /// <summary>
    /// The “q” ellipse parameter
    /// </summary>
    public virtual IValueProperty<float> _prop_ParameterB
    {
      get
      {
        if (null == _m_prop_ParameterB)
          _CreateProperty(_fieldID_ParameterB, ref _m_prop_ParameterB);

        return _m_prop_ParameterB;
      }
      set { _m_prop_ParameterB = value; }
    }
    private IValueProperty<float> _m_prop_ParameterB;
    public float ParameterB
    {
      get { return _prop_ParameterB.Value; }
      set { _prop_ParameterB.Value = value; }
    }

    #endregion

    #region property StretchH: float

    /// <summary>
    /// The ellipse horizontal radius.
    /// </summary>
    public virtual IValueProperty<float> _prop_StretchH
    {
      get
      {
        if (null == _m_prop_StretchH)
          _CreateProperty(_fieldID_StretchH, ref _m_prop_StretchH);

        return _m_prop_StretchH;
      }
      set { _m_prop_StretchH = value; }
    }
    private IValueProperty<float> _m_prop_StretchH;
    /// <summary>
    /// StretchH and StretchV are stored separately, so the two radii can differ. Nothing here ties
    /// them to ParameterA or ParameterB.
    /// </summary>
    public float StretchH
    {
      get { return _prop_StretchH.Value; }
      set { _prop_StretchH.Value = value; }
    }

    #endregion

    #region property StretchV: float

    /// <summary>
    /// The ellipse vertical radius.
    /// </summary>
    public virtual IValueProperty<float> _prop_StretchV
    {
      get
      {
        if (null == _m_prop_StretchV)
          _CreateProperty(_fieldID_StretchV, ref _m_prop_StretchV);

        return _m_prop_StretchV;
      }
      set { _m_prop_StretchV = value; }
    }
    private IValueProperty<float> _m_prop_StretchV;
    public float StretchV
    {
      get { return _prop_StretchV.Value; }
      set { _prop_StretchV.Value = value; }
    }

    #endregion

    #endregion
  }
}
