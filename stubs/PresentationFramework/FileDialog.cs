// Stand-in for WPF's Microsoft.Win32.FileDialog (PresentationFramework): the settings a file dialog
// is given and the file it was closed with (none, see CommonDialog).
namespace Microsoft.Win32
{
    public abstract class FileDialog : CommonDialog
    {
        public string Filter { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; } = string.Empty;
    }
}
