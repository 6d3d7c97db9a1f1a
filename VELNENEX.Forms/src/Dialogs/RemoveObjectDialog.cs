namespace VELNENEX.Forms.Dialogs
{
    using VELNENEX.Core;

    /// <summary>
    /// Dialog that asks before removing the selected object; DialogAction refers to it by class ID.
    /// </summary>
    public class RemoveObjectDialog : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c03";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public RemoveObjectDialog(IComplexProperty parent) : base(parent) { }
    }
}
