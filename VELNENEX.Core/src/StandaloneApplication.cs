namespace VELNENEX.Core
{
    /// <summary>
    /// Application class for a standalone file database (-s); registered in the type catalogue so
    /// a database can name it as the application of a user.
    /// </summary>
    public class StandaloneApplication : Application
    {
        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000273");

        public StandaloneApplication(IComplexProperty parent) : base(parent)
        {
        }
    }
}
