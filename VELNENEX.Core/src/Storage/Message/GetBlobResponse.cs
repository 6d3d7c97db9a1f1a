/*
 * Carries a blob either as a decoded BlobData value or as raw bytes, converting lazily between the
 * two forms. The server builds it from a value, and Output writes the bytes. The client builds it
 * from the rest of the stream or from a buffer slice and decodes only on the first read of
 * BlobValue.
 */
using Stream = System.IO.Stream;
using Blob=VELNENEX.Core.Types.Blob;
using Lang = System.Linq;
using System.IO;
using Core = ICSharpCode.SharpZipLib.Core;

namespace VELNENEX.Core.Storage.Message
{
	public class GetBlobResponse : Response
	{
		#region members

		private Blob.BlobData? m_BlobValue;
		private byte[] m_BlobData;

		#endregion

		public GetBlobResponse(Blob.BlobData blob, ObjectID repositoryID) : base(31, repositoryID)
		{
			this.BlobValue = blob;
		}

		public GetBlobResponse(BinaryReader reader) : base(31, reader)
		{
			this.m_BlobValue = null;
			this.m_BlobData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}
		public GetBlobResponse(byte[] buffer, int offset, int length, ObjectID repositoryID) : base(31, repositoryID)
		{
			this.m_BlobValue = null;
			this.m_BlobData = new byte[length];
			int idx = offset;
			for (int i = 0; i < length; i++)
				this.m_BlobData[i] = buffer[idx++];
		}

		#region Properties

		public Blob.BlobData BlobValue
		{
			get
			{
				// A held value is returned first. Otherwise the raw bytes are decoded once and
				// kept, and with neither present, BlobData.Empty is returned.
				if (m_BlobValue != null)
					return m_BlobValue.Value;

				if (BlobData != null)
				{
					m_BlobValue = Blob._FromByteArray(BlobData);
					return m_BlobValue.Value;
				}

				return Blob.BlobData.Empty;
			}
			set
			{
				m_BlobValue = value;
			}
		}

		public byte[] BlobData
		{
			get
			{
				// Bytes are produced from the value only when none are held yet, so a reply built
				// from bytes is written back unchanged.
				if (m_BlobData == null && this.m_BlobValue != null)
				{
					m_BlobData = Blob._BlobToByteArray(this.BlobValue, true);
				}
				return m_BlobData;
			}
			set
			{
				m_BlobData = value;
			}
		}

		#endregion

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(BlobData);
		}
	}
}
