/*
 * Base for the objects built from grouped CSV entries. It carries the Name that
 * ExtractObjectsFromFileEntries sets to the group's object name and that FindPolyWorksObject
 * matches against.
 */
using System.Collections.Generic;
using System.Reflection;

namespace TORDAVAN.UserClient.Data.PolyWorks
{
	public class PolyWorksObject : IPolyWorksObject
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region IPolyWorksObject

		public string Name { get; set; }

		#endregion

		/// <summary>
		/// constructs polyworksobject with given contententries
		/// </summary>
		/// <param name="contententries"></param>
		/// <returns></returns>
		public static PolyWorksObject GetPolyWorksObject(IEnumerable<PolyWorksContentEntry> contententries)
		{
			PolyWorksObject retval = null;

			return retval;
		}
	}
}
