/*
 * Gives a property the control text that names it in the file, checked only as the property's
 * first attribute.
 */
using System;

namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PropertyStringAttribute : Attribute
	{
		private string _stringInFile;
		public string StringInFile
		{
			get { return _stringInFile; }
			set { _stringInFile = value; }
		}
		public PropertyStringAttribute(string stringinfile)
		{
			this.StringInFile = stringinfile;
		}
	}
}
