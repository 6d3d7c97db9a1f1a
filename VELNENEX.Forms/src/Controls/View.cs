namespace VELNENEX.Forms.Controls
{
    using VELNENEX.Core;

    /// <summary>
    /// Stored screen layout (a form with its controls and menus) shown for an object class.
    /// </summary>
    public class View : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c04";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public View(IComplexProperty parent) : base(parent) { }
    }
}
