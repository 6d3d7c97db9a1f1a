/*
 * Holds the latest value of a measurement, along with when the object was created, when it was
 * last updated and how many updates it has had. Reading<T> supplies the typed value and the
 * untyped DataObj that IReading and ToString use. IsQuantity tells from a type alone whether its
 * readings carry a Quantity.
 */
using System;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO {
    public class Reading : IReading {
        public Reading() {
            this.TimeStart = DateTime.Now;
        }
        public DateTime TimeStart { get; protected set; }
        public DateTime TimeLast { get; protected set; }
        public int Count { get; protected set; }
        /// <summary>
        /// Milliseconds from construction to the last SetData. Before the first SetData, TimeLast
        /// is default(DateTime), so the result is a large negative number.
        /// </summary>
        public float Duration => (float)(this.TimeLast - this.TimeStart).TotalMilliseconds;
        // IReading Interface :
        public virtual object? DataObj {
            get;
        }
        // Testing Reading Type
        public static Boolean IsQuantity(Type reading) {
            // Walks up the base-type chain, so a class deriving from Reading<T> or
            // ResponseData<T>, with T being Quantity or a subclass of it, gives true. A null type,
            // or a chain with neither generic, gives false.
            if(reading != null) do {
                    if(reading.IsGenericType && (reading.GetGenericTypeDefinition() == typeof(Reading<>) || reading.GetGenericTypeDefinition() == typeof(ResponseData<>))) {
                        Type arg = reading.GetGenericArguments()[0];
                        return arg == typeof(Quantities.Quantity) || arg.IsSubclassOf(typeof(ZALDEDEX.Quantities.Quantity));
                    }
                    reading = reading.BaseType;
                } while(reading != null);
            return false;
        }
        public virtual Boolean IsValid { get; internal set; } = true;
        public override string ToString() {
            return this.DataObj?.ToString() ?? string.Empty;
        }
    }
    public class Reading<T> : Reading {
        public T Data { get; private set; }
        public override object? DataObj => this.Data;
        /// <summary>
        /// Each call stamps TimeLast and increments Count before storing the value.
        /// </summary>
        public virtual void SetData(T data) {
            this.TimeLast = DateTime.Now;
            this.Count++;
            this.Data = data;
        }
    }
}
