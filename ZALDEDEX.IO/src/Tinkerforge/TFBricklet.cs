using System;

namespace ZALDEDEX.IO.Tinkerforge
{
	/// <summary>
	/// Base of the Tinkerforge bricklet drivers: on a TF adapter the bricklet object of the SDK is
	/// created for the UID in the connection string (e.g. "TF://localhost:4223/XYZ");
	/// on an FNGEN adapter the readings are simulated.
	/// </summary>
	public abstract class TFBricklet<DATA, BRICKLET> : Device<DATA, ITF, IFNGEN>
		where DATA : Response, new()
		where BRICKLET : global::Tinkerforge.Device
	{
		protected BRICKLET bricklet;

		protected override void OnAfterConnect(ITF adapter)
		{
			base.OnAfterConnect(adapter);
			var uid = ((LinkBus<ITF, TFAddress>)Link).Address.UID;
			bricklet = (BRICKLET)Activator.CreateInstance(typeof(BRICKLET), uid, adapter.IPConnection);
		}

		protected override void OnAfterDisconnect()
		{
			bricklet = null;
			base.OnAfterDisconnect();
		}
	}
}
