/*
 * Builds a tree of AnalyseObject nodes from a start object, then checks that tree against the
 * objects' Parent and Group properties. Analyse clears all state, registers the root through
 * AddChild and drains the inherited m_Remaining queue in ProcessObjects. For each dequeued object,
 * its type runs _AnalyseFields with this context and the object's node. AddChild records each new
 * object once in m_Done and queues it, while an object met again becomes an AnalyseLink node.
 * TestObjectParents, TestObjectGroups and MarkGroup walk the tree kept in topObject, so they only
 * find something after Analyse; the group checks share groupID and ObjectCount across their
 * recursion.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.ObjectAccess;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
	public class AnalyseContext : XXX_TraverseContext<AnalyseObject>
	{
		public delegate void MessageEventHandler(string msg) ;
		public event MessageEventHandler ShowMessage;

		private Stack<AnalyseObject> m_ParentStack ;

		private 		AnalyseObject topObject ;

		//-- variable für test der Group
		private 		ObjectID groupID ;
		private 		int ObjectCount ;

		//-- cntr
		public AnalyseContext(IRepository repository) : base(repository)
		{
			m_ParentStack = new Stack<AnalyseObject>() ;
			topObject = null ;
		}

		/// <summary>
		/// ProcessObject - analyses the fields of an object
		/// </summary>
		private void ProcessObject(ObjectID objID)
		{
			// The node stored in m_Done for this ID is passed to _AnalyseFields as the parent
			// node.
			AnalyseObject myparent = tryGetFromDone(objID) ;
			var cp = m_Repository.getObject(objID);
			if (cp != null) cp.ComplexValueType._AnalyseFields(this, cp, myparent);
			else Console.WriteLine("Error: Analyse -- Object {0} not found in Repository", objID ) ;
		}

        /// <summary>
		/// Process all objects in the Remain list
		/// </summary>
		private void ProcessObjects()
		{
			// Breadth first: objects queued while processing are handled after those already
			// waiting, until the queue is empty.
			while (m_Remaining.Count > 0)
			{
				var objID = m_Remaining.Dequeue();
				ProcessObject(objID);
			}
		}

		/// <summary>
		/// Add an object ID node to tree
		/// 01/08/17 see also Export:AddChild
		///   if object is already done, a link node is added
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="myParent"></param>
		public void AddChild(ObjectID objID, AnalyseObject myParent)
		{
			//-- NullID and SysDic are not walked through
			if (!objID.IsValid() || objID.Equals(Standard.SystemDictionaryID)) return;

			AnalyseObject ano = null ;
			if (!m_Done.ContainsKey(objID))         //-- diesmal nicht, sonst sehen wir die Links nicht
			{
				Object oo ;
				if (myParent != null) oo = m_Repository.tryGet<Object>(myParent.ObjID);
				else oo = null ;
				var cp = m_Repository.getObject(objID);
				if (cp != null)
				{
                    var o = cp.ComplexValue as Object;	//-- common object part
					var isDict = cp.ComplexValue is Dictionary ;
					//-- 01/08/19 wir behandeln die Typen getrennt
					bool myToolIDOk = true ;
					var isClass = false ;
					// A type is only taken in when its parent object has the same myToolID. As
					// root, with no parent object, it is skipped, so Analyse then returns null.
					if (cp.ComplexValue is VELNENEX.Core.Types.Type)							//-- aber nur eigene
                    {
						isClass = true ;										//-- Type [8c9e731f]
						if (oo != null) myToolIDOk = oo.myToolID().Equals(o.myToolID()) ;
						else myToolIDOk = false ;
					}

                    if (myToolIDOk)
                    {
						// A dictionary is only taken in under a KeyValue object, under a
						// dictionary node, or as root; any other object is taken in under any
						// parent. Example: a dictionary under a plain object is left out of the
						// tree.
						if ((oo is KeyValue) || (myParent == null) || myParent.IsDict || !isDict)
						{
							ano = new AnalyseObject(objID) ;
							ano.IsDict = isDict ;
							ano.IsClass = isClass ;
							m_Done.Add(objID, ano);
							if (topObject == null) topObject = ano ;
							m_Remaining.Enqueue(objID);
						}
					}
				}
			}
			else
			{
				// Already in m_Done, so the parent gets a link to the existing node instead of a
				// second copy, and nothing is queued; this keeps cycles from looping.
				ano = new AnalyseLink(objID, tryGetFromDone(objID)) ;
			}
			if ((myParent != null) && (ano != null))
			{
				// An object listed as its own child is only logged, never attached.
				if (!myParent.ObjID.Equals(objID)) myParent.AddChild(ano) ;
				else
				{
					var oo = m_Repository.tryGet<Object>(myParent.ObjID);
					string name, classname ;
					if (oo != null)
                    {
						name = oo.Name ;
						classname = oo._ComplexType.Name ;
					}
					else
                    {
						name = "<unknown ID>" ;
						classname = "<unknown Class>" ;
					}
					Console.WriteLine("ParentID=ObjID : {0}[{1}] ID={2}", classname, name, myParent.ObjID) ;
				}
			}
		}
        /**
         *  PURPOSE: Analyse (from oacfiles)
         * PROCEDURE STEPS
         *   1. Do Initial
         *      Introduce start node
         *      Integrate Objects
         */
        /// <summary>
        /// Analyse takes a start object and starts to analyse from its child nodes
        /// 01/08 For Test OaView (Test)
        /// </summary>
        public AnalyseObject Analyse(ObjectID objID)
		{
			try
			{
				Console.WriteLine("Analyse Object : {0}", objID) ;

				if (topObject != null) topObject.Clear() ;
				topObject = null ;
				m_Done.Clear() ;
				m_ParentStack.Clear() ;
				m_Remaining.Clear() ;

				AddChild(objID, null) ;        //-- set root object
				ProcessObjects();

				Console.WriteLine("Anzahl Objekte {0}", m_Done.Count.ToString()) ;
			}
			catch (Exception e)
			{
				// An exception is only logged; the tree built so far, possibly null, is still
				// returned.
				Console.WriteLine("ERROR : {0}", e.Message+"\n"+e.StackTrace) ;
			}
			return topObject ;
		}

		public AnalyseObject tryGetFromDone(ObjectID objID)
		{
			AnalyseObject ano;
			m_Done.TryGetValue(objID, out ano);
			return ano;
		}

		/// <summary>
		/// Without a tree it reports zero objects and true.
		/// </summary>
		public bool TestObjectParents()
		{
			bool res = true ;
			ObjectCount = 0 ;
			if (topObject != null)
			{
				topObject.ResetNotOk() ;

				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(topObject.ObjID);
				if (oo != null) res = TestChildParents(oo.Name, topObject) ;
			}
			ShowMessage(string.Format("Test Parents with {0} Objects : {1}", ObjectCount.ToString(), res.ToString()));
			return res ;
		}

		public bool TestChildParents(string path, AnalyseObject anob)
		{
			bool res = true ;
			ObjectCount++ ;

			ObjectID objID = anob.ObjID ;
			foreach (var child in anob.Children)
			{
				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(child.ObjID);
				var name = (oo != null) ? oo.Name : child.ObjID.ToString();
				if (oo != null)
				{
					// A child fails when its Parent is neither this node's object nor accepted by
					// HasExternalParent; the failure is flagged on the node and reported with its
					// path.
					if (!oo.Parent.Equals(objID) && !HasExternalParent(path, child))
					{
						res = false ;
						child.NotOK = true ;
						ShowMessage?.Invoke(path + "\\" + oo.Name);
					}
				}
				else ShowMessage("!! Unknown child ID: " + path + "\\" + name);
				// The recursion also descends below failed and unknown children; link nodes have
				// no children, so it stops there. Example: root A with child B gives B the path
				// A\B.
				res &= TestChildParents(path+"\\"+name, child) ;
			}

			return res ;
		}

		//-- for TestChildParents
		private bool HasExternalParent(string path, AnalyseObject anob)
		{
			// True when the node of the object's recorded Parent holds this very node among its
			// children. Contains compares node instances, so a link node for the same ID under
			// that parent does not count.
			bool res = false ;
			if (anob != null)
			{
				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(anob.ObjID);
				if (oo != null)
				{
					AnalyseObject parentAno;
					m_Done.TryGetValue(oo.Parent, out parentAno);
					if (parentAno != null) res = parentAno.Children.Contains(anob);
					else ShowMessage("!! Unknown parent ID: " + path + "\\" + oo.Name);
				}
			}
			return res ;
		}

		//------------------------------------
		private bool CheckGroup(string path, AnalyseObject anob)
		{
			bool res = true ;
			ObjectCount++ ;

			if (anob != null)
			{
				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(anob.ObjID);
				if (oo != null)
				{
					// A group barrier ends the current group, so the next non-barrier object
					// visited becomes the header of a new one.
					if (oo is IGroupBarrier) groupID = Standard.NullObjectID ;
					else
                    {
						// Header case: the object's own ID becomes groupID. A header with no Group
						// gets its own ID written into Group and is reported; a header whose Group
						// names another object fails.
						if (groupID.IsNull())
                        {
							groupID = oo.ObjectID ;
							if (oo.Group.IsNull())
							{
								oo.Group = oo.ObjectID ;
								ShowMessage?.Invoke($"!! GroupID of GroupHeader NULL !! {path}\\{oo.Name}");
							}
							else
                            {
								if (!oo.Group.Equals(groupID))
								{
									ShowMessage?.Invoke($"!? GroupHeader : {path}\\{oo.Name}");
									res = false ;
								}
							}
						}
						else
						{
							// Member case: a different, non-null Group fails unless
							// HasExternalParent accepts the node; a null Group is accepted.
							if (!oo.Group.Equals(groupID))
                            {
								if (!oo.Group.IsNull() && !HasExternalParent(path, anob))
								{
									ShowMessage?.Invoke($"!? GroupMember : {path}\\{oo.Name}");
									res = false ;
								}
							}
						}
					}
				}
			}

			return res ;
		}
		public bool TestObjectGroups()
		{
			bool res = true ;
			ObjectCount = 0 ;

			if (topObject != null)
			{
				topObject.ResetMember();
				groupID =  Standard.NullObjectID ;
				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(topObject.ObjID);
				if (oo != null) res = TestChildGroups(oo.Name, topObject) ;
			}

			ShowMessage($"Test Groups with {ObjectCount} Objects : {res}") ;
			return res ;
		}

		public bool TestChildGroups(string path, AnalyseObject anob)
		{
			// Preorder: the node is checked before its children, and a groupID set inside a
			// subtree stays in force for the siblings visited after it.
			var res = CheckGroup(path, anob);

			foreach (var child in anob.Children)
			{
				var oo = ((IObjectAccess)m_Repository).TryGet<Object>(child.ObjID);
				res &= TestChildGroups(path+"\\"+oo.Name, child) ;
			}

			return res ;
		}

		//-- Markiert Member einer Group
		public void MarkGroupMember(AnalyseObject anob)
		{
			if (anob == null) return;
			var oo = ((IObjectAccess)m_Repository).TryGet<Object>(anob.ObjID);
			if (oo == null) return;
				anob.Member = oo.Group.Equals(groupID) ;
			foreach (var child in anob.Children)
				MarkGroupMember(child);
		}

		//-- Markiert Group an der uebergebenen Stelle
		public void MarkGroup(AnalyseObject anob)
		{
			// Needs a built tree. All Member flags are cleared, then the whole tree is marked
			// against the selected object's Group, which also becomes groupID.
			topObject.ResetMember() ;
			var oo = ((IObjectAccess)m_Repository).TryGet<Object>(anob.ObjID);
			if (oo != null)
			{
				groupID = oo.Group ;
				MarkGroupMember(topObject) ;
			}
		}
	}
}
