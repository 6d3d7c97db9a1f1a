using VELNENEX.Core.Exceptions;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Types;
using VELNENEX.Core.Types.Persistence;

namespace VELNENEX.Core
{
	/// <summary> standard interface of a value that is an object by itself and has a unique object id </summary>
	public interface IObject
	{
		/// <summary> ID of class to which this object should be assigned to. </summary>
		ObjectID Class { get; set; }

		/// <summary> id of parent object from which current obj? has derived its structure and attribute properties. </summary>
		ObjectID Parent { get; set; }

		/// <summary> id of group leader object. </summary>
		ObjectID Group { get; set; }

		/// <summary> id of owner which is the only  principal beside admins which are allowed to read and write the ObjectData.</summary>
		ObjectID ACL { get; set; }


		/// <summary>
		/// Display name of the object; it is distinct from the object ID, which identifies it.
		/// </summary>
		string Name { get; set; }
	}
}
