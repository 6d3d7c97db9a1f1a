/*
 * Reports during user creation that a user name is already taken, and keeps that name.
 */
namespace VELNENEX.Core.Administration
{
    public class NameAlreadyInUseException : UserCreationException
    {
        public string Name { get; }

        public NameAlreadyInUseException(string name)
            : base($"The name '{name}' is already in use.")
        {
            Name = name;
        }
    }
}
