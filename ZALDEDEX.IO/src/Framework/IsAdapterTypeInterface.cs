using System;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Marks the adapter interface (ITCP, IGPIB, ...) a device names as type parameter and tells
	/// which adapter class serves it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
	public class IsAdapterTypeInterface : Attribute {
		public Type AdapterType { get; }
		public IsAdapterTypeInterface(Type adapterType) {
			AdapterType = adapterType;
		}
	}
}
