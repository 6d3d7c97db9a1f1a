namespace VELNENEX.Forms.Actions
{
    using VELNENEX.Core;

    /// <summary>
    /// Menu action that removes the selected object without asking (older menus; newer ones open
    /// the RemoveObjectDialog through a DialogAction).
    /// </summary>
    public class Remove : VELNENEX.Core.Actions.Action
    {
        public new const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c02";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Remove(IComplexProperty parent) : base(parent) { }
    }
}
