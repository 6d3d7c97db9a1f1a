/*
 * Declares a DesktopExplorer subclass with its own fixed class ID and no added behaviour; the
 * constructor only forwards the parent to the base.
 */
namespace TORDAVAN.UserClient.Management
{
    using VELNENEX.Core;
    using VELNENEX.Forms;
	using VELNENEX.Forms.Controls.Desktop;

    using VELNENEX;

    public class ManageProjects : DesktopExplorer
	{
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("a4cd0940-3842-44f0-83e1-050aeb5849ce");

		public ManageProjects(VELNENEX.Core.IComplexProperty parent) : 
			base(parent)
		{
		}
	}
}
