namespace VELNENEX.Core
{
	/// <summary>
	/// Supplies a name resolved against a repository.
	/// </summary>
	public interface INameProvider
	{
		string GetName(IRepository repository);
	}
}
