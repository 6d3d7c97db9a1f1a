/*
 * Holds counters of storage operations. Subtracting one snapshot from another gives the counts for
 * each field between them, and ToString prints one field per line.
 */
namespace VELNENEX.Core.Storage
{
	public struct Statistics
	{
		public ulong GetObject;
		public ulong Preloads;
		public ulong CreateObject;
		public ulong Copy;
		public ulong OutOfBandDequeue;
		public ulong ApplyModification;
		public ulong Synchronize;
		public ulong Save;

		/// <summary>
		/// Fields are unsigned, so op2 must not exceed op1 in any field. For example, 5 - 7 does
		/// not give -2: it wraps around or throws, depending on overflow checking.
		/// </summary>
		public static Statistics operator -(Statistics op1, Statistics op2)
		{
			return new Statistics()
			{
				GetObject = op1.GetObject - op2.GetObject,
				Preloads = op1.Preloads - op2.Preloads,
				CreateObject = op1.CreateObject - op2.CreateObject,
				Copy = op1.Copy - op2.Copy,
				OutOfBandDequeue = op1.OutOfBandDequeue - op2.OutOfBandDequeue,
				ApplyModification = op1.ApplyModification - op2.ApplyModification,
				Synchronize = op1.Synchronize - op2.Synchronize,
				Save = op1.Save - op2.Save
			};
		}

		public override string ToString()
		{
			// The labels are padded so that the values line up in one column.
			return string.Format(" GetObject         {0}\r\n Preloads          {1}\r\n CreateObject      {2}\r\n Copy              {3}\r\n OutOfBandDequeue  {4}\r\n ApplyModification {5}\r\n Synchronize       {6}\r\n Save              {7}",
				GetObject, Preloads, CreateObject, Copy, OutOfBandDequeue, ApplyModification, Synchronize, Save);
		}
	}
}
