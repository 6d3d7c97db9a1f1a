/*
 * Holds shared read-only strings: one alias name and three bracketed tokens for requesting,
 * answering and saving.
 */
namespace TORDAVAN.General
{
    public abstract class Settings
    {
        public static readonly string MainUserAliasName = "JORDAN";
        public static readonly string RequestRunning = "?RUNNING?";
        public static readonly string AnswerRunning = "!RUNNING!";
        public static readonly string SaveScanShift = "!SAVESCANSHIFT!";
    }
}
