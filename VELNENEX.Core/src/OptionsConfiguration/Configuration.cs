namespace VELNENEX.Core.OptionsConfiguration
{
	/// <summary>
	/// POCO for storing configurations
	/// <remarks>
	/// Read and Write methods need to be updated when changing anything here.
	/// </remarks>
	/// </summary>
	public class Configuration
	{
		/// <summary>
		/// Defaults to false until the document supplies a value.
		/// </summary>
		public OptionsItem<bool> ShowLabControlStatus = new OptionsItem<bool>(false);

		public void Reset()
		{
			ShowLabControlStatus.Reset();
		}
	}
}
