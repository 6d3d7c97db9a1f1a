namespace VELNENEX.Core
{
    /// <summary> container property whose value is the container of its child value properties </summary>
    public interface IContainerValueProperty<TPropertyType>
        : IContainerProperty<TPropertyType>, IValueProperty<ContainerValue<IValueProperty<TPropertyType>>>
    {
    }
}
