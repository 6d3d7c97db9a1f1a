using System;

namespace ZALDEDEX.IO {
	/// <summary>
	/// Marks an adapter class that <see cref="Adapter.Types"/> lists and <see cref="Adapter.Parse"/> may create.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class IsAdapterType : Attribute {
	}
}
