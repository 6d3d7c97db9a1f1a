using VELNENEX.Core;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Interface for commands with dependency 
    /// </summary>
    public interface IDependendCommand
    {
        /// <summary>
        /// Paired with DeterminantCommand below; the _prop_ member exposes the IValueProperty
        /// wrapper, the other one the plain value.
        /// </summary>
        IValueProperty<ObjectID> _prop_DeterminantCommand { get; set; }
        ObjectID DeterminantCommand { get; set; }
    }
}
