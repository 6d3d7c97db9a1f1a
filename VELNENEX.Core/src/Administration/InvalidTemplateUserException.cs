/*
 * Reports an unusable template user during user creation. TemplateName is null when no template
 * user was given.
 */
namespace VELNENEX.Core.Administration
{
    public class InvalidTemplateUserException : UserCreationException
    {
        public User TemplateUser { get; }
        public string TemplateName => TemplateUser?.Name;

        public InvalidTemplateUserException(User templateUser, string message)
            : base(message)
        {
            TemplateUser = templateUser;
        }
    }
}
