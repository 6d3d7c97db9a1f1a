namespace ZALDEDEX.IO {
	/// <summary>
	/// Same pattern as the smaller Device classes with a eighth adapter interface.
	/// </summary>
	public abstract class Device<DATATYPE, TP1, TP2, TP3, TP4, TP5, TP6, TP7, ADAPTERTYPE> : Device<DATATYPE, TP1, TP2, TP3, TP4, TP5, TP6, TP7>, IDevice<ADAPTERTYPE>
			where DATATYPE : Response, new()
			where TP1 : IAdapter
			where TP2 : IAdapter
			where TP3 : IAdapter
			where TP4 : IAdapter
			where TP5 : IAdapter
			where TP6 : IAdapter
			where TP7 : IAdapter
			where ADAPTERTYPE : IAdapter {
		protected abstract void GetData(ADAPTERTYPE adapter, DATATYPE data);

		public Device() {
			this.VDict.Add(typeof(ADAPTERTYPE), new VMethods(
				(a, r) => this.GetData((ADAPTERTYPE)a, (DATATYPE)r),
				(a, c) => this.OnBeforeConnect((ADAPTERTYPE)a, c),
				(a) => this.OnAfterConnect((ADAPTERTYPE)a),
				(c) => this.OnBeforeDisconnect(c),
				() => this.OnAfterDisconnect()
			));
		}

		/// <summary>
		/// Falls <see cref="Device{DATATYPE, ADAPTERTYPE}.Connect()"/> und <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> geschehen ist, wird Aussenwelt hier mitgeteilt.
		/// </summary>
		protected virtual void OnBeforeConnect(ADAPTERTYPE adapter, Link connection) { }
		/// <summary>
		/// Falls alle generischen Komponenten am Device mit <see cref="Device{DATATYPE, ADAPTERTYPE}.Link"/> verknüpft worden sind.
		/// </summary>
		protected virtual void OnAfterConnect(ADAPTERTYPE adapter) { }
	}
}
