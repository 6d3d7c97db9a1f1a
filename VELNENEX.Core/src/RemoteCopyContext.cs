/*
 * Copies an object, and the objects queued from it, from one repository into another. Copy queues
 * the start ID and ProcessObjects drains the queue: each source object not yet done gets a
 * destination object of its class, and its type's _RemoteCopyData fills the copy. CreateCopy maps
 * each source ID to one destination ID and queues unseen sources, so an object reached twice is
 * created once. NewCreationDate is fixed when the context is made.
 */
using System;
using System.Collections.Generic;
using Tools.General;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using DateTime = System.DateTime;

namespace VELNENEX.Core
{
	public class RemoteCopyContext : TraverseContext
	{
		public ObjectID         MainID;
		public ObjectID			NewACL;
		public IRepository      SrcRepository;
		public IRepository      DstRepository;
		/// <summary>
		/// Source object ID to its destination copy; entries are added only by CreateCopy.
		/// </summary>
		Dictionary<ObjectID, ObjectID>
								m_OldNewMap;
		public DateTime			NewCreationDate;

		public RemoteCopyContext(IRepository srcRepository, IRepository dstRepository, ObjectID newACL)
		: base (dstRepository)
		{
			SrcRepository = srcRepository;
			DstRepository = dstRepository;
			NewACL = newACL;
			m_OldNewMap = new Dictionary<ObjectID, ObjectID>();
			NewCreationDate = DateTime.Now;
		}

		public ObjectID CreateObject(ObjectID classID)
		{
			return DstRepository.Adapter.createObject(DstRepository, classID, false);
		}

		/// <summary>
		/// Returns the mapped destination ID if one exists; otherwise it creates an object of the
		/// source's class in the destination, queues the source and records the pair.
		/// </summary>
		public ObjectID CreateCopy(ObjectID srcID, ObjectID srcClassID)
		{
			ObjectID dstID;
			if (!m_OldNewMap.TryGetValue(srcID, out dstID))
			{
				dstID = CreateObject(srcClassID);
				AddRemaining(srcID);
				m_OldNewMap.Add(srcID, dstID);
			}
			return dstID;
		}

		void ProcessObjects()
		{
			while (m_Remaining.Count > 0)
			{
				ObjectID currSrcID = m_Remaining.Dequeue ();
				// The start ID is queued by Copy and again by CreateCopy below; m_Done makes the
				// second entry a no-op, as it does for any ID queued twice.
				if (!m_Done.Contains (currSrcID))
				{
					m_Done.Add (currSrcID);
					IComplexProperty complexProperty = SrcRepository.getObject (currSrcID);
					if (complexProperty != null)
					{
						Object srcObject = complexProperty.ComplexValue as Object;
						ObjectID dstID = CreateCopy (srcObject.ObjectID, srcObject.Class);
						// The detail names the destination object and is passed as both detail
						// arguments.
						ObjectDetail detail = new ObjectDetail(dstID);
						complexProperty.ComplexValueType._RemoteCopyData(this, complexProperty, detail, detail);
					}
					else
					{
						Console.WriteLine("ERROR: Copy -- Object {0} not found in Repository", currSrcID);
					}
				}
			}
		}

		/// <summary>
		/// Returns the destination ID of objID's copy. If objID is not found, no mapping exists and
		/// the lookup throws; that exception, like any other, is logged and Standard.NullObjectID
		/// is returned.
		/// </summary>
		public ObjectID Copy (ObjectID objID)
		{
			try
			{
				MainID = objID;
				Object srcObject = SrcRepository.@get<Object>(objID);
				
				AddRemaining(objID);
				ProcessObjects();
				return m_OldNewMap[objID];
			}
			catch (Exception ex)
			{
				Console.WriteLine("ERROR : ({0}.Copy {1}", GetType().Name, ex.Message);
				return VELNENEX.Core.Standard.NullObjectID;
			}
		}
	}
}
