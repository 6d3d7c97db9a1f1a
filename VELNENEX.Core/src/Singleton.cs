namespace VELNENEX.Core
{
    /// <summary>
    /// Object that exists once per database; exports and tree copies do not descend into or
    /// duplicate it.
    /// </summary>
    public class Singleton : Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000274");

        public Singleton(IComplexProperty parent) : base(parent)
        {
        }
    }
}
