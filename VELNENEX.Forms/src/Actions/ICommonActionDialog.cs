namespace VELNENEX.Forms.Actions
{
    /// <summary>
    /// An object that answers the named actions of a common action dialog (buttons such as
    /// "Load", "Save", "resetpositions"). Returns whether the action was handled.
    /// </summary>
    public interface ICommonActionDialog
    {
        bool PerformAction(string message);
    }
}
