/*
 * Carries many objects in one message. On the sending side, Output serializes each full object's
 * data and each header object's header into its own byte chunk. It then writes an Int32 chunk
 * count followed by each chunk as an Int32 length and its bytes. The receiving side stores
 * everything after the envelope in PreloadData, and UnpackObjects walks that same layout to
 * deserialize each chunk into the given repository; the two lists stay empty there.
 */
using System;
using System.IO;
using System.Collections.Generic;

using VELNENEX.Core;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Storage.Message
{
	public class PreloadResponse : Response
	{
		private List<VELNENEX.Core.Object> m_HeaderObjects;
		private List<VELNENEX.Core.Object> m_FullObjects;
		private byte[] m_PreloadData;

		public PreloadResponse(List<VELNENEX.Core.Object> headerObjects, List<VELNENEX.Core.Object> fullObjects, ObjectID repositoryID)
			:
			base(Message.msgPreloadResponse, repositoryID)
		{
			m_HeaderObjects = headerObjects;
			m_FullObjects = fullObjects;
		}

		public PreloadResponse(BinaryReader reader)
			:
			base(Message.msgPreloadResponse, reader)
		{
			m_HeaderObjects = new List<VELNENEX.Core.Object>();
			m_FullObjects = new List<VELNENEX.Core.Object>();
			m_PreloadData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		public PreloadResponse(byte[] buffer, int offset, int length, ObjectID repositoryID)
			:
			base(Message.msgPreloadResponse, repositoryID)
		{
			m_HeaderObjects = new List<VELNENEX.Core.Object>();
			m_FullObjects = new List<VELNENEX.Core.Object>();
			m_PreloadData = new byte[length];
			int j = offset;
			for (int i = 0; i < length; i++)
				m_PreloadData[i] = buffer[j++];
		}

		public void UnpackObjects(IRepository repository)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(m_PreloadData, false));
			int count = reader.ReadInt32();

			// Runs count times, so a count of zero or less decodes nothing.
			for (int i = 1; i <= count; i++)
			{
				int size = reader.ReadInt32();
				byte[] data = reader.ReadBytes(size);
				BinaryReader preloadReader = new BinaryReader(new MemoryStream(data,false));


				IObjectProperty objectProperty =
					VELNENEX.Core.Types.ObjectType._DeserializeData(repository, preloadReader, false, true);

				// A failed chunk is logged and skipped; the loop can still continue because the
				// chunk's size prefix has already been consumed.
				if (objectProperty == null)
					Console.WriteLine("ERROR:  (PreloadResponse.UnpackObjects) Unable to unpack object.");
			}

		}

		public List<VELNENEX.Core.Object> HeaderObjects
		{
			get
			{
				return m_HeaderObjects;
			}
			set
			{
				m_HeaderObjects = value;
			}
		}

		public List<VELNENEX.Core.Object> FullObjects
		{
			get
			{
				return m_FullObjects;
			}
			set
			{
				m_FullObjects = value;
			}
		}

		public byte[] PreloadData
		{
			get
			{
				return m_PreloadData;
			}
			set
			{
				m_PreloadData = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			// One serialization context is shared by every chunk in this message.
			SerializationContext context = new SerializationContext(true);

			base.Output(writer);

			List<byte[]> chunks = new List<byte[]>(HeaderObjects.Count);

			int currentSize = 0;

			// Full objects are serialized first, so they take up space before any header objects.
			foreach (Object obj in FullObjects)
			{
				IObjectProperty iData = obj._Property as IObjectProperty;
				byte[] data = null;

				if (data == null)
				{
					MemoryStream stream = new MemoryStream();
					BinaryWriter writer2 = new BinaryWriter(stream);

					obj._Property.ComplexValueType._SerializeData(context, obj._Property, writer2);

					writer2.Flush();

					data = stream.ToArray();
				}
				else
					Console.WriteLine("USING SerializedData");

				// Caps the payload at 2^30 bytes, counting each chunk plus its 4-byte length.
				// Example: with currentSize 1,073,741,000 and a 900-byte chunk, 1,073,741,824 -
				// 900 = 1,073,740,924 is below currentSize, so the loop stops and the remaining
				// full objects are dropped.
				if ((1073741824 - data.Length) < currentSize)
					break;

				chunks.Add(data);
				currentSize += data.Length + 4;
			}

			foreach (Object obj in HeaderObjects)
			{
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer2 = new BinaryWriter(stream);
				obj._Property.ComplexValueType._SerializeHeader(context, obj._Property, writer2);
				writer2.Flush();
				byte[] data = stream.ToArray();

				// A break in the full-object loop does not skip this loop, so smaller headers can
				// still fit under the cap.
				if ((1073741824 - data.Length) < currentSize)
					break;

				chunks.Add(data);
				currentSize += data.Length + 4;
			}

			writer.Write(chunks.Count);

			foreach (byte[] data in chunks)
			{
				writer.Write(data.Length);
				writer.Write(data);
			}

		}

	}
}
