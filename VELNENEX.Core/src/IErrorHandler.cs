namespace VELNENEX.Core
{
	/// <summary>
	/// Each call returns a handler, so errors can be chained.
	/// </summary>
	public interface IErrorHandler
	{
		IErrorHandler Error(string arg);
		IErrorHandler Error(string format, params object[] args);
	}
}
