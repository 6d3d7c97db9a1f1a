/*
 * Searches around a measured point for a nearby position whose measured value, times factor, lies
 * closest to a target taken from the two limits. It measures up to ReaimCount points on a circle
 * around (x, y) through measurePoint, starting from the radius vector turned by ReaimStart and
 * turning the offset by ReaimStep after each point. abortcommand is checked before every
 * measurement. Results reported too far from the centre are retried, and repeated outliers trigger
 * setabort. The best position and value are returned with the original point in a
 * ResultPointReaim, or null on failure.
 */
using System;
using System.Collections.Generic;

using System.Reflection;

using Tools.General;

using log4net;

using Tools.Math;

using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;

namespace TORDAVAN.UserClient.Commands
{
	public static class ReAimer
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
		                                                                  .DeclaringType);

		/// <summary>
		/// Multiplier on the axis step sizes when widening the radius tolerance; with steps of 0.01
		/// the extra margin is 1.
		/// </summary>
		public const float PlusEps = 100;
		public const float MaximumResolution = 0.01f;

		public static ResultPointReaim ReaimPoint(General.Result point,
		                                          float x,
		                                          float y,
		                                          float factor,
		                                          float lowerlimit,
		                                          float upperlimit,
		                                          Func<float, float, Tools.General.Result> measurePoint,
		                                          Func<bool, float> minstepsize,
		                                          Func<bool> abortcommand,
		                                          Action setabort,
		                                          float ReaimRadius,
		                                          float ReaimStart,
		                                          float ReaimStep,
		                                          bool ReaimRotation,
		                                          int ReaimCount)
		{
			ResultPointReaim ret = null;
			try
			{
				ResultPoint p = point as ResultPoint;

				float c = p.E;
				float xr = p.X;
				float yr = p.Y;
				// Scaled value of the starting measurement, used here only for logging; each
				// re-measurement recomputes it.
				float f = c * factor;

				double target;
				// With both limits positive the target is their midpoint, e.g. 10 and 20 give 15.
				// With only the lower limit positive it becomes 5e9, so the largest scaled value
				// wins. Otherwise it is 0, so the value nearest zero wins.
				if(0d < lowerlimit && 0d < upperlimit)
				{
					target = lowerlimit + upperlimit;
				}
				else if(0d < lowerlimit)
				{
					target = 1e10;
				}
				else
				{
					target = 0d;
				}

				target /= 2d;

				Log.InfoFormat("~Start reaim with limits {0} < {1} < {2}",
				               lowerlimit.ToString(),
				               target.ToString(),
				               upperlimit.ToString());
				Log.InfoFormat("~main measurement {0} * factor {1} = {2} at {3}/{4}",
				               p.E,
				               factor,
				               f,
				               x,
				               y);

				// The best result defaults to the starting measurement, which is returned if no
				// re-measurement is accepted.
				float resH = p.E;
				float xrH = xr;
				float yrH = yr;

				float resL = p.E;
				float xrL = xr;
				float yrL = yr;

				double dist = float.MaxValue;

				// Starts at float.MaxValue so the first accepted measurement with a finite
				// distance becomes the best.
				double bestdist = float.MaxValue;

				// Accepted distance from (x, y) is the radius plus the mean of both step sizes
				// times PlusEps, e.g. radius 1 and steps of 0.01 give 1 + 1 = 2.
				double MinDist = ReaimRadius + ((minstepsize(true) * PlusEps) + (minstepsize(false) * PlusEps)) / 2.0;

				double cx, cy;
				// First offset is the radius vector turned by the start angle; the rotation flag
				// sets the direction of this and every later turn.
				Geometrie.TurnVector(ReaimRadius,
				                     0,
				                     ReaimStart,
				                     out cx,
				                     out cy,
				                     ReaimRotation);

				List<ResultPoint> results = new List<ResultPoint>();
				int iLoop = 0;
				// 1-based loop index of the best measurement so far, -1 until one is accepted; it
				// is only logged.
				int iMax = -1;

				int iDistOuter = 0;
				// ReaimCount bounds the counted measurements; retried outliers do not count.
				while(!abortcommand() && iLoop < ReaimCount)
				{
					iLoop++;

					float xpos = x + (float) cx;
					float ypos = y + (float) cy;


					ResultPoint rp = measurePoint(xpos,
					                              ypos) as ResultPoint;

					if(rp != null)
					{
						c = rp.E;
						xr = rp.X;
						yr = rp.Y;
						// Here dist is the distance of the reported position from the centre;
						// below it is reused as the distance from the target.
						dist = Math.Sqrt((xr - x) * (xr - x) + (yr - y) * (yr - y));

						// add some tolerance due to some rounding errors in communication between both applications
						if(MinDist < dist)
						{
							iDistOuter++;
							Log.WarnFormat("{0} times reaim position outside radius {1} : center {2}/{3} result {4}/{5} dist {6}",
							               iDistOuter,
							               ReaimRadius,
							               x,
							               y,
							               xr,
							               yr,
							               dist);
							// The first two outliers are retried without counting the loop, and
							// since the vector is not turned the same position is measured again.
							// From the third on, abort is requested and the iteration counts.
							if(iDistOuter < 3)
							{
								iLoop--;
								continue;
							}
							else
							{
								Log.ErrorFormat("{0} times reaim position outside radius, processing will be aborted",
								                iDistOuter);
								if(setabort != null)
								{
									setabort();
								}

								continue;
							}
						}

						f = c * factor;
						dist = Math.Abs(target - f);
						if(dist < bestdist)
						{
							iMax = iLoop;
							bestdist = dist;
							resH = c;
							xrH = xr;
							yrH = yr;
							resL = c;
							xrL = xr;
							yrL = yr;
						}

						Log.InfoFormat("~Reaim {0}. Result val: {1} * {2} = {3} bei {4}/{5} max index={6}",
						               iLoop.ToString(),
						               rp.E.ToString(),
						               factor.ToString(),
						               f.ToString(),
						               xr.ToString("0.00"),
						               yr.ToString("0.00"),
						               iMax.ToString());
						// Reported X is compared with minstepsize(false) and Y with
						// minstepsize(true); deviations over 1.5 steps are only logged.
						if(minstepsize(false) * 1.5 < Math.Abs(xpos - xr) || minstepsize(true) * 1.5 < Math.Abs(ypos - yr))
						{
							Log.WarnFormat("~   position not exact: {0}/{1}",
							               xpos.ToString("0.00"),
							               ypos.ToString("0.00"));
						}
					}
					else
					{
						// A missing or non-ResultPoint measurement ends the reaim with null.
						return null;
					}

					results.Add(rp);

					// Advance the offset by ReaimStep around the centre for the next point.
					Geometrie.TurnVector(cx,
					                     cy,
					                     ReaimStep,
					                     out cx,
					                     out cy,
					                     ReaimRotation);
				}

				// The high and low fields both carry the single best measurement.
				ret = new ResultPointReaim(0,
				                           point as ResultPoint,
				                           xrH,
				                           yrH,
				                           resH,
				                           xrL,
				                           yrL,
				                           resL);
			}
			catch(Exception e)
			{
				// Any exception, including one raised when point is not a ResultPoint and p is
				// null, is logged and null is returned.
				Log.Error(e.Message,
				          e);
			}

			return ret;
		}
	}
}
