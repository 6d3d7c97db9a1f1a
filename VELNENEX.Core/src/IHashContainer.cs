namespace VELNENEX.Core
{
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Expression;
	using VELNENEX.Core.Types;

	/// <summary>
	/// Lookup of key-value entries by key object ID.
	/// </summary>
	public interface IHashContainer
	{
		KeyValue _FindKeyValue(ObjectID keyID);

		bool _ContainsKeyValue(ObjectID keyID);
	}
}
