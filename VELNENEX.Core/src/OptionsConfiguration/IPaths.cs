namespace VELNENEX.Core.OptionsConfiguration
{
	/// <summary> location of the options configuration file </summary>
	public interface IPaths
	{
		/// <summary>
		/// Path of the options file.
		/// </summary>
		string OptionsConfig { get; }
	}
}
