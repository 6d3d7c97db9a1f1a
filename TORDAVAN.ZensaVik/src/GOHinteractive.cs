/*
 * Gives direct manual control of the inherited control unit: each method forwards its arguments
 * unchanged to the matching control-unit call or property, and does nothing when no control unit
 * is set.
 */
using System.IO.Ports;

namespace TORDAVAN.ZensaVik
{
	public class GOHinteractive : GOH
	{
		/// <summary>
		/// Passes the position-report rate through to the base constructor unchanged.
		/// </summary>
		public GOHinteractive(int positionsPerSecond) : base(positionsPerSecond)
		{}

		public void H_StartStop(bool startstop)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit._H_StartStop(startstop);
			}
		}

		public void V_StartStop(bool startstop)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit._V_StartStop(startstop);
			}
		}

		public void SetStep(bool vertical, int stepsize)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit._SetStep(vertical, stepsize);
			}
		}

		public void H_SetSpeed(int direc, int speed)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit._SetSpeedX(direc, speed);
			}
		}

		public void V_SetSpeed(int direc, int speed)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit._SetSpeedY(direc, speed);
			}
		}

		public void SetManual(bool manual)
		{
			if (m_ControlUnit != null)
			{
				m_ControlUnit.Manual = manual;
			}
		}
	}
}
