using ZALDEDEX.IO;

namespace ZALDEDEX {
	/// <summary>
	/// Creates devices by type name (with optional default properties, "Name?Prop=v").
	/// </summary>
	public static class LimeFactory {
		public static IDevice CreateDevice(string typeName) {
			return Device.Parse(typeName);
		}
	}
}
