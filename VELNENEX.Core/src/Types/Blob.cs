/*
 * Handles blob property values, each a 16-byte ID with an optional MIME type and byte content: it
 * creates the source, babbling and proxy properties, does binary serialization, XML import and
 * export, copying and loading from files. The binary form written by _SerializeBlob and read back
 * by _Deserialize is 16 ID bytes and a reference flag; only a non-reference written with
 * includeData adds the MIME string and the length-prefixed bytes. Property serialization and
 * remote import send only the reference form, and _RemoteImport stores the content with the
 * repository's WriteBlob first. BlobData is a struct, so assigning it copies its fields, but the
 * copies share the same Data array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;

using System.IO;
using System.Reflection;

using System.Security.Cryptography;

using System.Xml;

using Tools.General;
using Tools.General.IO;

using VELNENEX.Core.Modification;

using log4net;

namespace VELNENEX.Core.Types
{
    /// <summary>
    /// Type handler whose value type is the nested BlobData struct; its static helpers need no
    /// instance.
    /// </summary>
    public class Blob : VELNENEX.Core.Types.Type
    {
        /// <summary>
        /// Logger named after this class, used for read failures in _Deserialize, invalid import
        /// elements and LoadFromFile errors.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Element for an ID-only reference: _Export writes it when SkipBlobData is set, and both
        /// import methods read it as a reference.
        /// </summary>
        public const string elementBlobRef = "Blob";
        /// <summary>
        /// Element that carries the ID, MIME type and length attributes, with the content as base64
        /// text.
        /// </summary>
        public const string elementBlobData = "BlobData";

        /// <summary>
        /// Attribute names on the XML elements; Length tells ReadBase64Content how many decoded
        /// bytes to keep.
        /// </summary>
        public const string attrBlobID = "ID";
        public const string attrMimeType = "Mime-Type";
        public const string attrLength = "Length";

        // constructor
        public Blob(IComplexProperty parent) : base(parent, typeof(Blob.BlobData)) { }

        // _Create[Source|Babbling|Proxy]Property methods
        public override IPropertyBase _CreateSourceProperty (Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // Closes the generic property class over the parent's index type at run time, since
            // that type is only known here as a System.Type value.
            System.Type t_prop=typeof(BlobSourceProperty<>).MakeGenericType(new[] { parentIndexType});
            // Activator picks the constructor that matches five arguments: this type, the parent,
            // its index and two nulls.
            IPropertyBase result=(IPropertyBase)Activator.CreateInstance(t_prop, new object [] {this, parent, parentIndex, null, null});
            return result;
        }
        public override IPropertyBase _CreateBabblingProperty(Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // Same construction as in _CreateSourceProperty, for the babbling property class.
            System.Type t_prop=typeof(BlobBabblingProperty<>).MakeGenericType(new[] { parentIndexType});
            IPropertyBase result=(IPropertyBase)Activator.CreateInstance(t_prop, new object [] {this, parent, parentIndex, null, null});
            return result;
        }
        public override IPropertyBase _CreateProxyProperty(Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Same construction again, for the proxy property class.
            System.Type t_prop=typeof(BlobProxyProperty<>).MakeGenericType(new System.Type [] { parentIndexType});
            IPropertyBase result=(IPropertyBase)Activator.CreateInstance(t_prop, new object [] {this, parent, parentIndex, null, null});
            return result;
        }

        // _Reorganize method

        public override void _Reorganize(ReorganisationContext context, IPropertyBase prop)
        {
        }

        // _Serialize, _ToByteArray, _Deserialize and _FromByteArray methods

        public static void _SerializeBlob(BlobData data, BinaryWriter output, bool includeData=false)
        {
            // Content is written only when the caller asks for it and the value is not a
            // reference; a reference is always written as just its ID. With includeData false the
            // result is 17 bytes: 16 ID bytes and a true flag.
            bool asReference=!includeData || data.IsReference;
            // Exactly 16 bytes are taken from the ID's byte form; _Deserialize reads the same 16
            // back for version 2 and later.
            output.Write(data.ID.ToByteArray(), 0, 16);
            // The flag tells readers of version 3 and later whether a MIME type and content
            // follow.
            output.Write(asReference);

            if(!asReference)
            {
                // A null MIME type is written as an empty string, so the reader's ReadString
                // always finds a length-prefixed string; it comes back as "" rather than null.
                if(data.MimeType!=null)
                {
                    output.Write(data.MimeType);
                }
                else
                {
                    output.Write(""); 
                }

                // Null and empty content both write length 0 with no bytes, and the BlobData
                // constructor turns length 0 back into a null Data. Example: MIME "image/png" with
                // 3 bytes gives 16+1+1+9+4+3 = 34 bytes, where the 1 before the 9 is the string's
                // length prefix.
                if (data.Data != null && 0 < data.Data.Length)
                {
                    output.Write(data.Data.Length);
                    output.Write(data.Data);
                }
                else  // no data
                {
                    output.Write(0);
                }
            }
        }
        public static byte[] _BlobToByteArray(BlobData value, bool includeData=false)
        {
            var stream=new System.IO.MemoryStream();
            var bw=new BinaryWriter(stream);
            _SerializeBlob(value, bw, includeData);
            // Flush pushes anything the writer still holds into the stream before ToArray copies
            // it out.
            bw.Flush();
            return stream.ToArray();
        }
        public override byte[] _ToByteArray(object value)
        {
            BlobData data;
            // A null value becomes BlobData.Empty, the default struct. Because includeData stays
            // false, only the reference form is produced.
            if (value != null)
                data = (BlobData)value;
            else
                data = Blob.BlobData.Empty;
            return _BlobToByteArray(data);
        }
        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            // A non-blob property writes nothing, so the stream gets no placeholder bytes for it.
            IValueProperty<BlobData> blob=prop as IValueProperty<BlobData>;
            if(blob!=null)
            {
                // Only the ID and a true reference flag are written; the content bytes are not
                // part of property serialization.
                _SerializeBlob(blob.Value, output);
            }
        }
        public static BlobData _Deserialize(IDeserializationContext context, BinaryReader input)
        {
            BlobData result;
            byte[] blobID_Bytes;
            BlobID blobID;
            bool isRef=false;
            // The version sets the layout: versions up to 1 have neither ID nor flag, version 2
            // adds the 16 ID bytes and version 3 adds the reference flag.
            if(2<=context.Version) // the blob ID is included from version 2 on
            {
                // ReadBytes returns fewer than 16 bytes at the end of the stream rather than
                // throwing; the catch block checks that length.
                blobID_Bytes=input.ReadBytes(16);
            }
            else
            {
                blobID_Bytes=null;
            }
            try
            {
                if(3<=context.Version) 
                {
                    // Before version 3 there is no flag, so the value is always read as full
                    // content.
                    isRef=input.ReadBoolean();
                }
                if (!isRef)
                {
                    string mimeType = input.ReadString();
                    int length = input.ReadInt32();
                    byte[] data = input.ReadBytes(length);
                    // Streams of version 1 or lower carry no ID, so one is made: BlobID.Null for
                    // empty content and a new ID otherwise.
                    if (context.Version <= 1)
                    {
                        if (length == 0)
                            blobID = BlobID.Null;
                        else
                            blobID = BlobID.New();
                    }
                    else
                    {
                        blobID = new BlobID(blobID_Bytes);
                    }
                    result = new BlobData(blobID, mimeType, data);
                }
                else
                {
                    blobID = new BlobID(blobID_Bytes);
                    // A reference carries no MIME type or bytes; only its ID is kept.
                    result = VELNENEX.Core.Types.Blob.BlobData.CreateReference(blobID);
                }
            } 
            catch(Exception x) 
            {
                // Any read failure, such as the stream ending early, is logged and turned into a
                // reference instead of being rethrown.
                Log.ErrorFormat("crash reading blob : {0}", x);
                // The ID is kept when all 16 of its bytes were read. Otherwise a new ID is used,
                // and that includes versions below 2, where no ID bytes were read.
                if (blobID_Bytes == null || blobID_Bytes.Length != 16) 
                    blobID = BlobID.New();
                else 
                    blobID = new BlobID(blobID_Bytes);
                result = Blob.BlobData.CreateReference(blobID);
            } 

            return result;
        }
        public static BlobData _FromByteArray(byte[] data)
        {
            var stream=new System.IO.MemoryStream(data);
            var br=new BinaryReader(stream);
            // Version 3 matches what _SerializeBlob writes: the ID, the flag, then content only
            // for non-references.
            return _Deserialize(new DeserializationContext(3), br);
        }
        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            IValueProperty<BlobData> blob=target as IValueProperty<BlobData>;
            // For a non-blob target the stream is not read at all, so the reader does not advance
            // past this field.
            if(blob!=null)
            {
                blob._Value=_Deserialize(context, input);
            }
        }

        // _LocalCopy method

        public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase /* src */ source, IRepository dstRepository, IPropertyBase target)
        {
            IValueProperty<BlobData> srcValueProperty = source as IValueProperty<BlobData>;
            IValueProperty<BlobData> dstValueProperty = target as IValueProperty<BlobData>;

            // Nothing is copied unless both sides are blob properties.
            if (srcValueProperty != null && dstValueProperty != null)
            {
                // Clone gives the copy a new BlobID. A reference keeps its ID, since only the ID
                // leads to its stored data.
                dstValueProperty.Value = srcValueProperty.Value.IsReference ? srcValueProperty.Value : srcValueProperty.Value.Clone();
            }

            return null;
        }

        // _Import, _RemoteImport, _ImportOA methods
        private static byte[] ReadBase64Content(XmlReader reader, int length)
        {
            // A missing or invalid Length attribute arrives here as 0 and gives an empty array
            // without consuming the base64 text.
            if (length <= 0) return new byte[0];
            // The buffer is at most 81920 bytes and longer content is read in chunks. Example:
            // length 100000 reads up to 81920 bytes, then up to the remaining 18080.
            var buffer = new byte[Math.Min(length, 81920)];
            using (var stream = new MemoryStream())
            {
                int read;
                // The loop stops when length bytes are collected or the text runs out, so shorter
                // content gives a shorter array.
                while (stream.Length < length && (read = reader.ReadContentAsBase64(buffer, 0, (int)Math.Min(buffer.Length, length - stream.Length))) > 0)
                    stream.Write(buffer, 0, read);
                // Decodes and discards any base64 beyond length. This leaves the reader past the
                // text, so the caller's next Read moves past the end tag.
                while (reader.ReadContentAsBase64(buffer, 0, buffer.Length) > 0) { }
                return stream.ToArray();
            }
        }
        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            // load blob from XML file (XML file, not the repository)
            var blob=target as IValueProperty<BlobData>;
            // Acts only when the reader is on an element; otherwise nothing is read and the
            // current EOF state is returned.
            if(blob!=null && context.Reader.NodeType == XmlNodeType.Element)
            {
                if (context.Reader.Name == elementBlobData)
                {
                    string blobIDString = context.Reader.GetAttribute(attrBlobID);
                    BlobID blobID;
                    // Without an ID attribute a new ID is created; this matches _Export, which
                    // leaves the attribute out for invalid IDs.
                    if (string.IsNullOrEmpty(blobIDString))
                        blobID = BlobID.New();
                    else
                        blobID = new BlobID(blobIDString);

                    // GetAttribute returns null for a missing MIME type, so it stays null here,
                    // unlike in the binary form.
                    string mimeType = context.Reader.GetAttribute(attrMimeType);
                    // The null-array constructor leaves Data null; it is then set to an empty
                    // array, so an empty element yields zero bytes rather than null.
                    var data = new BlobData(blobID, mimeType, null as byte[]);
                    int length;
                    // A missing or non-numeric Length leaves length at 0, since TryParse sets its
                    // out value to 0 on failure.
                    int.TryParse(context.Reader.GetAttribute(attrLength), out length);
                    data.Data = new byte[0];
                    if (!context.Reader.IsEmptyElement)
                    {
                        // Moves from the start tag onto the base64 text before decoding.
                        context.Reader.Read();
                        data.Data = ReadBase64Content(context.Reader, length);
                    }
                    // Moves past the end tag, or past the element itself when it was empty,
                    // leaving the reader on the next node for the caller.
                    context.Reader.Read();
                    blob._Value = data;
                }
                else if (context.Reader.Name == elementBlobRef)
                {
                    string blobIDString = context.Reader.GetAttribute(attrBlobID);
                    // A Blob element without an ID leaves the property's value unchanged.
                    if (!string.IsNullOrEmpty(blobIDString))
                    {
                        BlobID blobID = new BlobID(blobIDString);
                        blob._Value = Blob.BlobData.CreateReference(blobID);
                    }
                    if(!context.Reader.IsEmptyElement)
                    {
                        context.Reader.Read();
                    }
                    context.Reader.Read();
                }
                // error
                else
                {
                    // An unknown element is logged and skipped by a single Read, and the import
                    // goes on with the next node.
                    Log.ErrorFormat("(Blob.Import) Invalid element: {0}", context.Reader.Name);
                    context.Reader.Read();
                }
            }

            // Returns whether the reader has reached the end of the document.
            return context.Reader.EOF;
        }
        public override bool _RemoteImport(ImportContext context, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
        {
            // load blob from XML file and push it as modification
            if (context.Reader.NodeType == XmlNodeType.Element)
            {
                // Parses the BlobData element as _Import does, but stores the content in the
                // repository instead of setting a property.
                if (context.Reader.Name == elementBlobData)
                {
                    string blobIDString = context.Reader.GetAttribute(attrBlobID);
                    BlobID blobID;
                    if (string.IsNullOrEmpty(blobIDString))
                        blobID = BlobID.New();
                    else
                        blobID = new BlobID(blobIDString);

                    string mimeType = context.Reader.GetAttribute(attrMimeType);
                    var data = new BlobData(blobID, mimeType, null as byte[]);
                    int length;
                    int.TryParse(context.Reader.GetAttribute(attrLength), out length);
                    data.Data = new byte[0];
                    if (!context.Reader.IsEmptyElement)
                    {
                        context.Reader.Read();
                        data.Data = ReadBase64Content(context.Reader, length);
                    }

                    // The content goes to the repository first. The pushed modification then
                    // carries only the 17-byte reference form with the same ID.
                    context.Repository.WriteBlob(data);
                    data = Blob.BlobData.CreateReference(data.ID);
                    context.Repository.PushModification(new ValueChanged(detailHead, _BlobToByteArray(data)));

                    context.Reader.Read();
                }
                else if (context.Reader.Name == elementBlobRef)
                {
                    string blobIDString = context.Reader.GetAttribute(attrBlobID);
                    if (!string.IsNullOrEmpty(blobIDString))
                    {
                        BlobID blobID = new BlobID(blobIDString);
                        BlobData data = Blob.BlobData.CreateReference(blobID);
                        // A reference element pushes a modification only when it names an ID.
                        context.Repository.PushModification(new ValueChanged(detailHead, _BlobToByteArray(data)));
                    }
                    if (!context.Reader.IsEmptyElement)
                    {
                        context.Reader.Read();
                    }
                    context.Reader.Read();
                }
                // error
                else
                {
                    Log.ErrorFormat("(Blob.RemoteImport) Invalid element: {0}", context.Reader.Name);
                    context.Reader.Read();
                }
            }

            return context.Reader.EOF;
        }
        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<BlobData> blob=target as IValueProperty<BlobData>;
            BlobData data;
            // Parsing is left to the context. The property is set only when it holds blobs and the
            // context reports success, and the return value tells the caller which happened.
            if(blob!=null && context._ImportBlob(followers, out data))
            {
                blob.Value=data;
                return true;
            }
            else
            {
                return false;
            }
        }

        // _Export method 

        public override void _Export(IExportContext context, IPropertyBase /* src */ prop)
        {
            // save Blob property contents in XML format (XML file, not the repository)
            IValueProperty<BlobData> blob=prop as IValueProperty<BlobData>;
            if (blob != null)
            {
                // With SkipBlobData only an ID-only Blob element is written, and _Import later
                // turns it into a reference rather than content.
                if ((context.Options & ExportOptions.SkipBlobData) != 0)
                {
                    context.Writer.WriteStartElement(elementBlobRef);
                    context.Writer.WriteAttributeString(attrBlobID, blob.Value.ID.ToString());
                    context.Writer.WriteEndElement();
                    return;
                }
                context.Writer.WriteStartElement(elementBlobData);
                {
                    // An invalid ID is left out, so importing this element creates a new ID.
                    if (blob.Value.ID.IsValid())
                        context.Writer.WriteAttributeString(attrBlobID, blob.Value.ID.ToString());
                    // All attributes must come before WriteBase64, because writing content closes
                    // the start tag.
                    if (blob.Value.MimeType != null)
                    {
                        context.Writer.WriteAttributeString(attrMimeType, blob.Value.MimeType);
                    }
                    else
                    {
                        // A null MIME type is exported as an empty attribute, so it imports as an
                        // empty string.
                        context.Writer.WriteAttributeString(attrMimeType, "");
                    }
                    if (blob.Value.Data != null)
                    {
                        // Length lets ReadBase64Content size its buffer and stop at the right byte
                        // count on import.
                        context.Writer.WriteAttributeString(attrLength, blob.Value.Data.Length.ToString());
                        context.Writer.WriteBase64(blob.Value.Data, 0, blob.Value.Data.Length);
                    }
                    else
                    {
                        // With no content the element is closed as empty, and _Import then sets
                        // Data to an empty array rather than null.
                        context.Writer.WriteAttributeString(attrLength, "0");
                    }
                }
                context.Writer.WriteEndElement();
            }
        }

        // other methods

        public static BlobData LoadFromFile(string fileName)
        {
            // The fallback result for when anything below throws: a new ID, no MIME type and null
            // Data.
            BlobData result = new BlobData(null as string, 0);
            try
            {
                string mimeType;
                // Icons are loaded through System.Drawing.Icon and saved again, so the stored
                // bytes are the icon as Icon.Save writes it, not a copy of the file.
                if (fileName.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
                {
                    mimeType = "image/x-icon";
                    var icon = new System.Drawing.Icon(fileName);
                    var stream = new MemoryStream();
                    icon.Save(stream);
                    // The array this constructor allocates is replaced at once by the stream's
                    // contents.
                    result = new BlobData(mimeType, stream.Length);
                    result.Data = stream.ToArray();
                }
                else
                {
                    var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // Seeking to the end gives the file length in bytes, which sets the size of
                    // Data.
                    file.Seek(0, SeekOrigin.End);
                    long length = file.Position;
                    file.Seek(0, SeekOrigin.Begin);
                    // The MIME type comes only from the extension, compared without regard to
                    // case, and the file contents are not examined; an unmatched extension gives
                    // "unknown/unknown".
                    if (fileName.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/gif";
                    else if (fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/png";
                    else if (fileName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/bitmap";
                    else if (fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/jpeg";
                    else if (fileName.EndsWith(".tif", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/tiff";
                    else if (fileName.EndsWith(".xps", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/xps";
                    else
                        mimeType = "unknown/unknown";

                    result = new BlobData(mimeType, length);
                    // One Read call fills the array the constructor allocated from length.
                    file.Read(result.Data, 0, (int)length);
                    file.Close();
                }
            }
            catch (Exception x)
            {
                // Only the exception message is logged, and the caller gets whatever result was
                // set when the exception occurred.
                Log.ErrorFormat("(Blob) {0}", x.Message);
            }
            return result;
        }

        /// <summary>
        /// A blob value: the ID that names it, an optional MIME type, the content bytes and a flag
        /// that marks an ID-only reference.
        /// </summary>
        public struct BlobData
        {
            /// <summary>
            /// The ID is fixed at construction; Clone gives a copy under a new ID.
            /// </summary>
            public readonly BlobID ID;
            public string MimeType;
            public byte[] Data;

            /// <summary>
            /// The default struct, with every field unset and IsReference false.
            /// </summary>
            public static readonly BlobData Empty;

            /// <summary>
            /// A positive length allocates a zeroed array, while zero or a negative length leaves
            /// Data null, so empty content from this constructor is always null. The this() call
            /// initialises every field, which a struct needs before its auto-property can be set.
            /// </summary>
            public BlobData(BlobID blobID, string mimeType, long length)
                : this()
            {
                ID = blobID;
                MimeType = mimeType;
                if(0<length)
                    Data=new byte[length];
                else
                    Data=null;
                IsReference = false;
            }
            public BlobData(BlobID blobID)
                : this(blobID, null, 0)
            { }
            public BlobData(string mimeType, long length)
                : this(BlobID.New(), mimeType, length)
            { }
            public BlobData(string mimeType)
                : this(mimeType, 0)
            {
                ;
            }
            /// <summary>
            /// The bytes are copied into a new array, so later changes to the caller's array do not
            /// reach this value.
            /// </summary>
            public BlobData(BlobID blobID, string mimeType, byte[] data)
                : this(blobID, mimeType, (null!=data)?data.Length:0)
            {
                if (data != null && 0 < data.Length)
                {
                    global::System.Array.Copy(data, Data, data.Length);
                }
            }
            public BlobData(string mimeType, byte[] data)
                : this(BlobID.New(), mimeType, data)
            { }
            /// <summary>
            /// A reference holds just an ID, with a null MIME type and null Data. IsReference can
            /// be set here because the private setter is visible inside the struct.
            /// </summary>
            public static BlobData CreateReference(BlobID id)
            {
                return new BlobData(id) { IsReference = true };
            }
            /// <summary>
            /// Takes only the ID of the given value; its MIME type and bytes are dropped.
            /// </summary>
            public static BlobData CreateReference(BlobData data)
            {
                return new BlobData(data.ID) { IsReference = true };
            }
            /// <summary>
            /// A reference made by CreateReference counts as empty, since its Data is null.
            /// </summary>
            public bool IsEmpty { get { return Data == null || Data.LongLength == 0; } }
            /// <summary>
            /// True for a non-reference with a valid ID. Data is not checked, so a blob with no
            /// bytes can still report HasData.
            /// </summary>
            public bool HasData { get { return !IsReference ? ID.IsValid() : false; } }
            public bool IsReference { get; private set; }

            /// <summary>
            /// The copy gets a new ID and its own array, keeping the MIME type and the reference
            /// flag. Data.ToArray makes one copy and the constructor copies it again.
            /// </summary>
            public BlobData Clone()
            {
                if (Data != null)
                    return new BlobData(BlobID.New(), MimeType, Data.ToArray()) { IsReference = IsReference };
                else
                    return new BlobData(BlobID.New(), MimeType, null as byte[]) { IsReference = IsReference };
            }
            /// <summary>
            /// A rough memory estimate: one pointer size for each reference field, 16 ID bytes, two
            /// bytes per MIME character and the data length. Example in a 64-bit process with
            /// "image/png" and 1000 bytes: 8+16+8+18+8+1000 = 1058.
            /// </summary>
            public long Size
            {
                get
                {
                    return
                        (global::System.IntPtr.Size) +
                        (16) +
                        (global::System.IntPtr.Size) + ((MimeType != null) ? (MimeType.Length * 2) : 0) +
                        (global::System.IntPtr.Size) + ((Data != null) ? Data.LongLength : 0);
                }
            }

            /// <summary>
            /// Shows only the ID, not the MIME type or size.
            /// </summary>
            public override string ToString()
            {
                return ID.ToString();
            }
        }
    }
}
