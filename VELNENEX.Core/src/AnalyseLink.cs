/*
 * Tree node for an object already placed elsewhere in the analysis tree. Link points to that first
 * node. AddChild ignores children, so the link stays a leaf, and Dump prints a single line marked
 * with @.
 */
using System;
using VELNENEX.Core.ObjectAccess;

namespace VELNENEX.Core
{
    public class AnalyseLink : AnalyseObject
    {
		public AnalyseObject Link ;

		public AnalyseLink(ObjectID objID, AnalyseObject link) : base(objID)
		{
			Link = link ;
		}

		//-- nothing to add (we go the the Real node)
		public override void AddChild(AnalyseObject child)
		{
		}


		public override void Dump(IRepository repository, string prefix)
		{
			var oo = ((IObjectAccess)repository).TryGet<Object>(m_ObjID);
			Console.WriteLine("{0}@ {1} [{2}] {3} ... ", 
							  prefix, oo.Name, oo._Property.ComplexValueType.Name, m_ObjID.ToString());
		}
	}
}
