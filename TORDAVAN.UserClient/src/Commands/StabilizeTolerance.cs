/*
 * Adds an early end by tolerance to Stabilize. When ToleranceTime spans more than one sample, a
 * ToleranceChecker is built over that many samples with TolerancePerc. Each scopeMValue from
 * _toleranceStartIndex on is then fed to it. When Add returns true, the run is told to end and
 * _StabilizeCompleted is set. The checker exists only from a prepare that builds it until
 * finalize.
 */
using System;
using VELNENEX.Core;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using log4net;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
namespace TORDAVAN.UserClient.Commands
{
  public class StabilizeTolerance : Stabilize
  {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #region explicit structure of the class

    public readonly static ObjectID _ClassID = new ObjectID("1574cced-360c-4e81-98dc-e948a62f3361");
    /// <summary>
    /// Null except between a _PrepareStabilization that builds it and _FinalizeStabilization;
    /// NextSingleMeasurement skips it while null.
    /// </summary>
    private ToleranceChecker _toleranceChecker;
    /// <summary>
    /// Window length in samples; 0 when no checker is built.
    /// </summary>
    private int _toleranceSampleCount;
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="parent"></param>
    public StabilizeTolerance(IComplexProperty parent)
      : base(parent)
    {
      _toleranceChecker = null;
      // 0 means the check covers every sample unless a derived class moves the start.
      _toleranceStartIndex = 0;
    }
    public override ObjectID ReportBaseClass
    {
      get { return (base.ReportBaseClass); }
    }
    public readonly static System.Guid _fieldID_ToleranceTime = new System.Guid("899a4a02-bc37-451a-b182-82fa345469f3");
    public virtual IValueProperty<System.TimeSpan> _prop_ToleranceTime
    {
      get
      {
        if (_m_prop_ToleranceTime == null)
          _CreateProperty<IValueProperty<System.TimeSpan>>(_fieldID_ToleranceTime, ref this._m_prop_ToleranceTime);
        return this._m_prop_ToleranceTime;
      }
      set
      {
        _m_prop_ToleranceTime = value;
      }
    }
    public System.TimeSpan ToleranceTime
    {
      get { return _prop_ToleranceTime.Value; }
      set { _prop_ToleranceTime.Value = value; }
    }
    public readonly static System.Guid _fieldID_TolerancePerc = new System.Guid("3f2fb6a9-f576-475b-963e-ac694968678d");
    public virtual IValueProperty<System.Single> _prop_TolerancePerc
    {
      get
      {
        if (_m_prop_TolerancePerc == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_TolerancePerc, ref this._m_prop_TolerancePerc);
        return this._m_prop_TolerancePerc;
      }
      set
      {
        _m_prop_TolerancePerc = value;
      }
    }
    public System.Single TolerancePerc
    {
      get { return _prop_TolerancePerc.Value; }
      set { _prop_TolerancePerc.Value = value; }
    }
    private IValueProperty<System.TimeSpan> _m_prop_ToleranceTime;
    private IValueProperty<float> _m_prop_TolerancePerc;
    #endregion
    protected int _toleranceStartIndex;
    protected override void _PrepareStabilization(ILaboratory labor)
    {
      // Reset first, so _PrepareBurninData reports 0 when no checker is built.
      _toleranceSampleCount = 0;
      // SampleMsecs must be positive, which also keeps the division below from dividing by zero.
      // ToleranceTime must be longer than one sample.
      if (0 < SampleMsecs)
      {
        if (SampleMsecs < ToleranceTime.TotalMilliseconds)
        {
          // Example: ToleranceTime 1000 ms at SampleMsecs 200 gives floor(1100/200)+1 = 6 samples.
          _toleranceSampleCount = (int)Math.Floor((ToleranceTime.TotalMilliseconds + SampleMsecs * 0.5) / SampleMsecs) + 1;
          _toleranceChecker = new ToleranceChecker(_toleranceSampleCount, TolerancePerc, true);
        }
      }
      // The base call comes after the checker is built.
      base._PrepareStabilization(labor);
    }
    protected override void _PrepareBurninData()
    {
      base._PrepareBurninData();
      _burninData.TolerancePerc = TolerancePerc; // for support log-messages
      // Stays -1 until NextSingleMeasurement copies the checker's ToleranceIndex.
      _burninData.ToleranceIndex = -1;
      _burninData.ToleranceCount = _toleranceSampleCount;
    }
    /// <summary>
    /// Laborator completing "StabilizeTolerance"
    /// </summary>
    /// <param name="labor"></param>
    protected override void _FinalizeStabilization(ILaboratory labor)
    {
      base._FinalizeStabilization(labor);
      // Dropped after the base finalize, so no further sample reaches it.
      _toleranceChecker=null;
    }
    protected override bool NextSingleMeasurement(TimeSpan donetime)
    {
      bool iend = base.NextSingleMeasurement(donetime);
      if ((_toleranceStartIndex <= Index) && (_toleranceChecker != null))
      {
        // Add is called only when the base has not already ended the run. A true result ends the
        // run and marks it completed.
        if ((iend == false) && (_toleranceChecker.Add(scopeMValue)))
        {
          iend = true;
          _StabilizeCompleted=true;
        }
        // Log data is updated for every sample in range, including the one that ends the run.
        _burninData.ToleranceIndex = _toleranceChecker.ToleranceIndex;
        _burninData.ToleranceMedian = _toleranceChecker.MidRange;
      }
      return iend;
    }
  }
}
