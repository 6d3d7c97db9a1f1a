/*
 * Adds nothing to ID except a constructor that passes the parent on.
 */
using System.Xml.Serialization;

namespace VELNENEX.Core.Types
{
	public class OverrideFieldID : ID
	{
		public OverrideFieldID(IComplexProperty parent) : base(parent) { }
	}
}
