/*
 * Reply to object creation carrying the object, repository and status IDs.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class CreateObjectResponse : ObjectIDResponse
	{
		public CreateObjectResponse(ObjectID objectID, ObjectID repositoryID, ObjectID statusID) : base(6, objectID, repositoryID, statusID) { }
		/// <summary>
		/// Output writes the ID a second time after the base fields, so this constructor reads and
		/// drops those 16 bytes to keep the stream position in step.
		/// </summary>
		public CreateObjectResponse(BinaryReader reader) : base(6, reader) { reader.ReadBytes(16); }

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(this.ID.ToByteArray(), 0, 16);
		}

		public Boolean ObjectAllreadyExists
		{
			get
			{
				return (StatusID == Status.ID.ObjectAlreadyExists);
			}
		}
	}

}
