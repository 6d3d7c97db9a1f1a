namespace VELNENEX.Core.Resource
{
	/// <summary>
	/// Resource descriptors keyed by locator.
	/// </summary>
	public interface ICache
	{
		/// <summary>
		/// The overload without a locator stores the descriptor under its own location.
		/// </summary>
		void Add(BasicLocator location, Descriptor desc);

		void Add(Descriptor desc);

		/// <summary>
		/// Lets callers test for a resource before using the indexer, which answers null when it is
		/// missing.
		/// </summary>
		bool ContainsKey(BasicLocator location);

		/// <summary> get resource of locator or null </summary>
		Descriptor this[BasicLocator locator] { get; set; }

	}
}
