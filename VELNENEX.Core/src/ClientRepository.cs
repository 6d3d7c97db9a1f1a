/*
 * Builds a client-side repository from three registered child repositories: a standard repository,
 * a local temporary ActiveRepository, and a ProxyRepository that becomes MainRepository and
 * receives the name and client adapter. The adapter, modifications and login are forwarded to
 * MainRepository, giving null or ObjectID.Null when it is absent. Object and header lookups map
 * the root alias to Root, try the base conglomerate, then fall back to MainRepository. Search and
 * TempRepository go through MainRepository only when it is a ProxyRepository; otherwise they log
 * an error and use local search or the local temp repository.
 */
using log4net;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Storage;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace VELNENEX.Core
{
   public class ClientRepository : RepositoryConglomerate
   {
      private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      private StandardRepository                 m_StandardRepository;
      private IRepository                        m_LocalTempRepository;
      /// <summary>
      /// The one-argument form passes a null adapter on to the proxy.
      /// </summary>
      public ClientRepository(string name)  : this(name, null) { }
      public ClientRepository(string name, IClientAdapter adapter) : base(name)
      {
         // Children are registered in the order standard, temp, proxy; MainRepository is assigned
         // before its own registration.
         m_StandardRepository = new StandardRepository(this);
         RegisterChildRepository(m_StandardRepository);
         m_LocalTempRepository = new ActiveRepository("TEMP(Client)", this, null);
         RegisterChildRepository(m_LocalTempRepository);
         MainRepository = new ProxyRepository(name, this, adapter);
         RegisterChildRepository(MainRepository);
      }

      public override IClientAdapter Adapter
      {
         get {
            if(null != MainRepository)
            {
               return MainRepository.Adapter;
            }
            return null;
         }
      }

      public override void ApplyModification(Modification.Modification modification, VELNENEX.Core.Modification.Detail detail)
      {
         if(null != MainRepository)
         {
            // With no MainRepository the modification is silently dropped.
            MainRepository.ApplyModification(modification, detail);
         }
      }

      public override ObjectID Login(string username, string password, CancellationToken token)
      {
         if(null != MainRepository)
         {
            return MainRepository.Login(username, password, token);
         }
         return ObjectID.Null;
      }

      public override IRepository LocalTempRepository { get { return m_LocalTempRepository; } }

      public override IObjectProperty getLocalObject(ObjectID objectID)
{
            // Do not even try for invalid IDs:
            if(objectID.IsValid())
            {
                // RootAliasID is swapped for the real Root ID, so the alias and Root resolve to
                // the same object.
                if (objectID == Standard.RootAliasID) objectID = this.Root;
                IObjectProperty result = base.getLocalObject(objectID);
                // MainRepository is consulted only when the base lookup returns null.
                if (null == result)
                    result = MainRepository.getLocalObject(objectID);

                return result;
            }
            else return null;
        }
   
        public override IObjectProperty getObject(ObjectID objectID)
        {
            // A missing object is still returned as null; it is also reported on the console with
            // a file-and-line stack trace.
            var result = tryGetObject(objectID);
            if(result == null)
            {
                Console.WriteLine("ERROR: (ClientRepository) Object not found: {0}\r\n{1}", objectID, new StackTrace(true).ToString());
            }
            return result;
        }

        public override IObjectProperty GetLocalHeader(ObjectID objectID)
{
            // Do not even try for invalid IDs:
            if (objectID.IsValid())
            {
                if (objectID == Standard.RootAliasID) objectID = this.Root;
                IObjectProperty result = base.GetLocalHeader(objectID);
                if (null == result)
                    result = MainRepository.GetLocalHeader(objectID);

                return result;
            }
            else return null;
        }

        public override IObjectProperty TryGetHeader(ObjectID objectID)
        {
            // GetLocalHeader makes the same validity check, so an invalid ID yields null on either
            // path.
            return objectID.IsValid() ? GetLocalHeader(objectID) : null;
        }

        public override ObjectID SearchObject(ObjectID searchObjectContextID, int maxCount)
        {
            // The as-cast gives null both when MainRepository is null and when it is another
            // repository type, and both cases take the local branch.
            ProxyRepository proxy = this.MainRepository as ProxyRepository;
            if(null != proxy)
            {
                return proxy.SearchObject(searchObjectContextID, maxCount);
            }
            else
            {
                Log.Error("ProxyRepository not found. Searching locally.");
                return SearchLocal(searchObjectContextID, maxCount);
            }
        }

        public override IRepository TempRepository
        {
            get
            {
                // In either branch the caller gets a repository, never null from this getter
                // unless LocalTempRepository is null.
                ProxyRepository proxy = this.MainRepository as ProxyRepository;
                if (null != proxy)
                {
                    return proxy.TempRepository;
                }
                else
                {
                    Log.Error("ProxyRepository not found. Using LocalTempRepository instead of TempRepository.");
                    return LocalTempRepository;
                }
            }
        }
   }
}
