/*
 * Rejects a user name during user creation and keeps that name. The one-argument form builds its
 * message from the name.
 */
namespace VELNENEX.Core.Administration
{
    public class InvalidNameException : UserCreationException
    {
        public string Name { get; }

        public InvalidNameException(string name)
            : base($"The name '{name}' is not valid.")
        {
            Name = name;
        }

        public InvalidNameException(string name, string message)
            : base(message)
        {
            Name = name;
        }
    }
}
