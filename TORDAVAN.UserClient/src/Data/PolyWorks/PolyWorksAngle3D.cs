/*
 * Holds one measured 3D angle, filled from a file entry whose control reads Angle3D.
 */
namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksAngle3D : PolyWorksObject, IPolyWorksObject
	{
		#region Properties

		private double _angle3D;
		public double Angle3D
		{
			get { return _angle3D; }
			set { _angle3D = value; }
		}

		#endregion
	}
}
