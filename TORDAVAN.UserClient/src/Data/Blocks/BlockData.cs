/*
 * Converts measurement blocks to and from a binary layout carried in a BlobData. Each concrete
 * subclass is tagged with one BlockType attribute, which gives its type byte and mime type, and
 * with BlockTypeVersion attributes listing the versions it can read; writing always uses the
 * highest listed version. Writing runs Pack() → ToArray() → the subclass's Pack(BinaryWriter),
 * which starts with WriteTypeVersion. Reading runs Unpack, which peeks at the first byte to choose
 * the subclass, rewinds the stream, and calls that subclass's static Unpack; that method calls
 * ReadTypeVersion to check the header before it reads its own fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using static TORDAVAN.General.Result;
using Tools.General;
using static VELNENEX.Core.Types.Blob;
using Tools.Lighting.Quantities;
using ArgumentException = System.ArgumentException;
using Version = Tools.General.Version;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Data.Blocks
{
    /// <summary>
    /// Base of every block. The runtime type's attributes drive the type byte, mime type and
    /// version checks, so each subclass needs its own attributes.
    /// </summary>
    public abstract class BlockData
    {
        protected static void Register()
        {
        }


        /// <summary>
        /// returns BlobData with missing mimeType and null Data
        /// </summary>
        public static BlobData Empty()
        {
            return BlobData.Empty;
        }


        /// <summary>
        /// Puts blockData  to a BlobData 
        /// </summary>
        public BlobData Pack()
        {
            // The mime type comes from the runtime type's BlockType attribute. A subclass without
            // one makes this throw ArgumentException.
            var mimeType = GetMimeType(GetType());
            return new BlobData(mimeType)
            {
                Data = ToArray()
            };
        }

        /// <summary>
        /// Serializes through the subclass's Pack(BinaryWriter). Flush runs before ToArray so
        /// nothing still buffered in the writer is left out of the returned bytes.
        /// </summary>
        public byte[] ToArray()
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new BinaryWriter(memoryStream))
            {
                Pack(writer);
                writer.Flush();
                return memoryStream.ToArray();
            }
        }



        /// <summary>
        /// Tries to unpack BlobData into BlockData instance.
        /// </summary>
        public static BlockData TryUnpack(BlobData blobData, Scope targetScope = null)
        {
            // Only UnpackException and its subclasses become null here. The InvalidDataException
            // thrown for an unknown type byte, and any other exception, still reach the caller.
            try
            {
                return Unpack(blobData, targetScope);
            }
            catch (UnpackException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unpacks BlobData into BlockData instance
        /// </summary>
        public static BlockData Unpack(BlobData blobData, Scope targetScope = null)
        {
            // Null data is rejected here, before the MemoryStream constructor would throw an
            // exception of a different kind.
            if (blobData.Data == null)
            {
                throw new NotEnoughDataException("Data of BLOB is null.");
            }

            using (var memoryStream = new MemoryStream(blobData.Data))
            {
                if (memoryStream.Length == 0)
                {
                    throw new NotEnoughDataException("No data to unpack. BLOB is empty.");
                }

                using (var reader = new BinaryReader(memoryStream))
                {
                    // The first byte only chooses which subclass reads the blob. The stream is
                    // rewound to 0 because each subclass's Unpack reads the whole header again
                    // through ReadTypeVersion. A byte that matches no case falls through to the
                    // default branch.
                    var blockType = (BlockType)reader.ReadByte();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    switch (blockType)
                    {
                        case BlockType.Burnin:
                            return Burnin.Unpack(reader, targetScope);
                        case BlockType.Grid:
                            return GridData.Unpack(reader, targetScope);
                        case BlockType.Scan:
                            return ScanData.Unpack(reader, targetScope);
                        case BlockType.MultiScan:
                            return MultiScan.Unpack(reader, targetScope);
                        case BlockType.ColorScan:
                            return ColorScanData.Unpack(reader, targetScope);
                        // These three readers take no target scope.
                        case BlockType.FloatArray:
                            return FloatData.Unpack(reader);
                        case BlockType.Function1D:
                            return Function1D.Unpack(reader);
                        case BlockType.DoubleArray:
                            return DoubleData.Unpack(reader);
                        // ByMimeType has no reader of its own and is rejected together with
                        // unknown values.
                        case BlockType.ByMimeType:
                        default:
                            throw new InvalidDataException("Unknown block type.");
                    }
                }
            }
        }

        #region unpack helpers


        /// <summary>
        /// Writes block type and version into writer.
        /// </summary>
        protected void WriteTypeVersion(BinaryWriter writer)
        {
            // The header is the type byte, then the major version, then the revision.
            // ReadTypeVersion reads them back as three single bytes in this same order.
            var blockType = GetBlockType(GetType());
            var version = GetMostRecentVersion(GetType());

            writer.Write((byte)blockType);
            writer.Write(version.MajorVersion);
            writer.Write(version.Revision);
        }

        /// <summary>
        /// Reads block type and version from reader and validates it by calling <code>ValidateTypeVersion</code>.
        /// </summary>
        protected Version ReadTypeVersion(BinaryReader reader)
        {
            try
            {
                // A type byte that matches no BlockType value is rejected before the version is
                // read.
                var unpackedBlockType = reader.ReadByte();
                if (!Enum.IsDefined(typeof(BlockType), unpackedBlockType))
                {
                    throw new InvalidDataException("Invalid block type byte.");
                }
                var majorVersionByte = reader.ReadByte();
                // A major version of 0 is never valid. The revision byte may take any value from 0
                // to 255.
                if (majorVersionByte == 0)
                {
                    throw new InvalidDataException("Invalid version byte. Expected 1 or larger.");
                }
                var revisionByte = reader.ReadByte();
                var unpackedVersion = new Version(majorVersionByte, revisionByte);
                ValidateTypeVersion(unpackedBlockType, unpackedVersion);
                return unpackedVersion;
            }
            catch (EndOfStreamException ex)
            {
                throw new NotEnoughDataException(ex);
            }
            catch (IOException ex)
            {
                throw new UnpackException("Unexpected IO exception", ex);
            }
        }

        /// <summary>
        /// Compares the header with this instance's own attributes. For example, a Burnin fed a
        /// Grid header fails with InvalidDataException. A Burnin header marked 1.3 fails with
        /// UnknownVersionException, because Burnin declares only 1.0 to 1.2.
        /// </summary>
        private void ValidateTypeVersion(byte unpackedBlockType, Version unpackedVersion)
        {
            var expectedBlockType = (byte)GetBlockType(GetType());
            if (expectedBlockType != unpackedBlockType)
            {
                var message = $"Expected block type {expectedBlockType} but found {unpackedBlockType}";
                throw new InvalidDataException(message);
            }

            if (!IsKnownVersion(unpackedVersion))
            {
                throw new UnknownVersionException(GetType(), unpackedVersion);
            }
        }

        /// <summary>
        /// Reads a DateTime from reader.
        /// </summary>
        /// <remarks>This method is solely here to make it available to all subclasses.</remarks>
        /// <param name="reader">Binary reader instance</param>
        /// <returns>Valid DateTime value, either Kind Unspecified, Local or Utc</returns>
        protected static DateTime ReadDateTime(BinaryReader reader)
        {
            // Reads 8 bytes. FromBinary keeps the DateTime Kind in the high bits, and a value it
            // rejects is rethrown as InvalidDataException. An EndOfStreamException from ReadInt64
            // is not caught here.
            var binaryRepresentation = reader.ReadInt64();
            try
            {
                return DateTime.FromBinary(binaryRepresentation);
            }
            catch (ArgumentException e)
            {
                throw new InvalidDataException("Not a valid DateTime", e);
            }
        }

        /// <summary>
        /// Reads unit from reader.
        /// </summary>
        /// <remarks>This method is solely here to make it available to all subclasses.</remarks>
        /// <param name="reader">Binary reader instance</param>
        /// <returns>Defined unit value</returns>
        /// <exception cref="InvalidDataException">When no defined unit value is found.</exception>
        protected static ResultUnit ReadResultUnit(BinaryReader reader)
        {
            // The unit is one byte. A value that names no ResultUnit is rejected rather than cast
            // through.
            var unitByte = reader.ReadByte();
            var unit = (ResultUnit)unitByte;
            if (!Enum.IsDefined(typeof(ResultUnit), unit))
            {
                throw new InvalidDataException("Not a valid Unit");
            }

            return unit;
        }

        /// <summary>
        /// Generates a lazy sequence of single precision floating-point numbers. The count numbers must be available in reader.
        /// </summary>
        /// <param name="reader">Binary reader instance</param>
        /// <param name="numberOfValues">Number of values to read</param>
        /// <returns>Sequence of single precision floating-point numbers, read from reader</returns>
        protected static IEnumerable<float> ReadSingles(BinaryReader reader, int numberOfValues)
        {
            // The sequence is lazy: nothing is read until it is enumerated. Enumerating it a
            // second time reads further values from wherever the reader is at that moment.
            var count = 0;
            while (count < numberOfValues)
            {
                yield return reader.ReadSingle();
                count++;
            }
        }
        #endregion unpack helpers

        public bool IsKnownVersion(Version version)
        {
            // Matches the version exactly against the declared list, using Version's own equality.
            return GetAllKnownVersions(GetType()).Contains(version);
        }

        public static IEnumerable<Version> GetAllKnownVersions(Type type)
        {
            // Inherited attributes are ignored, so each subclass must declare its own versions.
            // Burnin, for example, lists its own versions even though it derives from ScanData.
            var versionAttributes = type.GetCustomAttributes(false).OfType<BlockTypeVersionAttribute>().ToList();
            var versions = versionAttributes.Select(attribute => attribute.Version).ToList();
            if (versions.Count == 0)
            {
                var message = $"The type {type} does not have any BlockTypeVersion attributes. Did you forget to add one?";
                throw new ArgumentException(message);
            }

            return versions;
        }

        public static Version GetMostRecentVersion(Type type)
        {
            // Sorts by major version, then by revision, and takes the last. For 1.0, 1.1 and 1.2
            // the result is 1.2.
            return GetAllKnownVersions(type)
                .OrderBy(version => version.MajorVersion)
                .ThenBy(version => version.Revision)
                .Last();
        }

        private static BlockTypeAttribute GetBlockTypeAttribute(Type type)
        {
            var attributes = type.GetCustomAttributes(false).OfType<BlockTypeAttribute>().ToList();
            if (attributes.Count == 0)
            {
                var message = $"The type {type} does not have a BlockType attribute. Did you forget to add one?";
                throw new ArgumentException(message);
            }

            // AllowMultiple = false on BlockTypeAttribute keeps ordinary attribute syntax from
            // ever producing a second one.
            if (attributes.Count > 1)
            {
                var message = $"The type {type} has more than one BlockType attribute. This should not be possible.";
                throw new ArgumentException(message);
            }

            return attributes.First();
        }

        public static BlockType GetBlockType(Type type)
        {
            return GetBlockTypeAttribute(type).BlockType;
        }

        public static string GetMimeType(Type type)
        {
            return GetBlockTypeAttribute(type).MimeType;
        }

        public abstract void Multiply(double factor);
        public abstract void SetUnit(ResultUnit newUnit);
        public abstract void SetDistance(Length newDistance);
        public abstract void Dump();

        /// <summary>
        /// Unpack chooses the subclass from the first byte, so each implementation starts with
        /// WriteTypeVersion.
        /// </summary>
        public abstract void Pack(BinaryWriter writer);
    }

    /// <summary>
    /// Gives a block class its type byte for the binary header and its mime type for BlobData.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BlockTypeAttribute : Attribute
    {
        public BlockType BlockType { get; private set; }
        public string MimeType { get; private set; }
        public BlockTypeAttribute(BlockType blockType, string mimeType)
        {
            BlockType = blockType;
            MimeType = mimeType;
        }
    }

    /// <summary>
    /// Raised when a header carries a well-formed version that the block class does not list. It
    /// derives from UnpackException, so TryUnpack turns it into null.
    /// </summary>
    public class UnknownVersionException : UnpackException
    {
        public Version Version { get; private set; }
        public UnknownVersionException(Type blockClass, Version version)
            : base($"Unknown version {version} of block {blockClass?.Name}")
        {
            Version = version;
        }
    }
    /// <summary>
    /// Multiple attributes are allowed, one for each version the class can read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BlockTypeVersionAttribute : Attribute
    {
        public Version Version { get; private set; }
        public BlockTypeVersionAttribute(byte majorVersion, byte revision) => Version = new Version(majorVersion, revision);
    }
}
