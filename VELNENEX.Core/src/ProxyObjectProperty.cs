/*
 * ObjectProperty used in proxy form: every constructor argument is passed straight to
 * ObjectProperty, and _OutstandingMods always reports 0.
 */
using System;
using VELNENEX.Core.Types;
using Tools.General;

namespace VELNENEX.Core
{
	public class ProxyObjectProperty<TPropertyType>
	: ObjectProperty<TPropertyType>
	, IProxyProperty
	where TPropertyType : Object
	{
		public ProxyObjectProperty
		(	IRepository engine, ObjectID objectID, ObjectID classID, ComplexType complexValueType
		,	bool newObject
		,	ComplexValue._CreateReason reason
		,	bool initModified
		,	Object._ObjectFlags flags
		)
		: base (engine, objectID, classID, complexValueType,newObject,reason,initModified,flags)
		{}

		public int _OutstandingMods
		{
			get { return 0; }
		}
	}
}
