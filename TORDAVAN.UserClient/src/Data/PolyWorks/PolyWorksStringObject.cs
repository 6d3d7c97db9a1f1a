/*
 * Fallback for single-row groups that no numeric type fits; keeps the row's control text, e.g. the
 * piece name.
 */
namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksStringObject : PolyWorksObject
	{
		#region Properties
		private string _objectName;
		public string ObjectName
		{
			get { return _objectName; }
			set { _objectName = value; }
		}

		private string _control;
		public string Control
		{
			get { return _control; }
			set { _control = value; }
		}
		#endregion
	}
}
