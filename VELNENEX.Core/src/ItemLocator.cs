/*
 * An empty class with only a parameterless constructor and no members.
 */
namespace VELNENEX.Core
{
    public class ItemLocator
    {
        public ItemLocator()
        {
        }
    }
}
