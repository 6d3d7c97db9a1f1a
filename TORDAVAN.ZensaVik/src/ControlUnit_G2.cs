/*
 * Drives the second-generation control unit through an IOAdapter. It positions two goniometer
 * axes, runs scans and speed measurements, switches eight lamp multiplexer outputs and four
 * relays, and decodes the single status byte the unit reports. The movement methods share one
 * pattern: check the unit status, set Running and reset PositionDone, then loop over two steps,
 * reading the photometer result (which refreshes the axis positions) and stepping each axis, until
 * no axis reports further travel. Afterwards they recheck the status, stop the axes smoothly if
 * FullStop was raised, and set PositionDone. When the photometer is a PhotometerUnit_G2, it also
 * receives step sizes and axis inversion from this class.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
	/// <summary>
	/// ControlUnit_G2 contains the information and methods for version 2 of the
	/// ELVIFEN's electronics. Most of the functionality is in this class and the
	/// subclasses.
	/// </summary>
	public class ControlUnit_G2 : ControlUnit
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Locates one lamp multiplexer output inside the two command bytes built by _SetLampMux:
		/// ByteIndex picks the byte and BitMask the bit that is ORed into it.
		/// </summary>
		private struct MuxBit	// Used in the following array.
		{
			public   int ByteIndex;
			public byte BitMask;
		}
		/// <summary>
		/// Indexed by lamp number and filled in the constructor for the eight outputs.
		/// </summary>
		private MuxBit[] MuxBits;
		/// <summary>
		/// Last requested state of the four relays; every relay call writes all four from this
		/// array.
		/// </summary>
		private bool[] m_Relays;

		// These constants are defined by the G2 ELVIFEN's Control Unit firmware
		// responses.
 		private const byte CtrlUnit_Ok          = 0x01;
 		private const byte CtrlUnit_SwitchStop  = 0x02;
 		private const byte CtrlUnit_SwitchManual= 0x03;
		/// <summary>
		/// CtrlUnit_MultiPlexer and CtrlUnit_TeleControlOn share bit 0x04: status decoding masks
		/// this bit out, while _CheckMux reads it as a multiplexer error flag.
		/// </summary>
		private const byte CtrlUnit_MultiPlexer = 0x04;
		private const byte CtrlUnit_TeleControlOn = 0x04;
		private const byte CtrlUnit_XPowerOff   = 0x08;
		private const byte CtrlUnit_YEnd        = 0x20;
		private const byte CtrlUnit_XEnd        = 0x10;
		/// <summary>
		/// 0x30 is the X and Y end bits together; _CheckCtrlUnit(int) tests for this exact value
		/// before the single end bits, so a status of 0x30 is reported as XYPowerOff rather than X
		/// at End.
		/// </summary>
		private const byte CtrlUnit_XYPowerOff  = 0x30;
		private const byte CtrlUnit_YPowerOff   = 0x80; 

        /// <summary>
        /// After bit 0x04 is masked out, a status byte equal to CtrlUnit_CodeBase is treated like
        /// CtrlUnit_Ok, as no error.
        /// </summary>
        private const byte CtrlUnit_CodeBase    = 0x00;
        /// <summary>
        /// Base codes handed to the X and Y axis objects.
        /// </summary>
        private const byte CtrlUnit_X_Base      = 0x00;
        private const byte CtrlUnit_Y_Base      = 0x20;
		/// <summary>
		/// Command bytes whose low four bits carry the output flags, e.g. CtrlUnit_Muxe2 with bit2
		/// gives 0x62.
		/// </summary>
		private const byte CtrlUnit_Relay       = 0x40;
		private const byte CtrlUnit_Muxe1       = 0x50;
		private const byte CtrlUnit_Muxe2       = 0x60;

		private const byte bit1 = 1 << 0;
		private const byte bit2 = 1 << 1;
		private const byte bit3 = 1 << 2;
		private const byte bit4 = 1 << 3;
		/// <summary>
		/// Travel limits: a target must lie in (minimum, maximum], so the minimum itself is
		/// refused; when the minimum is not below the maximum, no limit is checked at all.
		/// </summary>
		private readonly float Xminimum;
		private readonly float Xmaximum;
		private readonly float Yminimum;
		private readonly float Ymaximum;
		
		/// <summary>
		/// Null when the photometer passed in is not a PhotometerUnit_G2; step-size forwarding is
		/// then skipped.
		/// </summary>
		private PhotometerUnit_G2 m_PhotometerUnit_G2;

        /// <summary>
        /// Creates both axes with their base codes and limits and routes their SetStepExtern events
        /// to _SetStep. It also lays out the lamp outputs: lamps 0 to 3 use bits 0x01 to 0x08 of
        /// the first multiplexer byte, and lamps 4 to 7 use the same bits of the second.
        /// </summary>
        public ControlUnit_G2(IOAdapter myAdapter, PhotometerUnit photometerunit
            , float[] Xdiff, float Xmin, float Xmax
            , float[] Ydiff, float Ymin, float Ymax  )
            : base(myAdapter, photometerunit)
        {
        	Xminimum = Xmin;
        	Xmaximum = Xmax;
        	Yminimum = Ymin;
        	Ymaximum = Ymax;
			
		    m_XAxis = new GonioAxisG2("X", this, CtrlUnit_X_Base, GonioAxis.Orientation.X, Xdiff, Xmin, Xmax);
		    m_YAxis = new GonioAxisG2("Y", this, CtrlUnit_Y_Base, GonioAxis.Orientation.Y, Ydiff, Ymin, Ymax);

            m_XAxis.SetStepExtern += new SetStepExternEventHandler(_SetStep);
            m_YAxis.SetStepExtern += new SetStepExternEventHandler(_SetStep);

            m_Relays      = new bool[4];
                   
            m_LampMuxCount = 8;
            MuxBits = new MuxBit[m_LampMuxCount];
            MuxBits[0].ByteIndex = 0;
            MuxBits[0].BitMask   = bit1;
            MuxBits[1].ByteIndex = 0;
            MuxBits[1].BitMask   = bit2;
            MuxBits[2].ByteIndex = 0;
            MuxBits[2].BitMask   = bit3;
            MuxBits[3].ByteIndex = 0;
            MuxBits[3].BitMask   = bit4;
            MuxBits[4].ByteIndex = 1;
            MuxBits[4].BitMask   = bit1;
            MuxBits[5].ByteIndex = 1;
            MuxBits[5].BitMask   = bit2;
            MuxBits[6].ByteIndex = 1;
            MuxBits[6].BitMask   = bit3;
            MuxBits[7].ByteIndex = 1;
            MuxBits[7].BitMask   = bit4;
            // LampMuxState keeps the last requested output of each lamp, so _SetLampMux can change
            // only the lamps selected by its mask.
            LampMuxState   = new bool[m_LampMuxCount];
            
            m_PhotometerUnit_G2 = photometerunit as PhotometerUnit_G2;
        }
		/// <summary>
		/// Forwards an axis step-size request to the photometer; does nothing for other photometer
		/// types.
		/// </summary>
		public override void _SetStep( bool vertical, int stepsize )
		{
			if (m_PhotometerUnit_G2 != null)
			{
				m_PhotometerUnit_G2._SetStep(vertical, stepsize);
			}
		}

        /// <summary>
        /// Applies the inversion in the base class first, then passes the same flags to the
        /// photometer when it is a PhotometerUnit_G2.
        /// </summary>
        public override void _SetInvertXY(bool invertX, bool invertY)
        {
            base._SetInvertXY(invertX, invertY);
            PhotometerUnit_G2 photometerunit_G2 = m_photometerUnit as PhotometerUnit_G2;
            if (photometerunit_G2 != null)
            {
                photometerunit_G2._SetInvertXY(invertX, invertY);
            }
        }

        /// <summary>
        /// _ReadDeviceResult reads the currently displayed and obtainable result
        /// </summary>
        /// <remarks>For the G2 Electronics, this routine obtains the result from the
        /// PhotometerUnit_G2.
        /// </remarks>
		public override int _ReadDeviceResult()
		{
		    // Each call copies X, Y and E from the photometer's latest ResultPoint into the axes
		    // and Eval, which is how the movement loops learn where the axes are. Callers compare
		    // the returned Status with PhotometerUnit.PhResult_Ok.
		    if (_DoAbort())
		        return (int)ControlUnit.ControlCodes.Aborted;

		    ResultPoint res = m_photometerUnit._GetResult() as ResultPoint;

		    // A result of another type, or none, yields 99, which the loops treat as not ok, so
		    // they end.
		    if (res == null) {
		        return 99;
		    }

		    m_XAxis.Position = res.X;
		    m_YAxis.Position = res.Y;
		    Eval = res.E;

		    return res.Status;
		}
		/// <summary>
		/// Moves only the X axis to x and returns a control code. A target outside the limits is
		/// rejected before any I/O: with limits -90 and 90, x = -90 is refused and x = 90 is
		/// accepted.
		/// </summary>
		public override int _GoToX( float x )
		{
			if( Xminimum < Xmaximum )
			{
				if(x<=Xminimum || Xmaximum<x )
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
			}
			m_Status = _CheckCtrlUnit();
			if( m_Status == CtrlUnit_Ok )
			{
				Running = true;	// abort-possible
				// PositionDone stays reset for the whole move and is set again at the end of this
				// block.
				PositionDone.Reset();

				bool finished = false;
				m_XAxis.FirstMove = true;
				// finished is set true at the start of each pass, so the loop ends both when
				// Moveto reports no further travel and when the result read is not ok. The 10 ms
				// sleep paces the polling.
				while(!finished)
				{
				    finished = true;

                    if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				    {
				        if (m_XAxis.Moveto(x)) finished = false;
				        Thread.Sleep(10);
				    }
				}

				// An abort takes precedence over the status check and raises FullStop, so the axis
				// is stopped smoothly below.
				if( _DoAbort() )
				{
					FullStop = true;
					m_Status = (int)ControlUnit.ControlCodes.Aborted;
				}
				else
				{
				    m_Status = _CheckCtrlUnit();

				    if (m_Status == CtrlUnit_Ok)
				    {
				        // An axis that reports NotMoving after the loop while the unit status is
				        // ok is reported as XEndReached.
				        if (m_XAxis.NotMoving)
				            m_Status = (int)ControlUnit.ControlCodes.XEndReached;
				    }
				}
                if (FullStop)
                {
                    m_XAxis.StopSmooth();
                    FullStop = false;
                }

				// Point data is prepared only for a move that ends with an ok status.
				if( m_Status == CtrlUnit_Ok )
				{
					_m_PreparePointData();
				}
				Running = false;
				PositionDone.Set();
			}
			return m_Status;
		}
		/// <summary>
		/// Same sequence as _GoToX, applied to the Y axis and its limits.
		/// </summary>
		public override int _GoToY( float y )
		{
			if( Yminimum < Ymaximum )
			{
				if(y<=Yminimum || Ymaximum<y )
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
			}
			m_Status = _CheckCtrlUnit();
			if( m_Status == CtrlUnit_Ok )
			{
				Running = true;	// abort-possible
				PositionDone.Reset();

				bool finished = false;
				m_YAxis.FirstMove = true;
				while(!finished)
				{
				    finished = true;

                    if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				    {
				        if (m_YAxis.Moveto(y)) finished = false;
				        Thread.Sleep(10);
				    }
				}

				if( _DoAbort() )
				{
					FullStop = true;
					m_Status = (int)ControlUnit.ControlCodes.Aborted;
				}
				else
				{
				    m_Status = _CheckCtrlUnit();

				    if (m_Status == CtrlUnit_Ok)
				    {
				        if (m_YAxis.NotMoving)
				            m_Status = (int)ControlUnit.ControlCodes.YEndReached;
				    }
				}
                if (FullStop)
                {
                    m_YAxis.StopSmooth();
                    FullStop = false;
                }

				if( m_Status == CtrlUnit_Ok )
				{
					_m_PreparePointData();
				}
				Running = false;
				PositionDone.Set();
			}
			return m_Status;
		}
		/// <summary>
		/// Moves both axes together: each pass steps X and then Y, and the loop goes on while
		/// either axis still reports travel. Both targets are range-checked first, and each
		/// out-of-range case returns XOutOfRange.
		/// </summary>
		public override int _GoTo( float x, float y )
		{
            if (Xminimum < Xmaximum)
            {
            	if(x<=Xminimum || Xmaximum<x)
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
            }
            if (Yminimum < Ymaximum)
            {
            	if(y<=Yminimum || Ymaximum<y)
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
            }

			m_Status = _CheckCtrlUnit();
			if( m_Status == CtrlUnit_Ok )
			{
				Running = true;	// abort-possible
				PositionDone.Reset();
			
				bool finished = false;
				m_XAxis.FirstMove = true;
				while(!finished)
				{
				    finished = true;

				    if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				    {
				        if (m_XAxis.Moveto(x)) finished = false;
				        if (m_YAxis.Moveto(y)) finished = false;
				        Thread.Sleep(10);
				    }
				}

				if( _DoAbort() )
				{
					FullStop = true;
					m_Status = (int)ControlUnit.ControlCodes.Aborted;
				}
				else
				{
					m_Status = _CheckCtrlUnit();
					if( m_Status == CtrlUnit_Ok )
					{
						// When both axes report NotMoving, the result is YEndReached because it is
						// assigned last.
						if( m_XAxis.NotMoving )
							m_Status = (int)ControlUnit.ControlCodes.XEndReached;
						if( m_YAxis.NotMoving )
							m_Status = (int)ControlUnit.ControlCodes.YEndReached;
					}
				}
				// After an abort, both axes are stopped smoothly.
				if( FullStop )
				{
					m_XAxis.StopSmooth();
					m_YAxis.StopSmooth();
					FullStop = false;
				}

				if( m_Status == CtrlUnit_Ok )
				{
					_m_PreparePointData();
				}
				Running = false;
				PositionDone.Set();
			}
			return m_Status;
		}

		/// <summary>
		/// Sweeps the main axis at the given speed from a point before the scan start to a point
		/// past its stop, while the orthogonal axis is held on the scan line and the scanner
		/// records. It checks h, v and the end point 'to' against the axis limits and leaves the
		/// rest of the setup to base._Scan. It then approaches the start, sweeps, stops and builds
		/// Elist.
		/// </summary>
		public override int _Scan( float h, float v, float to
                                 , float step, bool vertical, int speed, IScanDevice measuredevice )
		{
			if( Xminimum < Xmaximum )
			{
				if(h<=Xminimum || Xmaximum<h )
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
			}
			if( Yminimum < Ymaximum )
			{
				if(v<=Yminimum || Ymaximum<v )
				{
					return (int)ControlUnit.ControlCodes.XOutOfRange;
				}
			}
			if( vertical )
			{
				if( Yminimum < Ymaximum )
				{
					if( to<=Yminimum || Ymaximum<to )
					{
						return (int)ControlUnit.ControlCodes.XOutOfRange;
					}
				}
			}
			else
			{
				if( Xminimum < Xmaximum )
				{
					if( to<=Xminimum || Xmaximum<to )
					{
						return (int)ControlUnit.ControlCodes.XOutOfRange;
					}
				}
			}

			// Results are collected by measuredevice, or by the photometer when none is given.
			IScanDevice scanner = measuredevice;
			if( scanner == null )
				scanner = m_photometerUnit;

			// Listeners are told that the scan has started before setup, and that it has stopped
			// if setup fails; in that case nothing else runs.
			OnScanStateChanged( true );

			m_Status = base._Scan( h, v, to, step, vertical, speed, measuredevice );
			if( m_Status != CtrlUnit_Ok )
				OnScanStateChanged( false );
			if( m_Status == CtrlUnit_Ok )
			{
				float ScanEnd   = ScanStart;
				float ScanLimit = ScanStop;

				// Direction is +1 when the sweep runs toward larger positions and -1 otherwise; it
				// scales the overtravel below and is passed to the scanner.
				if( ScanEnd < ScanLimit )
					Direction =  + 1;
				else
					Direction =  - 1;

				bool scaninit;
				float accel = 1.0f;
				// accel is the overtravel added on each side of the scan range: HRamp[speed] for a
				// valid speed, 1.0 otherwise.
				if( 0 <= speed && speed < HRamp.Length ) accel = HRamp[speed];

				float hdiff = mainaxis.Diff( speed );	// Travel while changing speed
				float hlimit = (float)Math.Abs(ScanLimit - ScanEnd) - hdiff;	// travel with max. speed 
				// When the range is shorter than the distance needed to change speed, the
				// shortfall is added to the overtravel. Example: start 0, stop 2, HRamp 0.5 and
				// Diff 3 give hlimit = -1 and accel = 1.5, so the sweep runs from -1.5 to 3.5.
				if( hlimit < 0.0f )
				{
					accel -= hlimit;	// hlimit is negative, will be added
				}

				ScanEnd   -= Direction * accel;
				ScanLimit += Direction * accel;

				// The requested step is rounded down to one of three step codes sent to the
				// photometer, and ScanStep is set to match; e.g. 0.1 is below 0.25, giving code 2
				// and ScanStep 0.05.
				int gE1ScanStep;
				if( this.ScanStep < 0.05f )
				{	// 36"
					gE1ScanStep = 1;
					this.ScanStep = 0.01f;
				}
				else if( this.ScanStep < 0.25f )
				{	// 3 Minuten
					gE1ScanStep = 2;
					this.ScanStep = 0.05f;
				}
				else
				{
					gE1ScanStep = 3;	// 15 Minuten
					this.ScanStep = 0.25f;
				}

				PositionDone.Reset();
				Running = true;	// abort-possible

				// Both axes get step code 0 while they are being positioned; the scan's own code
				// is sent only once the sweep has started.
				if( m_PhotometerUnit_G2 != null )
				{
					m_PhotometerUnit_G2._SetStep( /* isvertical */ false, 0/* 36" */ );
					m_PhotometerUnit_G2._SetStep( /* isvertical */ true,  0/* 36" */ );
				}

				scaninit = true;
                // scaninit is true when the main axis already lies at or before the approach point
                // in the sweep direction; otherwise a fast move toward that point is started. A
                // failed result read clears Running and skips the positioning loop.
                if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				{
                    if (ScanEnd < ScanLimit)
                        scaninit = mainaxis.Position <= ScanEnd;
                    else
                        scaninit = ScanEnd <= mainaxis.Position;
					if( ! scaninit )
						mainaxis.StartFast( ScanEnd );
				}
				else Running = false;

				bool scancomplete = !Running;	// idle ...
				// Each pass moves the orthogonal axis toward ScanAt and, when needed, the main
				// axis toward the approach point. The loop ends on the first pass in which neither
				// axis reports further travel, or when the read fails or Running is false.
				while(!scancomplete)
				{
					scancomplete = true;

                    if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok && Running)
                    {
			            // First move ortho-axis while main-axis is at its initial point
			            if( orthaxis.Moveto( ScanAt ) )
    						scancomplete = false;
			            if( ! scaninit )	// again move to initial point, with 'fine' motion
			            {
				            if( mainaxis.MovetoFast( ScanEnd ) )
					            scancomplete = false;
			            }
                    }
					Thread.Sleep(10);
				}

				orthaxis.StopSmooth();
				if( FullStop )
				{
					mainaxis.StopSmooth();
				}

				if( Running )
				{
                    // Wait for about 100 msec before measuring the initial point
                    Thread.Sleep(100);
                    mainaxis.StopSmooth();
				}

				// Show the Initial Point in Display
				float x,y;
				if( vertical )
				{
					x = orthaxis.Position;
					y = mainaxis.Position;
				}
				else
				{
					x = mainaxis.Position;
					y = orthaxis.Position;
				}
				// The position shown is the one refreshed by the last result read, mapped back to
				// x and y according to the scan orientation.
				_ShowPosition( new ResultPoint( 1, m_PhotometerUnit_G2.TestDistance, m_PhotometerUnit_G2.ResultUnit, x, y, m_PhotometerUnit_G2.Eval , m_PhotometerUnit_G2.InvalidE) );
				if( _DoAbort() )
				{
					Running = false;
				}

				if( Running )
				{	// Wait for about 100 msec before measuring the initial point
					Thread.Sleep( 100 );
					// The sweep starts with the requested speed as its maximum and heads for
					// ScanLimit, past the scan stop.
					if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
					{
						mainaxis.SetMaxSpeed( speed );
						mainaxis.StartFast( ScanLimit );
					}
					else Running = false;
				}

				// wait until scanning is done ...
				if( ! _DoAbort() )
				{
					// The main axis's step code is sent only after the sweep has started, and only
					// if there has been no abort.
					if( m_PhotometerUnit_G2 != null )
					{
						m_PhotometerUnit_G2._SetStep( vertical, gE1ScanStep );
					}
				}

				scancomplete = ! Running || _DoAbort();
				// Scanning is switched on in the scanner for the sweep and off again right after
				// it, whatever ended the loop.
				scanner._SetScan( true, Direction, vertical );
				while(!scancomplete)
				{
					// The loop ends on an abort, on a failed read, when Running is false, or when
					// the main axis reports that it has reached ScanLimit.
					if( ! _DoAbort() )
					{
						scancomplete = true;
                        if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok && Running)
						{
							// The result must be grabbed before moving to the next position
							// This way we get the right relation between the measured item
							// and the actual position. A TSL-Probe with subsequent motion
							// even needs to do so because additional measurements would
							// otherwise slow down motion so, that the motion would stop for
							// multiple readings
							if( measuredevice != null )
							{
								// The photometer is not asked here, because _ReadDeviceResult
								// already read its result in this pass.
								if( measuredevice != m_photometerUnit )
								{
									((IMeasureDevice)measuredevice)._GetResult( m_XAxis.Position, m_YAxis.Position );
								}
							}
							if( mainaxis.MovetoFast( ScanLimit ) )
								scancomplete = false;
						}
					}
					else
					{
						scancomplete = true;
					}
				}
				scanner._SetScan( false, 0, false );
				if( m_PhotometerUnit_G2 != null )
				{
					m_PhotometerUnit_G2._SetStep( vertical, 0/* 36" */ );
				}
				// A sweep that was not aborted also ends with FullStop, so it too gets the stop
				// sequence below.
				if( Running )
				{
					// Wait for 50 msec to make sure that everything is finished
					// before setting FullStop.
					Thread.Sleep( 50 );
					FullStop = true;
				}

				if( FullStop )
				{
					mainaxis.SetMaxSpeed( 99 );
					mainaxis.StopSmooth();
					FullStop = false;
				}

				// mainaxis and orthaxis are cleared, so they hold no axis between scans.
				mainaxis = null;
				orthaxis = null;

				if( ! _DoAbort() )
				{
					m_Status = _CheckCtrlUnit();
				}
				else
				{
					m_Status = (int)ControlUnit.ControlCodes.Aborted;
				}

				// Elist is built only on an ok status and cleared otherwise; ScanDataOK follows
				// whether Elist is set.
				if( m_Status == CtrlUnit_Ok )
				{
					Elist = _m_PrepareScanData( h, v, to, step, vertical, speed,
					                            scanner
					                          );
				}
				else
				{
				    Log.DebugFormat("Clearing Elist: m_Status={0}", m_Status);
					Elist = null;
				}
                ScanDataOK = Elist != null;
                Log.DebugFormat("ScanDataOK = {0}", ScanDataOK);
                Running = false;

                OnScanStateChanged(false);
                PositionDone.Set();
			}
			return m_Status;
		}
		/// <summary>
		/// Measures the real travel speed of one axis at a speed setting. It positions the axis
		/// before a range of length 'distance' centred on zero, runs it fast past the far end, and
		/// times the stretch spent inside the range. The measured speed goes only to the debug log;
		/// the return value is the status.
		/// </summary>
		public override int _SpeedScan( int speed, int direc, float distance, bool vertical )
		{
		    double count;
		    double speedperSec;
		    float speedX;

		    float startSpeedX = 0.0F;
		    float endSpeedX = 0.0F;
		    long startTime = 0;
		    long endTime = 0;
		    float moveFrom = 0F;
		    float faxis0 = 0F;
		    float rampax1;

		    bool isInside;
		    bool wasInside = false;

		    m_Status = _CheckCtrlUnit();
			if( m_Status == CtrlUnit_Ok )
			{
				// The measured range is symmetric about zero, e.g. distance 4 gives -2 to 2.
				ScanStart =  - distance / 2.0f;
				ScanStop  =  - ScanStart;

				// The ramp allowance comes from HRamp[speed], or from the last entry when speed is
				// out of range.
				float gE1Ramp = HRamp[ HRamp.Length - 1 ];	// get last = slowest
				if( 0 <= speed && speed < HRamp.Length ) gE1Ramp = HRamp[ speed ];
				
				Running = false;	// abort-ok
                if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				{
					float secaxis0;

                    // Horizontally, X starts at ScanStart minus the ramp and Y at 0; vertically, X
                    // starts at 0 and Y at ScanStart minus the ramp. Either way, the run aims half
                    // a ramp beyond ScanStop. Example: distance 4 and ramp 0.5 give start -2.5 and
                    // target 2.25.
                    if (vertical)
                    {
                        rampax1 = m_YAxis.Position;
                        secaxis0 = 0.0f;
                        moveFrom = ScanStart - gE1Ramp;	// move from here ...
                        faxis0 = ScanStop + gE1Ramp / 2;
                    }
                    else
                    {
                        rampax1 = m_XAxis.Position;
                        secaxis0 = ScanStart - gE1Ramp;	// move from here ...
                        faxis0 = ScanStop + gE1Ramp / 2;
                        moveFrom = 0.0f;
                    }
                    // A negative direction mirrors every point, so in the example above the run
                    // goes from 2.5 toward -2.25.
                    if (direc < 0)
                    {
                        ScanStart = -ScanStart;
                        ScanStop = -ScanStop;
                        secaxis0 = -secaxis0;
                        moveFrom = -moveFrom;
                        faxis0 = -faxis0;
                    }
					m_Status = _GoTo( secaxis0, moveFrom );
					// Hard to coordinate with stop of or movement of secondary axis
					// so we just try a couple of times (in the calling routine).
					
					stopWatch.Reset();
					stopWatch.Start();
				}

                // The fast run is started only when a result read succeeds, and Running is then
                // set so that the loop below runs.
                if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok)
				{
					// we want to move before using the ramp-up ...
					if( vertical )
					{
						m_YAxis.SetMaxSpeed( speed );
						m_YAxis.StartFast( faxis0 );
					}
					else
					{
						m_XAxis.SetMaxSpeed( speed );
						m_XAxis.StartFast( faxis0 );
					}
					Running = true;
				}

				bool finished = !Running;

				while(!finished)
				{
                    finished = true;

                    if (_ReadDeviceResult() == PhotometerUnit.PhResult_Ok & vertical)
                    {
                        rampax1 = m_YAxis.Position;
                        if (m_YAxis.MovetoFast(faxis0)) 
                            finished = false;
                    }
                    else
                    {
                        rampax1 = m_XAxis.Position;
                        if (m_XAxis.MovetoFast(faxis0))
                            finished = false;
                    }
                    // Determining Start and End for the scan
                    count = rampax1 - ScanStart;
                    if (direc < 0)
                        count = -count;
                    count = count / distance;

                    // Signals if the region is HInside or not
                    isInside = 0.0 <= count && count < 1.0;
                    if (isInside != wasInside)
                    {
                        if (isInside)
                        {
                            startTime = stopWatch.ElapsedMilliseconds;
                            startSpeedX = rampax1;
                        }
                        else
                        {
                            endTime = stopWatch.ElapsedMilliseconds;
                            endSpeedX = rampax1;
                        }
                        wasInside = isInside;
                    }
                }
                stopWatch.Stop();

				// Compute speed between start and end of the scan range
				count   = endTime - startTime;
				count  /= 1000.0;
                speedX = Math.Abs(endSpeedX - startSpeedX);
				speedperSec = speedX / count;
                Log.DebugFormat("Speed {0} from {1} to {2} in {3} secs => {4} deg/sec",
				                speed.ToString(),
                                startSpeedX.ToString("0.00"),
                                endSpeedX.ToString("0.00"),
				                count.ToString("0.000"),
				                speedperSec.ToString("0.00")
				               );
			}
			return m_Status;
		}
		/// <summary>
		/// Runs _SpeedScan horizontally in both directions for speeds 7 down to 1, using a longer
		/// range for faster speeds: speed 7 uses 15 and speed 1 uses 0.5. The loop stops once
		/// m_Status, which _SpeedScan also sets, is not ok, or after an abort.
		/// </summary>
		public override int _SpeedTest()
		{
			float[] distances  = { 0.5f, 1f, 2f, 4f, 7f, 12f, 15f };// scan-range for speeds 1 ... 7
			m_Status = _CheckCtrlUnit();
			if( m_Status == CtrlUnit_Ok )
			{
			    for (int speed = 7; m_Status == CtrlUnit_Ok && 0 < speed; speed--)
			    {
			        if (!_DoAbort())
			        {
			            _SpeedScan(speed, 1, distances[speed-1], false);
			        }
			        else
			        {
			            m_Status = (int)ControlUnit.ControlCodes.Aborted;
			        }
			        if (!_DoAbort())
			        {
			            _SpeedScan(speed, -1, distances[speed-1], false);
			        }
			        else
			        {
			            m_Status = (int)ControlUnit.ControlCodes.Aborted;
			        }
			    }
			}
			return m_Status;
		}

		/// <summary>
		/// Sets the lamps selected by unitmask to their values in lampmux, keeps the other lamps as
		/// they were, and writes both multiplexer command bytes with every lamp that is now on. A
		/// multiplexer error or an abort is returned before any change, and a null unitmask returns
		/// ok without writing. With only lamp 5 on, the bytes are 0x50 and 0x62. Both arrays need
		/// at least LampMuxCount entries.
		/// </summary>
		public override int _SetLampMux(bool[] lampmux, bool[] unitmask)
		{
			int retVal = _CheckMux();
			if( retVal != CtrlUnit_Ok )
				return retVal;
			if( unitmask == null )
				return retVal;

			byte[] bytarr = { CtrlUnit_Muxe1, CtrlUnit_Muxe2 };
            for (int i = 0; i < LampMuxCount; i++)
            {
                if( unitmask[i] )
                    LampMuxState[i] = lampmux[i];
                if( LampMuxState[i] )
                    bytarr[MuxBits[i].ByteIndex] |= MuxBits[i].BitMask;
            }
            bytarr0[0] = bytarr[0];
            _Write(bytarr0, 1);
            bytarr0[0] = bytarr[1];
            _Write(bytarr0, 1);

            // Listeners receive lampmux as passed in, not the merged LampMuxState.
            OnMuxChanged(lampmux);
			return retVal;
		}

		/// <summary>
		/// Sends one relay command byte holding all four relay bits; e.g. relays on, off, on, off
		/// give 0x45. The array needs at least four entries.
		/// </summary>
		private void _m_SetRelays( bool[] relays )
		{
			byte val = CtrlUnit_Relay;
			if( relays[0] ) val |= bit1;
			if( relays[1] ) val |= bit2;
			if( relays[2] ) val |= bit3;
			if( relays[3] ) val |= bit4;
			bytarr0[0] = val;
			_Write( bytarr0, 1 );
			OnRelayChanged( relays );
		}

		/// <summary>
		/// Copies as many entries as both arrays hold, so a shorter input leaves the remaining
		/// relays unchanged; all four are then written.
		/// </summary>
		public override void _SetRelays( bool[] relays )
		{
			for( int i = 0; i < relays.Length && i < m_Relays.Length; i++ )
			{
				m_Relays[i] = relays[i];
			}
			_m_SetRelays( m_Relays );
		}

		/// <summary>
		/// An index outside 0 to 3 changes nothing, but the current state is still written out.
		/// </summary>
		public override void _SetRelay( int irelay, bool relayvalue )
		{
            if (0 <= irelay && irelay < m_Relays.Length)
            {
                m_Relays[irelay] = relayvalue;
            }
			_m_SetRelays( m_Relays );
		}
		/// <summary>
		/// Follows the same bounds rule as _SetRelay.
		/// </summary>
		public override void _ToggleRelay( int irelay )
		{
            if (0 <= irelay && irelay < m_Relays.Length)
            {
                m_Relays[irelay] = !m_Relays[irelay]; 
            }
			_m_SetRelays( m_Relays );

		}
		/// <summary>
		/// Reads one status byte and reports MultiplexErr when bit 0x04 is set; on an abort nothing
		/// is read.
		/// </summary>
		public override int _CheckMux()
		{
			int retVal;
		    if (!this._DoAbort())
		    {
		        m_Adapter._ReadintoBuffer(RecvBuffer, 1);
		        if ((RecvBuffer[0] & CtrlUnit_MultiPlexer) != 0)
		            retVal = (int)ControlUnit.ControlCodes.MultiplexErr;
		        else
		            retVal = CtrlUnit_Ok;
		    }
		    else
                retVal = (int)ControlUnit.ControlCodes.Aborted;
			return retVal;
		}
		/// <summary>
		/// Reads the status byte and decodes it. An end-switch result is re-read up to four more
		/// times, after a 25 ms wait when that axis has speed 0, and the last decoded code is
		/// returned. An abort returns Aborted without reading.
		/// </summary>
		public override int _CheckCtrlUnit()
		{
		    int retVal = CtrlUnit_Ok;
		    if (!_DoAbort())
		    {
		        int cntLoop;
		        bool finished = false;
		        for (cntLoop = 0; !finished; cntLoop++)
		        {
		            finished = true;

		            m_Adapter._ReadintoBuffer( RecvBuffer, 1 );
		            retVal = _CheckCtrlUnit( RecvBuffer[0] );
		            switch( retVal )
		            {
		                case (int)ControlCodes.XActivated:
		                    if( cntLoop < 4 )
		                    {	// Some timing issue: try again
		                        Log.DebugFormat("Repeat X@end lc={0} sp={1}", cntLoop, m_XAxis.Speed);
		                        finished = false;
		                        if (m_XAxis.Speed == 0)
		                        {
		                            // wait a little and retry
		                            Thread.Sleep(25);
		                        }
		                    }
		                    break;
		                case (int)ControlCodes.YActivated:
		                    if( cntLoop < 4 )
		                    {	// Some timing issue: try again
		                        Log.DebugFormat("Repeat Y@end lc={0} sp={1}", cntLoop, m_YAxis.Speed);
		                        finished = false;
		                        if (m_YAxis.Speed == 0)
		                        {
		                            // wait a little and retry
		                            Thread.Sleep(25);
		                        }
		                    }
		                    break;
		            }
		        }
		        return retVal;
		    }
		    return (int)ControlUnit.ControlCodes.Aborted;
		}
		/// <summary>
		/// Decodes a status byte after clearing bit 0x04; 0x00 and 0x01 mean Done. Exact power-off
		/// codes are tested first, then the end bits, then the switch bits, and anything left is
		/// UnknownError; every non-ok code is logged with the raw value. Example: 0x14 becomes
		/// 0x10, X at End; 0x07 becomes 0x03, Switch set to Manual.
		/// </summary>
		public override int _CheckCtrlUnit( int statuscode )
		{
			byte realcode = (byte)(statuscode & 0xFF & ~CtrlUnit_TeleControlOn);

			if( realcode != CtrlUnit_CodeBase && realcode != CtrlUnit_Ok )
			{
			    string error = "???";
			    int code = 999;
			    
			    if ( realcode == CtrlUnit_XYPowerOff )
				{
					code = (int)ControlUnit.ControlCodes.XYPowerOff;
					error = "XY Power off";
				}
				else if ( realcode == CtrlUnit_XPowerOff )
				{
					code = (int)ControlUnit.ControlCodes.XPowerOff;
					error = "X Power off";
				}
				else if ( realcode == CtrlUnit_YPowerOff )
				{
					code = (int)ControlUnit.ControlCodes.YPowerOff;
					error = "Y Power off";
				}
				else if ( (realcode & CtrlUnit_XEnd) != 0)
				{
					code = (int)ControlUnit.ControlCodes.XActivated;
					error = "X at End";
				}
				else if ( (realcode & CtrlUnit_YEnd) != 0)
				{
					code = (int)ControlUnit.ControlCodes.YActivated;
					error = "Y at End";
				}
				else if ( (realcode & (CtrlUnit_SwitchStop | CtrlUnit_SwitchManual)) == CtrlUnit_SwitchManual )
				{
					code = (int)ControlUnit.ControlCodes.SwitchManual;
					error = "Switch set to Manual";
				}
				else if ( (realcode & CtrlUnit_SwitchStop) != 0 )
				{
					code = (int)ControlUnit.ControlCodes.SwitchStop;
					error = "Switch set to Stop";
				}
                else
                {
                    code = (int)ControlUnit.ControlCodes.UnknownError;
                    error = "Unknown Error";
                }
                
                if (code != 0 && error != null && 0 < error.Length)
                {
                    Log.Error(String.Format("ControlUnit G2: [code={0}, rtnValue={1}]==#{2} !!!", realcode.ToString("X2"), code, error));
                }
                return code;
			}
			return (int)ControlUnit.ControlCodes.Done;
		}
		/// <summary>
		/// Returns false when either the X or the Y power-off bit (0x08, 0x80) is set in a freshly
		/// read status byte, and true otherwise; other codes are only logged.
		/// </summary>
		public override bool _CheckPowerSwitch()
		{
		    bool retVal = true;
		    _ReceiveBufferClear();
		    m_Adapter._ReadintoBuffer(RecvBuffer, 1);
		    byte realcode = (byte)(RecvBuffer[0] & 0xFF & ~CtrlUnit_TeleControlOn);
		    if (realcode != CtrlUnit_CodeBase && realcode != CtrlUnit_Ok)
		    {
		        Log.WarnFormat("CheckPowerSwitch Code=h{0:X2}", realcode);
		    }
			if( (realcode & CtrlUnit_XPowerOff) == 0 && (realcode & CtrlUnit_YPowerOff) == 0 )
				retVal = true;
			else
				retVal = false;
			return retVal;
		}
		/// <summary>
		/// Maps a freshly read status byte to 0, 1 or 2: exactly 0x01 gives 0, bit 0x02 gives 1,
		/// and bit 0x01 together with other bits gives 2, e.g. 0x09; anything else stays 0.
		/// </summary>
		public override int _CheckManualSwitch()
		{
		    int retVal;
		    _ReceiveBufferClear();

		    m_Adapter._ReadintoBuffer(RecvBuffer, 1);
		    byte realcode = (byte)(RecvBuffer[0] & 0xFF & ~CtrlUnit_TeleControlOn);
		    if (realcode != CtrlUnit_CodeBase && realcode != CtrlUnit_Ok)
		    {
		        Log.WarnFormat("CheckPowerSwitch Code=h{0:X2}", realcode);
		    }
		    retVal = 0;
		    
		    if (realcode == CtrlUnit_Ok)
		        retVal = 0; // LOCAL CONTROL
		    else if ((realcode & CtrlUnit_SwitchStop) != 0)
		        retVal = 1; // STOP MODUS
		    else if ((realcode & (CtrlUnit_SwitchStop | CtrlUnit_SwitchManual)) != 0)
		        retVal = 2; // REMOTE CONTROL
			return retVal;
		}
		/// <summary>
		/// Returns 1 when the X end bit 0x10 is set, else 2 when the Y end bit 0x20 is set, else 0;
		/// when both bits are set, X wins.
		/// </summary>
		public override int _CheckAxisEndPosition()
		{
		    int retVal;
		    _ReceiveBufferClear();
		    m_Adapter._ReadintoBuffer(RecvBuffer, 1);
		    byte realcode = (byte)(RecvBuffer[0] & 0xFF & ~CtrlUnit_TeleControlOn);
		    if (realcode != CtrlUnit_CodeBase && realcode != CtrlUnit_Ok)
		    {
		        Log.WarnFormat("CheckPowerSwitch Code=h{0:X2}", realcode);
		    }
		    retVal = 0; // NOT IN FINAL POSITION
		    
		    if (realcode == CtrlUnit_Ok)
		        retVal = 0; // end position not reached
		    else if ((realcode & CtrlUnit_XEnd) != 0)
		        retVal = 1; // X end position reached
		    else if ((realcode & CtrlUnit_YEnd) != 0)
		        retVal = 2; //  Y end position reached
			return retVal;
		}
	} // class ControlUnit_G2
}// TORDAVAN.ZensaVik
