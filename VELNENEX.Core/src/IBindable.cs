namespace VELNENEX.Core {
	using Type = VELNENEX.Core.Types.Type;

	/// <summary> object that can be bound to a complex property </summary>
	public interface IBindable
	{
		/// <summary>
		/// Attaches this object to a complex property; _UnbindProperty reverses it.
		/// </summary>
		void _Bind(IComplexProperty mainProperty);
		void _UnbindProperty();
		/// <summary>
		/// Tells whether this bindable handles values of the given type.
		/// </summary>
		bool _IsResponsible(Type type);

		IPropertyBase _BoundProperty { get; }
		IComplexProperty _BoundComplexProperty { get; }
		IComplexProperty _ParentBoundComplexProperty { get; }
	}
}
