// Stand-in for WPF's Microsoft.Win32.SaveFileDialog (PresentationFramework), see CommonDialog.
namespace Microsoft.Win32
{
    public sealed class SaveFileDialog : FileDialog
    {
    }
}
