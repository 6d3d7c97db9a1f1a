/*
 * Adds an advance delay to tolerance stabilization. AdvanceTime becomes the sample index
 * m_FirstStop; the tolerance check starts there and Result1 is taken there. NextSingleMeasurement
 * records Result1 once Index reaches m_FirstStop. _FinalizeStabilization fills Result1 if it was
 * not recorded and always sets Result2 to the current scopeMValue. Reset clears both. m_FirstStop
 * has a private setter, so derived classes can read it but not change it.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core;
using System.Windows.Threading;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using log4net;

namespace TORDAVAN.UserClient.Commands
{
  public class StabilizeLEDTolerance : StabilizeTolerance
  {
    public readonly static ObjectID _ClassID = new ObjectID("7c018bfe-1655-4b20-bcc6-9aee326b6370");
    public const string _ClassIDString = "7c018bfe-1655-4b20-bcc6-9aee326b6370";

    /// <summary>
    /// -1 until _PrepareStabilization computes it from AdvanceTime.
    /// </summary>
    protected int m_FirstStop { get; private set; }
    public readonly static System.Guid _fieldID_AdvanceTime = new System.Guid("749edf5f-ec20-4388-8659-86b87857ce52");
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="parent"></param>
    public StabilizeLEDTolerance(IComplexProperty parent)
      : base(parent)
    {
      m_FirstStop = -1;
    }
    public override ObjectID ReportBaseClass
    {
      get { return (base.ReportBaseClass); }
    }
    public virtual IValueProperty<System.TimeSpan> _prop_AdvanceTime
    {
      get
      {
        if (_m_prop_AdvanceTime == null)
          _CreateProperty<IValueProperty<System.TimeSpan>>(_fieldID_AdvanceTime, ref this._m_prop_AdvanceTime);
        return this._m_prop_AdvanceTime;
      }
      set
      {
        _m_prop_AdvanceTime = value;
      }
    }
    public System.TimeSpan AdvanceTime
    {
      get { return _prop_AdvanceTime.Value; }
      set { _prop_AdvanceTime.Value = value; }
    }
    public readonly static System.Guid _fieldID_Result1 = new System.Guid("8ad464db-a87a-4f76-ab5e-b27dce9ac8f3");
    public virtual IValueProperty<System.Single> _prop_Result1
    {
      get
      {
        if (_m_prop_Result1 == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_Result1, ref this._m_prop_Result1);
        return this._m_prop_Result1;
      }
      set
      {
        _m_prop_Result1 = value;
      }
    }
    public System.Single Result1
    {
      get { return _prop_Result1.Value; }
      set { _prop_Result1.Value = value; }
    }
    public readonly static System.Guid _fieldID_Result2 = new System.Guid("9db7972b-6ce5-48cc-9c4a-c356801f1e51");
    public virtual IValueProperty<System.Single> _prop_Result2
    {
      get
      {
        if (_m_prop_Result2 == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_Result2, ref this._m_prop_Result2);
        return this._m_prop_Result2;
      }
      set
      {
        _m_prop_Result2 = value;
      }
    }
    public System.Single Result2
    {
      get { return _prop_Result2.Value; }
      set { _prop_Result2.Value = value; }
    }
    private IValueProperty<System.TimeSpan> _m_prop_AdvanceTime;
    private IValueProperty<float> _m_prop_Result1;
    private IValueProperty<float> _m_prop_Result2;
    public override void Reset(HashSet<ObjectID> visited = null)
    {
      base.Reset(visited);
      //in addition to base class
      Result1 = 0.0f; // Set back to allow ValidationRule
      Result2 = 0.0f; // Set back to allow ValidationRule
    }
    protected override void _PrepareStabilization(ILaboratory labor)
    {
      // The base runs first, so StabilizeTolerance builds its checker and sets
      // _toleranceStartIndex before both are used here.
      base._PrepareStabilization(labor);
      //Report will be completed before stabilization measurement and complete at first result
      m_FirstStop = (int)Math.Floor((AdvanceTime.TotalMilliseconds + SampleMsecs * 0.5 ) / SampleMsecs) + 1;
      m_FirstStopDone = false;
      // Tolerance samples are fed only from m_FirstStop on. For example, AdvanceTime 2000 ms with
      // SampleMsecs 250 gives floor(2125/250)+1 = 9.
      _toleranceStartIndex = m_FirstStop;
    }
    private bool m_FirstStopDone;
    protected override void _PrepareBurninData()
    {
      base._PrepareBurninData();
      // Logged as one less than m_FirstStop.
      _burninData.IndexStart = m_FirstStop - 1; // for support log-messages
    }
    /// <summary>
    /// Laborator completing "StabilizeLEDTolerance"
    /// </summary>
    /// <param name="labor"></param>
    protected override void _FinalizeStabilization(ILaboratory labor)
    {
      // The base finalize comes first and drops the tolerance checker before the results are
      // written.
      base._FinalizeStabilization(labor);
      //Result1 must be set to receive while command is running also after dll has been terminated
      if (m_FirstStopDone == false)
      {
        // Reached when the run ended before Index reached m_FirstStop, or before the queued
        // assignment ran.
        Result1 = scopeMValue; // WARNING: implicit measurement if no goniometer exists !
      }
      //Result2 always set to receive while command is running also after dll has been terminated
      Result2 = scopeMValue;
    }
    protected override bool NextSingleMeasurement(TimeSpan donetime)
    {
      // The base checks tolerance for this sample first, and its end flag is passed through
      // unchanged.
      bool iend = base.NextSingleMeasurement(donetime);
      bool bVirtGon = false;
      if (m_labor != null && m_labor is VirtualGoniometer.VirtualGoniometer)
        bVirtGon = true;
      if ((m_FirstStop <= Index) && (m_FirstStopDone == false))
      {
        // Away from a VirtualGoniometer, Result1 is assigned through _Application.BeginInvoke, and
        // m_FirstStopDone becomes true only when that action runs. On a VirtualGoniometer both are
        // set at once.
        if (bVirtGon == false)
        {
          _Application.BeginInvoke((Action)(() =>
            {
              //fuer Timerausloesung blockweise Messung nachziehen
              Result1 = scopeMValue;
              m_FirstStopDone = true;
            }));
        }
        else
        {
          //fuer Rechenlauf sofortige Messung
          Result1 = scopeMValue;
          m_FirstStopDone = true;
        }
      }
      return iend;
    }
  }
}
