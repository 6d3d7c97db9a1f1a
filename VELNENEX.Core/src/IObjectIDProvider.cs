namespace VELNENEX.Core {
	/// <summary>
	/// Anything that exposes the identity of a stored object.
	/// </summary>
	public interface IObjectIDProvider
	{
		ObjectID ObjectID { get; }
	}
}
