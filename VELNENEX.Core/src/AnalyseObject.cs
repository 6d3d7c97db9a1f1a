/*
 * Tree node for one object in an analysis, holding its ID, its child nodes and flags that
 * AnalyseContext sets while checking parents, groups and group membership. Clear, ResetMember and
 * ResetNotOk each recurse through all children, and Dump prints the subtree two spaces deeper per
 * level.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.ObjectAccess;
using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class AnalyseObject
    {
		public ObjectID ObjID { get { return m_ObjID; } }
		public List<AnalyseObject>	Children { get { return m_Children; } }

		public bool NotOK { get { return m_NotOK; } set { m_NotOK = value; } }
		public bool Member { get { return m_Member; } set { m_Member = value; } }
		public bool IsDict { get { return m_isDict; } set { m_isDict = value; } }
		public bool IsClass { get { return m_isClass; } set { m_isClass = value; } }

		protected 		ObjectID m_ObjID ;
		private List<AnalyseObject> m_Children ;
		private 		bool m_NotOK = false ; // Flag zum Finden falscher Parents

		private 		bool m_Member = false ; // Flag zum Finden der Mitgliedschaft einer Group
		private 		bool m_isDict = false ;
		private 		bool m_isClass = false ;

		//-- Constructor.
		public AnalyseObject(ObjectID objID)
		{
			m_ObjID = objID ;
			m_Children = new List<AnalyseObject>() ;

			m_NotOK = false ;
			m_Member = false ;
			m_isDict = false ;
			m_isClass = false ;
		}

		//-- Add a child node
		public virtual void AddChild(AnalyseObject child)
		{
			// Null and a node already present are ignored; Contains uses this class's default
			// equality, so a second node for the same ID is still added.
			if ((child != null) && !m_Children.Contains(child)) m_Children.Add(child) ;
		}

		public void Clear()
		{
			// Children are cleared depth first, so no node in the subtree keeps its own children.
			for (int i=0; i<m_Children.Count; i++) m_Children[i].Clear() ;
			m_Children.Clear() ;
		}

		public void ResetMember()
		{
			m_Member = false ;
			for (int i=0; i<m_Children.Count; i++) m_Children[i].ResetMember() ;
		}

		public void ResetNotOk()
		{
			m_NotOK = false ;
			for (int i=0; i<m_Children.Count; i++) m_Children[i].ResetNotOk() ;
		}

		public virtual void Dump(IRepository repository, string prefix)
		{
			var oo = ((IObjectAccess)repository).TryGet<Object>(m_ObjID);
			Console.WriteLine("{0}: {1} [{2}] {3}", prefix, oo.Name, oo._Property.ComplexValueType.Name, m_ObjID.ToString());
			for (var i = 0; i < m_Children.Count; i++)
				m_Children[i].Dump(repository, prefix + "  ");
		}
	}
}
