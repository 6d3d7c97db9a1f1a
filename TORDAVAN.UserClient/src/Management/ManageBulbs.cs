/*
 * Declares a desktop explorer view, identified by a fixed class ID, that adds no behaviour of its
 * own and simply passes its parent to the DesktopExplorer base.
 */
namespace TORDAVAN.UserClient.Management
{
    using VELNENEX.Core;
    using VELNENEX.Forms;

    using Datatypes;
    using VELNENEX.Forms.Controls.Desktop;

	public class ManageBulbs : VELNENEX.Forms.Controls.Desktop.DesktopExplorer
	{
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("c8b77665-85ab-4423-bcf2-0741af9e7e79");

		public ManageBulbs(VELNENEX.Core.IComplexProperty parent) : 
			base(parent)
		{
		}
	}
}
