/*
 * Measured point; ExtractObjectsFromFileEntries fills X, Y and Z from entries whose control reads
 * X, Y or Z.
 */
namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksPoint : PolyWorksObject, IPolyWorksObject, IPolyWorksPoint
	{
		#region Properties

		private double _x;
		public double X
		{
			get { return _x; }
			set { _x = value; }
		}

		private double _y;
		public double Y
		{
			get { return _y; }
			set { _y = value; }
		}

		private double _z;
		public double Z
		{
			get { return _z; }
			set { _z = value; }
		}

		#endregion
	}
}
