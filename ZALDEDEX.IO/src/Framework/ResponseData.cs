using System;

namespace ZALDEDEX.IO {
	/// <summary>
	/// A device reading holding a value of type T (like <see cref="Reading{T}"/>).
	/// </summary>
	public class ResponseData<T> : Response {
		public T Data { get; private set; }
		public override object DataObj => this.Data;
		/// <summary>
		/// Every update stamps the time and increases Count, even when the value is unchanged.
		/// </summary>
		public virtual void SetData(T data) {
			this.TimeLast = DateTime.Now;
			this.Count++;
			this.Data = data;
		}
	}
}
