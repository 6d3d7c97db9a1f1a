/*
 * Circle with its normal's angles, filled from the controls X/Y Angle and Y/Z Angle; these cannot
 * be property names, so PropertyStringAttribute maps them.
 */
namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksCirclePlane : PolyWorksCircle, IPolyWorksPoint
	{
		#region Properties

		private double _normalAngleInXYPlane;
		[PropertyString("X/Y Angle")]
		public double NormalAngleInXYPlane
		{
			get { return _normalAngleInXYPlane; }
			set { _normalAngleInXYPlane = value; }
		}

		private double _normalAngleInYZPlane;
		[PropertyString("Y/Z Angle")]
		public double NormalAngleInYZPlane
		{
			get { return _normalAngleInYZPlane; }
			set { _normalAngleInYZPlane = value; }
		}
		#endregion
	}
}
