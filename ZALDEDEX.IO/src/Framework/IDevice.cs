namespace ZALDEDEX.IO {
	/// <summary>
	/// A device driver; the adapter sets its <see cref="Link"/> on connect.
	/// </summary>
	public interface IDevice : IComponent {
		Link Link { get; set; }
		Response GetValidReading();
	}

}
