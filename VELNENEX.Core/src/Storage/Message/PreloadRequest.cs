/*
 * Asks the server to push a batch of related objects to the requester in one PreloadResponse. The
 * related set is either the members of the group keyed by the request ID or the IDs held in one
 * container field of that object. Objects already in the connection's header-interest set are
 * skipped, and each object sent is recorded there, so repeated preloads on one connection do not
 * resend them. Only objects whose repository ID equals the requested object's repository ID are
 * sent.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace VELNENEX.Core.Storage.Message
{
	public class PreloadRequest : ObjectIDRequest
	{
		private Guid m_ContainerFieldID;
		private bool m_HeaderOnly;
		private bool m_GetGroup;

		public PreloadRequest(ObjectID id, ObjectID clientID, uint sequence)
			: this(id, VELNENEX.Core.Dictionary._fieldID_Objects, false, true, clientID, sequence) { }

		public PreloadRequest(ObjectID id, Guid containerFieldID, bool getGroup, bool headerOnly, ObjectID clientID, uint sequence)
			: base(Message.msgPreloadRequest, id, ObjectID.Null, clientID, sequence)
		{
			ContainerFieldID = containerFieldID;
			GetGroup = getGroup;
			HeaderOnly = headerOnly;
		}

		public PreloadRequest(BinaryReader reader)
			: base(Message.msgPreloadRequest, reader)
		{
			// After the object ID the wire carries a 16-byte Guid, then GetGroup, then HeaderOnly,
			// in the order Output writes them.
			ContainerFieldID = new Guid(reader.ReadBytes(16));
			GetGroup = reader.ReadBoolean();
			HeaderOnly = reader.ReadBoolean();
		}

		public Guid ContainerFieldID
		{
			get
			{
				return m_ContainerFieldID;
			}
			set
			{
				m_ContainerFieldID = value;
			}
		}

		public bool HeaderOnly
		{
			get
			{
				return m_HeaderOnly;
			}
			set
			{
				m_HeaderOnly = value;
			}
		}

		public bool GetGroup
		{
			get
			{
				return m_GetGroup;
			}
			set
			{
				m_GetGroup = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			writer.Write(ContainerFieldID.ToByteArray(), 0, 16);
			writer.Write(GetGroup);
			writer.Write(HeaderOnly);
		}

		public int TestMethod(BinaryWriter writer)
		{
			return 1;
		}




		/// <summary>
		/// Returns the name of the method the delegate points at, taken from Delegate.Method.
		/// </summary>
		public static String MethodName(Action action)
		{
			return action.Method.Name;
		}
	
		public static String MethodName<T>(Action<T> action)
		{
			return action.Method.Name;
		}

		public static String MethodName<T1, T2>(Action<T1, T2> action)
		{
			return action.Method.Name;
		}


		public static String FuncName<TResult, T>(Func<T,TResult> func)
		{
			return func.Method.Name;
		}

		public static String FuncName<TResult, T1, T2>(Func<T1, T2, TResult> func)
		{
			return func.Method.Name;
		}




		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			IObjectProperty objectProperty = repository.TryGetObject(ID);

			// A missing object, or one held by a StandardRepository, gets ResponseNotFound.
			if (objectProperty != null && !(objectProperty._Repository is StandardRepository))
			{
				if (objectProperty != null)
				{
					if (GetGroup)
					{
						// The group branch puts nothing into preloadList, so every member is sent
						// as full data whatever HeaderOnly says.
						List<VELNENEX.Core.Object> preloadList = new List<VELNENEX.Core.Object>();
						List<VELNENEX.Core.Object> objectList = new List<VELNENEX.Core.Object>();

						GroupInfo gInfo = GroupManager.GetGroupManager(repository).GetGroup(ID, false);

						// When no group is found, an empty PreloadResponse is still sent.
						if (gInfo != null)
						{
							foreach (var member in gInfo.Member.Values)
							{
								// Members are looked up in the requested object's repository,
								// while the container branch below looks them up in the repository
								// passed to ProcessMessage.
								Object obj = ((IObjectAccess)objectProperty._Repository).TryGet<VELNENEX.Core.Object>(member.MemberID);

								if (
									obj != null &&
									obj._Repository._RepositoryID == objectProperty._Repository._RepositoryID // only objects who already reside on the requestor side.
								   )

									if (!client.Connection._HasInterestOnHeader.Contains(obj.ObjectID))
									{
										objectList.Add(obj);
										client.Connection._HasInterestOnHeader.Add(obj.ObjectID);
										client.Connection._HasInterestOnObject.Add(obj.ObjectID);
									}

							}
						}
						client.Write(new PreloadResponse(preloadList, objectList, objectProperty._Repository._RepositoryID).ToArray());

					}
					else
					{

						// The field must exist and hold a container of ObjectIDs; otherwise the
						// cast gives null and the reply is ResponseNotFound.
						IContainerProperty<ObjectID> containerProperty = ((IComplexProperty)objectProperty)[ContainerFieldID] as IContainerProperty<ObjectID>;
						if (containerProperty != null)
						{
							List<VELNENEX.Core.Object> preloadList = new List<VELNENEX.Core.Object>();
							List<VELNENEX.Core.Object> objectList = new List<VELNENEX.Core.Object>();

							foreach (var objectID in containerProperty)
							{
								if (!client.Connection._HasInterestOnHeader.Contains(objectID))
								{
									Object obj = ((IObjectAccess)repository).TryGet<VELNENEX.Core.Object>(objectID);

									if (
										obj != null &&
										obj._Repository._RepositoryID == objectProperty._Repository._RepositoryID // only objects who already reside on the requestor side.
									   )
									{
										// Dictionary and Type objects always go as full data.
										// Example with HeaderOnly true and a container holding A
										// (a plain object), B (a Dictionary) and C (already in the
										// header set): A goes to preloadList, B goes to
										// objectList, and C is skipped.
										bool addAsPlainObject = HeaderOnly && !(obj is VELNENEX.Core.Dictionary) && !(obj is VELNENEX.Core.Types.Type);

										if (addAsPlainObject)
										{
											preloadList.Add(obj);
											// Header-only objects mark only header interest and
											// leave object interest unset.
											client.Connection._HasInterestOnHeader.Add(obj.ObjectID);
										}
										else
										{
											objectList.Add(obj);
											client.Connection._HasInterestOnHeader.Add(obj.ObjectID);
											client.Connection._HasInterestOnObject.Add(obj.ObjectID);
										}
									}
								}
							}

							// preloadList becomes the response's header objects, and objectList
							// becomes its full objects.
							client.Write(new PreloadResponse(preloadList, objectList, objectProperty._Repository._RepositoryID).ToArray());
						}
						else
							client.Write(new ResponseNotFound().ToArray());
					}
				}
				else
					client.Write(new ResponseNoAccess().ToArray());
			}
			else
				client.Write(new ResponseNotFound().ToArray());
		}

	}
}
