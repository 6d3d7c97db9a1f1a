/*
 * Declares an ItemLocator subclass that adds no members of its own.
 */
namespace VELNENEX.Core
{
    public class ObjectLocator : ItemLocator
    {
    }
}
