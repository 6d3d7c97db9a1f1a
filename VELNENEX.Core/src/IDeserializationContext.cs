namespace VELNENEX.Core
{
	public interface IDeserializationContext
	{
		/// <summary>
		/// Version of the serialized data and the notification flags applied while reading it.
		/// </summary>
		int Version { get; }
		bool NotifyValueChanged { get; }
		bool PushModification { get; }
		bool Silent { get; }
	}
}
