using System;
using System.Collections.Generic;
using System.Windows.Controls;
using VELNENEX.Core;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using log4net;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Reports;


namespace TORDAVAN.UserClient.Commands
{
  /// <summary>
  /// implements "Stabilize" system command with additional element "Advance Delay" for LED control
  /// </summary>
  public class StabilizeLED : Stabilize
  {
    #region explicit structure of the class

		/// <summary>
		/// Stabilization with a lead-in time: Result1 is read when AdvanceTime has passed, Result2
		/// at the end.
		/// </summary>
		public readonly static ObjectID _ClassID = new ObjectID("d53d2f10-48b5-4b02-a7d8-c61cc7ae2c21");
		public const string _ClassIDString = "d53d2f10-48b5-4b02-a7d8-c61cc7ae2c21";
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="parent"></param>
		public StabilizeLED(IComplexProperty parent)
      : base(parent)
    {
      // -1 marks the first stop as not yet computed before preparation.
      m_FirstStop = -1;
    }
	  public override ObjectID ReportBaseClass
	  {
		  get { return (base.ReportBaseClass); }
	  }
	  public readonly static System.Guid _fieldID_AdvanceTime = new System.Guid("428f8fb9-1ef5-42cd-a245-7dc64ee8fc06");
	  public virtual IValueProperty<System.TimeSpan> _prop_AdvanceTime
	  {
		  get
		  {
			  if(_m_prop_AdvanceTime == null)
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
	  public readonly static System.Guid _fieldID_Result1 = new System.Guid("c16c5723-0ece-4dcb-85b2-39ea285aa781");
	  public virtual IValueProperty<System.Single> _prop_Result1
	  {
		  get
		  {
			  if(_m_prop_Result1 == null)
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
	  public readonly static System.Guid _fieldID_Result2 = new System.Guid("c2c62deb-e5b9-4f51-9018-207d259fc678");
	  public virtual IValueProperty<System.Single> _prop_Result2
	  {
		  get
		  {
			  if(_m_prop_Result2 == null)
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
	  #endregion
	  public override void Reset(HashSet<ObjectID> visited = null)
    {
      base.Reset(visited);
      Result1  = 0.0f; // Set back to allow ValidationRule
      Result2  = 0.0f; // Set back to allow ValidationRule
    }
    private int m_FirstStop;
		/// <summary>
		/// Laborator completing "StabilizeLED"
		/// </summary>
		/// <param name="labor"></param>
		protected override void _PrepareStabilization(ILaboratory labor)
		{
			base._PrepareStabilization(labor);
			//Report will be completed before stabilization measurement and complete at first result
			m_FirstStop = (int)Math.Floor((AdvanceTime.TotalMilliseconds + SampleMsecs * 0.5) / SampleMsecs) + 1;
			m_FirstStopDone = false;
		}
    private bool m_FirstStopDone;
    protected override void _PrepareBurninData()
    {
      base._PrepareBurninData();
      // Unlike the tolerance variants, the raw stop index is logged here without subtracting one.
      _burninData.IndexStart = m_FirstStop; // for support log-messages
    }
    /// <summary>
    /// Laborator completing "StabilizeLED"
    /// </summary>
    /// <param name="labor"></param>
    protected override void _FinalizeStabilization(ILaboratory labor)
    {
      base._FinalizeStabilization(labor);
      //Result1 must be set to receive while command is running also after dll has been terminated
      if (m_FirstStopDone == false)
      {
        Result1 = scopeMValue; // WARNING: implicit measurement if no goniometer exists !
      }
      //Result2 always set to receive while command is running also after dll has been terminated
      Result2 = scopeMValue;
    }
    protected override bool NextSingleMeasurement(TimeSpan donetime)
    {
      bool iend = base.NextSingleMeasurement(donetime);
      bool bVirtGon = false;
      if (m_labor != null && m_labor is VirtualGoniometer.VirtualGoniometer)
        bVirtGon = true;
      // Fires once, on the first sample at or past the lead-in index.
      if ((m_FirstStop <= Index) && (m_FirstStopDone == false))
      {
        if (bVirtGon == false)
        {
          // On a real device the reading runs later on the application thread; until then further
          // samples may pass this check again and post again.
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
