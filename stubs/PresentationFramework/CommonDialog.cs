// Stand-in for WPF's Microsoft.Win32.CommonDialog (PresentationFramework), which Mono does not have.
// There is no desktop to show a dialog on and no user to answer it, so a dialog closes without a
// choice: ShowDialog gives false, as WPF does when the user cancels.
namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        public bool? ShowDialog()
        {
            return false;
        }
    }
}
