#region Using Directives

using System;

#endregion

namespace VELNENEX.Core {
    /// <summary>
    /// Define a blob ID.
    /// </summary>
    [Serializable]
    public struct BlobID {
        #region Defintions

        /// <summary>
        /// Blob ID containing an empty GUID.
        /// </summary>
        public static readonly BlobID Null = new BlobID(Guid.Empty);

        /// <summary>
        /// The size of the blob ID, in bytes.
        /// </summary>
        public const int Size = 16;

        #endregion

        #region Variable Declarations

        /// <summary>
        /// default(BlobID) holds Guid.Empty, so it equals Null and IsNull() returns true.
        /// </summary>
        private readonly Guid   _guid;

        #endregion

        #region Properties

        /// <summary>
        /// Get the GUID of the blob ofject the represents.
        /// </summary>
        public Guid BlobGUID => _guid;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize the ID with the specified GUID.
        /// </summary>
        /// <param name="blobID">A GUID representing the blob.</param>
        private BlobID(Guid blobID) {
            _guid = blobID;
        }

        /// <summary>
        /// Initialize the object from a blob ID string.
        /// </summary>
        public BlobID(string blobID) {

            try {
                _guid = new Guid(blobID);

            } catch( Exception e ) {
                Console.WriteLine("ERROR : Error parsing GUID \"{0}\" {1}\n{2}", blobID, e.Message, e.StackTrace);
                // Malformed or null text is not rethrown: it is logged and replaced by a fresh
                // random GUID. Two parses of the same bad text therefore give different IDs, and
                // neither equals Null.
                _guid = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Initialize the object from a byte array object.
        /// </summary>
        public BlobID(byte[] blobID) {
            // The array must hold exactly Size (16) bytes. Null or any other length throws here,
            // since this constructor catches nothing.
            _guid = new Guid(blobID);
        }

        #endregion

        #region GetNext

        /// <summary>
        /// Factory method for creating a new Blob ID.
        /// </summary>
        /// <returns>A unique blob ID.</returns>
        public static BlobID New() {
            return new BlobID(Guid.NewGuid());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Is this a Null ID?
        /// </summary>
        public bool IsNull() {
            return _guid == Guid.Empty;
        }

        /// <summary>
        /// Is the blob ID valid?
        /// </summary>
        public bool IsValid() {
            return _guid != Guid.Empty;
        }

        /// <summary>
        /// Compare two BlobID objects for equality.
        /// </summary>
        public bool Equals(BlobID o) {
            return _guid.Equals( o.BlobGUID );
        }
        
        /// <summary>
        /// Compare two BlobID objects for equality.
        /// </summary>
        public override bool Equals(object o) {
            // Only a boxed BlobID can match; null or any other type gives false.
            return o is BlobID && Equals((BlobID)o);
        }

        /// <summary>
        /// Compare two BlobID objects for equality.
        /// </summary>
        public static bool operator == (BlobID op1, BlobID op2) {
            return op1.Equals( op2 );
        }

        /// <summary>
        /// Compare two BlobID objects for equality.
        /// </summary>
        public static bool operator != (BlobID op1, BlobID op2) {
            return !op1.Equals( op2 );
        }

        /// <summary>
        /// Get a hash code for the blob ID.
        /// </summary>
        public override int GetHashCode() {
            // This uses the same GUID as Equals, so equal IDs always hash alike.
            return _guid.GetHashCode();
        }
    
        /// <summary>
        /// Get blob ID as a byte array.
        /// </summary>
        public byte[] ToByteArray() {
            // The layout matches what the byte[] constructor expects, so the bytes round-trip to
            // an equal ID.
            return _guid.ToByteArray();
        }

        /// <summary>
        /// Get blob ID as a GUID.
        /// </summary>
        public Guid ToGuid() {
            return _guid;
        }

        /// <summary>
        /// Get blob ID as a string.
        /// </summary>
        public override String ToString() {
            // The 36-character hyphenated form is accepted by the string constructor, so text
            // round-trips.
            return _guid.ToString();
        }


		#endregion
	}   
}
