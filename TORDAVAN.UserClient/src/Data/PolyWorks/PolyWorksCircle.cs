/*
 * Measured circle: the point coordinates plus Diameter, matched by property name, and Circularity,
 * matched through its attribute string.
 */
namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksCircle : PolyWorksPoint, IPolyWorksPoint
	{
		#region Properties

		private double _diameter;
		public double Diameter
		{
			get { return _diameter; }
			set { _diameter = value; }
		}

		private double _circularity;
		[PropertyString("Circularity")]
		public double Circularity
		{
			get { return _circularity; }
			set { _circularity = value; }
		}
		#endregion
	}
}
