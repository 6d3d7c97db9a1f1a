/*
 * Finds an intensity maximum on a goniometer and then refines it into a symmetric maximum. Execute
 * first runs the fast or slow maximum search inherited from Maximum and stores that peak in
 * GeneralMaximum and HposGeneralMaximum. It then scans the row at the found vertical position in
 * both horizontal directions and averages the two scans. The midpoint between the curve's two
 * crossings at level 0.75 becomes the new horizontal position, and the point measured there
 * replaces maxHPosition and maxVPosition. The averaged curve, shifted onto that midpoint, is
 * packed into Data.
 */
using System;
using System.Linq;
using VELNENEX.Core;
using log4net;
using System.Reflection;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.General;
using System.Windows.Forms;
using Tools.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.Commands
{
	public class SymmetricMaximum : Maximum
	{
		public const string _ClassIDString = @"9685a8f7-024e-4b8e-a608-4765066f0a79";
		public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
		// Aggregated properties
		public virtual IValueProperty<float> _prop_GeneralMaximum { get { if (_m_prop_GeneralMaximum == null) _CreateProperty<IValueProperty<float>>(_fieldID_GeneralMaximum, ref _m_prop_GeneralMaximum); return _m_prop_GeneralMaximum; } set { _m_prop_GeneralMaximum = value; } }
		/// <summary>
		/// Peak value from the initial maximum search. It is stored before the symmetric
		/// refinement, so it survives after maxHPosition and maxVPosition are overwritten.
		/// </summary>
		public float GeneralMaximum { get { return _prop_GeneralMaximum.Value; } set { _prop_GeneralMaximum.Value = value; } }
		public static readonly Guid _fieldID_GeneralMaximum = new Guid(@"bfcc380e-9995-495e-bf5c-9bd2265cff89");
		private IValueProperty<float> _m_prop_GeneralMaximum;
		public virtual IValueProperty<float> _prop_HposGeneralMaximum { get { if (_m_prop_HposGeneralMaximum == null) _CreateProperty<IValueProperty<float>>(_fieldID_HposGeneralMaximum, ref _m_prop_HposGeneralMaximum); return _m_prop_HposGeneralMaximum; } set { _m_prop_HposGeneralMaximum = value; } }
		/// <summary>
		/// Horizontal position of that initial peak, kept with GeneralMaximum for the same reason.
		/// </summary>
		public float HposGeneralMaximum { get { return _prop_HposGeneralMaximum.Value; } set { _prop_HposGeneralMaximum.Value = value; } }
		public static readonly Guid _fieldID_HposGeneralMaximum = new Guid(@"a0ff88ab-2563-4ef1-9973-bec0c7e39dbf");
		private IValueProperty<float> _m_prop_HposGeneralMaximum;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public SymmetricMaximum(IComplexProperty parent) : base(parent)
		{
		}
		#region overrides
		public override ObjectID Execute(ILaboratory labor)
		{
			ILaborGoniometer gonio = labor as ILaborGoniometer;
			if (gonio == null)
			{
				return CommandState.csError;
			}
			if (!StartExecuting(gonio))
			{
				return StopExecuting(gonio);
			}

			m_speedID = ObjectID.Null;
			_SetLocalRange(gonio, Datatypes.Range.rangeMax);
			float resol = Resolution;
			// Resolution is clamped to at least 0.01 before either search uses it, so a zero or
			// negative setting becomes 0.01.
			if (resol < 0.01f) resol = 0.01f;

			// do the maximum search
			if (SearchType.Equals(MaximumSearch.Fast))
			{
				// new
				m_ExecuteState = MaximumSearchFast(gonio, FromH, ToH, FromV, ToV, resol, Speed, this);
			}
			else
			{
				// original version
				m_ExecuteState = MaximumSearchSlow(gonio);
			}
			_Repository._Synchronize();
			Log.Info(String.Format("general Maximum found: {0:0.00} / {1:0.00} = {2}", maxHPosition, maxVPosition, maxResult));
			// store the general maximum
			GeneralMaximum = maxValue;
			HposGeneralMaximum = maxHPosition;
			_Repository._Synchronize();

			// measure curve through this maximum, going into each horizontal direction:
			double stepsize = gonio.MinStepSize(false);
			// from left to right
			ScanData m_pScanBufLeftRight = null;
			// Both scans run along the row at the found vertical position, from FromH to ToH,
			// using the goniometer's smallest step. A missing result or a non-ScanData result
			// aborts with csError.
			ResultData scan = gonio._MeasureScan(FromH, ToH, maxVPosition, (float)stepsize, false, Speed, false) as ResultData;
			if (scan != null) m_pScanBufLeftRight = scan.Data as ScanData;
			if (m_pScanBufLeftRight == null)
			{
				m_ExecuteState = CommandState.csError;
				return StopExecuting(gonio);
			}
			// from right to left
			ScanData m_pScanBufRightLeft = null;
			scan = gonio._MeasureScan(ToH, FromH, maxVPosition, (float)stepsize, false, Speed, false) as ResultData;
			if (scan != null) m_pScanBufRightLeft = scan.Data as ScanData;
			if (m_pScanBufRightLeft == null)
			{
				m_ExecuteState = CommandState.csError;
				return StopExecuting(gonio);
			}
			// add the two scans to get the mean value
			int length = m_pScanBufLeftRight.Length;
			// Averaging happens only when both scans have the same length. Otherwise the
			// left-to-right scan is used on its own.
			if (length == m_pScanBufRightLeft.Length)
			{
				for (int i = 0; i < length; i++)
				{
					m_pScanBufLeftRight[i] = (m_pScanBufLeftRight[i] + m_pScanBufRightLeft[i]) / 2.0f;
				}
			}
			m_pScanBufLeftRight.UpdateMinMax();

			// get the half value angle...
			float halfValue = 0.75f;
			float angleLeft, angleRight;
			// HalfValueAngle returns a left and a right value for level 0.75. Below, these are
			// scaled by the step size and added to MaxX.
			m_pScanBufLeftRight.HalfValueAngle(out angleLeft, out angleRight, halfValue);

			// get the middle between the halv value values
			float scanValLeft = m_pScanBufLeftRight.MaxX+angleLeft*(float)stepsize;
			float scanValRight = m_pScanBufLeftRight.MaxX+angleRight*(float)stepsize;
			// For MaxX 10, angleLeft -5, angleRight 3 and step 0.1, the edges are 9.5 and 10.3 and
			// the middle is 9.9. Shifting by -9.9 centres the stored curve on that middle.
			float scanValMiddle = (scanValLeft + scanValRight)/2.0f;
			m_pScanBufLeftRight.Shift(-scanValMiddle);

			// and finally measure the symmteric maximum
			ResultPoint pt = gonio._MeasurePoint(scanValMiddle, maxVPosition) as ResultPoint;
			// If no ResultPoint comes back, the positions from the search stay and no relative
			// zero is set, but the curve is still stored.
			if (pt!=null)
			{
				maxHPosition = pt.X;
				maxVPosition = pt.Y;
				_Repository._Synchronize();
				Log.Info(String.Format("symmetrical Maximum found: {0:0.00}/{1:0.00}={2}", pt.X, pt.Y, maxResult));
				// shift it to zero position (on the relative axis)
				gonio._SetActualPosAsRelativeZero();
			}
			this.Data = m_pScanBufLeftRight.Pack();
			return StopExecuting(gonio);

		}
		#endregion
	}
}
