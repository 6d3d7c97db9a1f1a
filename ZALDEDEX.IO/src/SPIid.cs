/*
 * Wraps a 16-bit device id as an IAddress, built from the number or from its decimal text.
 */
namespace ZALDEDEX.IO {
    public sealed class SPIid : IAddress {
        public readonly ushort id;
        public SPIid(ushort id) {
            this.id = id;
        }
        /// <summary>
        /// ushort.Parse throws for non-numeric text or values above 65535.
        /// </summary>
        public SPIid(string id) : this(ushort.Parse(id)) { }
        public override string ToString() {
            return id.ToString();
        }
    }
}
