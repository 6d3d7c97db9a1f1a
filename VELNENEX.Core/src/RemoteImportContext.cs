using System;
using System.Xml;
using System.Collections.Generic;

using log4net;

using System.Reflection;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;


namespace VELNENEX.Core
{
    public class RemoteImportContext : ImportContext
    {
        public RemoteImportContext(Application application, IRepository repository, ObjectID defaultACLID, string startpath)
            : base(application, repository, defaultACLID, startpath)
        {
        }

        protected override Boolean ObjectElement()
        {
            return NEW_ObjectElement_NEW();
        }

        protected Boolean NEW_ObjectElement_NEW()
        {
            Boolean sourceError = false;
            m_ExistingObject = false;

            string n = Reader.GetAttribute("Name");
            string i = Reader.GetAttribute("ID");
            string c = Reader.GetAttribute("Class");
            string frozen = Reader.GetAttribute("Frozen");
            IsFrozen = (frozen != null) && (frozen.ToLower() == "true");

            ObjectID classID;
            ComplexType classType;

            if (c != null)
            {
                classID = GetReference(c, false);
                classType = ((IObjectAccess)m_Repository).TryGet<ComplexType>(classID);
                if (classType == null)
                {
                    throw new Exception(string.Format("Class: {0} not found", c));
                }
            }
            else
            {
                throw new Exception("Class Attribute omitted.");
            }

            CurrentObjectID = ObjectID.Null;

            try
            {
                ObjectID newObjectID = GetReference(i, false);
                CreateObjectResponse cor = m_Repository.TryCreateObject(classID, newObjectID, IsFrozen);
                if (cor.ObjectAllreadyExists)
                {
                    m_ExistingObject = true;
                    if (string.IsNullOrEmpty(n))
                    {
                        Object o2 = ((IObjectAccess)m_Repository).TryGetObject(newObjectID)?.ObjectValue;
                        if (o2 != null)
                        {
                            n = o2.Name;
                        }
                    }
                }
                else
                {
                    newObjectID = cor.ID;
                }

                CurrentObjectID = newObjectID;

                ObjectDetail detail;

                if (newObjectID.IsValid())
                {
                    detail = new ObjectDetail(newObjectID);
                }
                else
                {
                    detail = null;
                }

                if (!m_ExistingObject)
                {
                    try
                    {
                        FieldDetail link = new FieldDetail();
                        detail.Link = link;

                        if (m_DefaultACLID.IsValid())
                        {
                            link.FieldID = Object._fieldID_ACL;
                            m_Repository.PushModification(new ValueChanged(detail, m_DefaultACLID.ToByteArray()));
                        }

                        if (!string.IsNullOrEmpty(n))
                        {
                            link.FieldID = Object._fieldID_Name;
                            m_Repository.PushModification(new ValueChanged(detail, VELNENEX.Core.Types.String._StringToByteArray(n)));
                        }
                    }
                    finally
                    {
                        detail.Link = null;
                    }
                }
                else
                {
                    Log.InfoFormat(" (Import) {0}[{1}]({2}) already exists. ****************************************", classType.Name, n??"<Undefined Name>", CurrentObjectID);
                }

                if (CurrentObjectID.IsValid())
                {
                    if (!Reader.IsEmptyElement)
                    {
                        if (Reader.Read())
                        {
                            if (Reader.NodeType != XmlNodeType.EndElement)
                            {
                                classType._RemoteImport(this, detail, detail);
                                ImportedObjects.Add(CurrentObjectID);
                            }
                        }
                    }

                    if (IsFrozen)
                    {
                        detail.Link = new FieldDetail(Object._fieldID_ObjectFlags);
                        m_Repository.PushModification(new Append(detail, ObjectFlag._ClassID, ObjectFlag.Frozen));
                        detail.Link = null;
                    }
                }
            }
            catch (Exception e)
            {
                sourceError = true;
                Error("IMPORT: Error creating object ID: {0} -- {1}\n{2}", CurrentObjectID, e.Message, e.StackTrace);
                for (Exception en = e.InnerException; en != null; en = en.InnerException)
                {
                    Error("IMPORT: Inner Exception : {0} ", en.Message);
                }
            }

            if (Reader.IsEmptyElement || ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "Object")))
            {
                sourceError = !Reader.Read();
            }
            else
            {
                Boolean encounteredEndElement = false;
                while (!encounteredEndElement && Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "Object"))
                    {
                        encounteredEndElement = true;
                        sourceError = !Reader.Read();
                    }
                }
            }

            return sourceError;
        }

        protected Boolean OLD_ObjectElement_OLD()
        {
            Boolean sourceError = false;
            m_ExistingObject = false;

            string n = Reader.GetAttribute("Name");
            string i = Reader.GetAttribute("ID");
            string c = Reader.GetAttribute("Class");
            string frozen = Reader.GetAttribute("Frozen");
            IsFrozen = ((frozen != null) && (frozen.ToLower() == "true"));

            ObjectID classID;
            ComplexType classType;

            if (c != null)
            {
                classID = GetReference(c, false);
                classType = ((IObjectAccess)m_Repository).TryGet<ComplexType>(classID);
                if (classType == null)
                {
                    throw new Exception(string.Format("Class: {0} not found", c));
                }
            }
            else
            {
                throw new Exception("Class Attribute omitted.");
            }

            ObjectID objectID = ObjectID.Null;
            CurrentObjectID = ObjectID.Null;

            Object o;
            if (!string.IsNullOrEmpty(i))
            {
                ObjectID newObjectID = GetReference(i, false);
                CurrentObjectID = newObjectID;
                o = ((IObjectAccess)m_Repository).TryGet<Object>(newObjectID); ;
                try
                {
                    if (o == null)
                    {
                        o = m_Repository.create<Object>(classID, newObjectID, IsFrozen);

                        if (!string.IsNullOrEmpty(n))
                        {
                            o.Name = n;
                        }

                        o.ACL = m_DefaultACLID;
                    }
                    else
                    {
                        Log.InfoFormat(" (Import) {0}[{1}]({2}) already exists. ****************************************", o._ComplexType.Name, o.Name, newObjectID);
                        m_ExistingObject = true;
                    }
                }
                catch (Exception e)
                {
                    sourceError = true;
                    Error("IMPORT: Error creating object ID: {0} -- {1}\n{2}", newObjectID, e.Message, e.StackTrace);
                    for (Exception en = e.InnerException; en != null; en = en.InnerException)
                    {
                        Error("IMPORT: Inner Exception : {0} ", en.Message);
                    }
                }
            }
            else
            {
                o = m_Repository.create<Object>(classID, IsFrozen);
            }

            if (o != null)
            {
                objectID = o.ObjectID;

                ObjectDetail detail = new ObjectDetail(objectID);

                if (!Reader.IsEmptyElement)
                {
                    if (Reader.Read())
                    {
                        if (Reader.NodeType != XmlNodeType.EndElement)
                        {
                            classType._RemoteImport(this, detail, detail);
                            ImportedObjects.Add(objectID);
                        }
                    }
                }

                if (IsFrozen)
                {
                    detail.Link = new FieldDetail(Object._fieldID_ObjectFlags);
                    m_Repository.PushModification(new Append(detail, ObjectFlag._ClassID, ObjectFlag.Frozen));
                    detail.Link = null;
                }
            }

            if (Reader.IsEmptyElement || ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "Object")))
            {
                sourceError = !Reader.Read();
            }
            else
            {
                Boolean encounteredEndElement = false;
                while (!encounteredEndElement && Reader.Read())
                {
                    if ((Reader.NodeType == XmlNodeType.EndElement) && (Reader.Name == "Object"))
                    {
                        encounteredEndElement = true;
                        sourceError = !Reader.Read();
                    }
                }
            }

            return sourceError;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void BindRefs()
        {
            foreach (ObjectID refID in UndefinedRefs.Keys)
            {
                if (refID.IsValid())
                {
                    List<UndefinedRefInfo> infos = UndefinedRefs[refID];
                    if (infos != null)
                    {
                        Object o = ((IObjectAccess)m_Repository).TryGet<Object>(refID);
                        if (o != null)
                        {
                            foreach (UndefinedRefInfo info in infos)
                            {
                                info.Bind(this.Repository, refID);
                            }
                        }
                        else
                        {
                            foreach (UndefinedRefInfo info in infos)
                            {
                                LogError(string.Format("Undefined reference to Object: {0} in {1}", refID, info.PropertyInfoText()), info.LineNumber, info.LinePosition, info.ReaderFilename);
                            }
                        }
                    }
                }
            }
            UndefinedRefs.Clear();
        }

        public override void PopulateGroups()
        {
            Log.InfoFormat("Remote Import: Found {0} Group and {1} Parent Properties.", ObjectsGroup.Count, ObjectsParent.Count);
            ObjectDetail detail = new ObjectDetail();
            FieldDetail link = new FieldDetail();
            detail.Link = link;
            link.FieldID = Object._fieldID_Parent;

            foreach (ObjectID objID in ObjectsParent.Keys)
            {
                detail.ObjectID = objID;
                m_Repository.PushModification(new ValueChanged(detail, ObjectsParent[objID].ToByteArray()));
            }
        }
    }
}
