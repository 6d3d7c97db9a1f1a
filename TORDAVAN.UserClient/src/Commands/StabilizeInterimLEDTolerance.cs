/*
 * Adds an interim reading to LED tolerance stabilization. _PrepareStabilization turns InterimTime
 * into the sample index m_InterimStop. It also moves the start of the tolerance check to
 * ToleranceTime before InterimTime. NextSingleMeasurement copies scopeMValue into InterimResult
 * once Index reaches m_InterimStop, and _FinalizeStabilization fills InterimResult if that did not
 * happen. The two interim fields are shared by these methods and reset on each prepare.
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
  public class StabilizeInterimLEDTolerance : StabilizeLEDTolerance
  {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #region explicit structure of the class

    public new readonly static ObjectID _ClassID = new ObjectID("3e23347b-fa92-46bd-a9c7-95ab8bb74dd4");
    public new const string _ClassIDString = "3e23347b-fa92-46bd-a9c7-95ab8bb74dd4";
    /// <summary>
    /// Sample index at which InterimResult is taken; -1 until _PrepareStabilization computes it.
    /// </summary>
    private int m_InterimStop;
    /// <summary>
    /// Set once InterimResult has been captured for the current run.
    /// </summary>
    private bool m_InterimStopDone;
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="parent"></param>
    public StabilizeInterimLEDTolerance(IComplexProperty parent)
      : base(parent)
    {
      m_InterimStop = -1;
    }
    public override ObjectID ReportBaseClass
    {
      get { return (base.ReportBaseClass); }
    }
    public readonly static System.Guid _fieldID_InterimTime = new System.Guid("6514aabc-50cf-4192-af83-ad0dd95205fa");
    public virtual IValueProperty<System.TimeSpan> _prop_InterimTime
    {
      get
      {
        if (_m_prop_InterimTime == null)
          _CreateProperty<IValueProperty<System.TimeSpan>>(_fieldID_InterimTime, ref this._m_prop_InterimTime);
        return this._m_prop_InterimTime;
      }
      set
      {
        _m_prop_InterimTime = value;
      }
    }
    public System.TimeSpan InterimTime
    {
      get { return _prop_InterimTime.Value; }
      set { _prop_InterimTime.Value = value; }
    }
    public readonly static System.Guid _fieldID_InterimResult = new System.Guid("ea5000db-c4c2-4088-aebe-923139a49430");
    public virtual IValueProperty<System.Single> _prop_InterimResult
    {
      get
      {
        if (_m_prop_InterimResult == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_InterimResult, ref this._m_prop_InterimResult);
        return this._m_prop_InterimResult;
      }
      set
      {
        _m_prop_InterimResult = value;
      }
    }
    public System.Single InterimResult
    {
      get { return _prop_InterimResult.Value; }
      set { _prop_InterimResult.Value = value; }
    }
    public readonly static System.Guid _fieldID_InterimFactor = new System.Guid("09b58303-a426-46ac-809e-b1e48e861813");
    public virtual IValueProperty<System.Single> _prop_InterimFactor
    {
      get
      {
        if (_m_prop_InterimFactor == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_InterimFactor, ref this._m_prop_InterimFactor);
        return this._m_prop_InterimFactor;
      }
      set
      {
        _m_prop_InterimFactor = value;
      }
    }
    public System.Single InterimFactor
    {
      get { return _prop_InterimFactor.Value; }
      set { _prop_InterimFactor.Value = value; }
    }
    private IValueProperty<System.TimeSpan> _m_prop_InterimTime;
    private IValueProperty<float> _m_prop_InterimResult;
    private IValueProperty<float> _m_prop_InterimFactor;
    #endregion

    public override void Reset(HashSet<ObjectID> visited = null)
    {
      base.Reset(visited);
      //in addition to base class
      InterimResult = 0.0f; // Set back to allow ValidationRule
    }
    protected override void _PrepareStabilization(ILaboratory labor)
    {
      // The base call comes first because it sets m_FirstStop, which the clamp below uses, and
      // sets _toleranceStartIndex, which is overwritten here. InterimTime is rounded to whole
      // samples and one is added. For example, 1000 ms at SampleMsecs 100 gives floor(1050/100)+1
      // = 11.
      base._PrepareStabilization(labor);
      //InterimStopIndex is set parallel to AdvanceStopIndex
      //WARNING: Index auf erste Nutzmessung der Beendigungstoleranz bezogen
      m_InterimStop = (int)Math.Floor((InterimTime.TotalMilliseconds + SampleMsecs * 0.5) / SampleMsecs) + 1;
      m_InterimStopDone = false;
      //Startindex für Beendigungstoleranz
      //ToleranceTime bezieht sich auf Ende der InterimTime
      TimeSpan relToleranceTime = this.InterimTime.Subtract(ToleranceTime);
      // Example: InterimTime 1000 ms, ToleranceTime 300 ms and 100 ms samples give
      // floor(750/100)+1 = 8.
      _toleranceStartIndex = (int)Math.Floor((relToleranceTime.TotalMilliseconds + SampleMsecs * 0.5) / SampleMsecs) + 1;
      // The check never starts before the AdvanceTime index. This includes a negative difference
      // when ToleranceTime is longer than InterimTime.
      if (_toleranceStartIndex < m_FirstStop)
      {
        _toleranceStartIndex = m_FirstStop;
      }

    }
    protected override void _PrepareBurninData()
    {
      base._PrepareBurninData();
      // Stored one lower than m_InterimStop, the same way IndexStart is m_FirstStop - 1 in the
      // base class.
      _burninData.IndexInterim = m_InterimStop - 1; // for support log-messages
    }
    /// <summary>
    /// Laborator completing "StabilizeInterimLEDTolerance"
    /// </summary>
    /// <param name="labor"></param>
    protected override void _FinalizeStabilization(ILaboratory labor)
    {
      // Runs the base finalize first, which writes Result1 and Result2, before the interim value
      // is checked.
      base._FinalizeStabilization(labor);
      //InterimResult must be set to receive while command is running also after dll has been terminated
      if (m_InterimStopDone == false)
      {
        // Only reached when the run ended before a sample reached m_InterimStop, or before the
        // queued assignment ran.
        InterimResult = scopeMValue; // WARNING: implicit measurement if no goniometer exists !
      }
    }
    protected override bool NextSingleMeasurement(TimeSpan donetime)
    {
      // The base handles tolerance checking and Result1 for this sample first. Its end flag is
      // returned unchanged.
      bool iend = base.NextSingleMeasurement(donetime);
      bool bVirtGon = false;
      if (m_labor != null && m_labor is VirtualGoniometer.VirtualGoniometer)
        bVirtGon = true;
      if ((m_InterimStop <= Index) && (m_InterimStopDone == false))
      {
        // Away from a VirtualGoniometer, the assignment is queued through
        // _Application.BeginInvoke, and m_InterimStopDone is set only when that action runs. On a
        // VirtualGoniometer both happen at once.
        if (bVirtGon == false)
        {
          _Application.BeginInvoke((Action)(() =>
          {
            //fuer Timerausloesung blockweise Messung nachziehen
            InterimResult = scopeMValue;
            m_InterimStopDone = true;
          }));
        }
        else
        {
          //fuer Rechenlauf sofortige Messung
          InterimResult = scopeMValue;
          m_InterimStopDone = true;
        }
      }
      return iend;
    }
  }
}
