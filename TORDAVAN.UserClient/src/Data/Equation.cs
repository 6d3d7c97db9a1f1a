/*
 * Holds an equation record as a ComplexValue: two ObjectID references named left and right
 * components, an ObjectID type, and two float values A and B. Each value lives in a property
 * object created lazily on first access through _CreateProperty under its field GUID, and the
 * plain accessors read and write that object's Value. The class only stores these values and
 * computes nothing from them.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Data
{
  public class Equation : VELNENEX.Core.ComplexValue
  {
    /// <summary>
    /// Each GUID is passed to _CreateProperty by the matching _prop_ accessor below.
    /// </summary>
    public static readonly Guid _fieldID_leftComponent = new Guid("909fddd5-06aa-4ed1-890e-58b7e4543047");
    public static readonly Guid _fieldID_EquationType = new Guid("159c162f-d535-4141-bdbb-dad28a642331");
    public static readonly Guid _fieldID_A = new Guid("86a5f045-8be3-44e6-8c76-3342bbf572ea");
    public static readonly Guid _fieldID_rightComponent = new Guid("f17e2dab-06ac-4fbd-b23a-79dc4b1e33c7");
    public static readonly Guid _fieldID_B = new Guid("56b34a34-365f-45bb-b3a0-9e73cf04ffae");
    private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_leftComponent;

    private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_EquationType;

    private VELNENEX.Core.IValueProperty<float> _m_prop_A;

    private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_rightComponent;

    private VELNENEX.Core.IValueProperty<float> _m_prop_B;

    public Equation(VELNENEX.Core.IComplexProperty parent)
      : base(parent)
    {
    }

    /// <summary>
    /// Adds no setup of its own. No property is created here, since each one is built on first
    /// access.
    /// </summary>
    public override void _Initialize()
    {
      base._Initialize();
    }
    /// <summary>
    /// Created on first read through _CreateProperty with its field GUID, and the cast to object
    /// makes the null test a reference check. The setter replaces the property object, so a later
    /// read returns whatever was assigned.
    /// </summary>
    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_leftComponent
    {
      get
      {
        if ((object)this._m_prop_leftComponent == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(Equation._fieldID_leftComponent, ref this._m_prop_leftComponent);
        return this._m_prop_leftComponent;
      }
      set => this._m_prop_leftComponent = value;
    }

    /// <summary>
    /// leftComponent and rightComponent store ObjectID references, and this class does not check
    /// that they point to anything.
    /// </summary>
    public VELNENEX.Core.ObjectID leftComponent
    {
      get => this._prop_leftComponent.Value;
      set => this._prop_leftComponent.Value = value;
    }
    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_EquationType
    {
      get
      {
        if ((object)this._m_prop_EquationType == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(Equation._fieldID_EquationType, ref this._m_prop_EquationType);
        return this._m_prop_EquationType;
      }
      set => this._m_prop_EquationType = value;
    }

    public VELNENEX.Core.ObjectID EquationType
    {
      get => this._prop_EquationType.Value;
      set => this._prop_EquationType.Value = value;
    }
    public virtual VELNENEX.Core.IValueProperty<float> _prop_A
    {
      get
      {
        if ((object)this._m_prop_A == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(Equation._fieldID_A, ref this._m_prop_A);
        return this._m_prop_A;
      }
      set => this._m_prop_A = value;
    }

    /// <summary>
    /// A and B are stored floats. Nothing in this class reads them or ties them to EquationType.
    /// </summary>
    public float A
    {
      get => this._prop_A.Value;
      set => this._prop_A.Value = value;
    }
    public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_rightComponent
    {
      get
      {
        if ((object)this._m_prop_rightComponent == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(Equation._fieldID_rightComponent, ref this._m_prop_rightComponent);
        return this._m_prop_rightComponent;
      }
      set => this._m_prop_rightComponent = value;
    }

    public VELNENEX.Core.ObjectID rightComponent
    {
      get => this._prop_rightComponent.Value;
      set => this._prop_rightComponent.Value = value;
    }
    public virtual VELNENEX.Core.IValueProperty<float> _prop_B
    {
      get
      {
        if ((object)this._m_prop_B == null)
          this._CreateProperty<VELNENEX.Core.IValueProperty<float>>(Equation._fieldID_B, ref this._m_prop_B);
        return this._m_prop_B;
      }
      set => this._m_prop_B = value;
    }

    public float B
    {
      get => this._prop_B.Value;
      set => this._prop_B.Value = value;
    }


  }
}
