// Stand-in for WPF's Microsoft.Win32.OpenFileDialog (PresentationFramework), see CommonDialog.
namespace Microsoft.Win32
{
    public sealed class OpenFileDialog : FileDialog
    {
    }
}
