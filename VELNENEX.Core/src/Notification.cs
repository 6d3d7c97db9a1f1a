using VELNENEX.Core.Exceptions;


namespace VELNENEX.Core
{
	/// <summary>
	/// Summary description for ValueChanged.
	/// </summary>
	public delegate void ValueChangedEventHandler(IPropertyBase sender, ValueChangedEventArgs e);

	/// <summary>
	/// Value change events, separated by whether the change was to the object itself or to one of
	/// its children.
	/// </summary>
	public interface INotificationProperty
	{
		/// <summary> event that reports a value change of this object </summary>
		event ValueChangedEventHandler ValueChanged;

		/// <summary> event that reports a value change of its children </summary>
		event ValueChangedEventHandler ChildValueChanged;
	}
}
